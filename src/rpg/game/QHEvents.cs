/*
 * Defines the game's event vocabulary: one Send helper per event type, each passing an id, a fixed
 * QHEventType and a payload to the shared sendEvent delegate, plus public nested parameter classes
 * used as payloads. A static constructor reflects over those nested classes once and builds, for
 * each class, matching lists of per-field write and read actions over ByteStreamBuffer. Each class
 * is keyed by a token, which is its position when the classes are sorted by name.
 * GetSerializationToken, SerializeParameter and DeserializeParameter use these tables to turn a
 * payload into a one-byte token plus field values and back, so both ends must hold the same
 * classes and fields.
 */
using System;
using System.Collections.Generic;
using pellavel;
using System.Linq;
using System.Reflection;
using rpg.gameitem;

namespace rpg.game
{
    public static class QHEvents
    {
        /// <summary>
        /// The single outlet for every Send helper below. It must be assigned before the first Send
        /// call, because each helper invokes it directly with no null check. The first argument is
        /// the id the helper was given, which is null for several global events. The third is the
        /// payload: a parameter class, a string, a number, a bool, an enum or null.
        /// </summary>
        public static Action<string, QHEventType, object> sendEvent;

        /// <summary>
        /// Holds one entry per public nested class of QHEvents. The static constructor fills it
        /// once and then sorts it by type name, and an entry's position is the token written to the
        /// stream.
        /// </summary>
        static List<SerializationData> m_serializable = new List<SerializationData>();
        /// <summary>
        /// Reverse lookup from a parameter class to its position in m_serializable. It is filled
        /// only after the sort, so it matches the final order.
        /// </summary>
        static Dictionary<Type, int> m_typesToIndex = new Dictionary<Type, int>();

        static QHEvents()
        {
            // Only direct public nested types are returned. The private SerializationData and the
            // Flags enum nested inside ItemDroppedParams are therefore never registered.
            Type[] types = typeof(QHEvents).GetNestedTypes(BindingFlags.Public);
            foreach(Type type in types)
            {
                // Only classes get an entry, which matches GetSerializationToken returning -1 for
                // any value that is not a class instance.
                if (!type.IsClass)
                    continue;

                SerializationData serializationData = new SerializationData();
                serializationData.type = type;

                // Only public instance fields are reflected, so constants such as
                // DialogSpeechParams.HERO_ID and properties such as actorHero are never
                // transmitted. Sorting by name makes the stream layout independent of declaration
                // order: DamageParams is written as attacker, damage, damageType, pushBackImpulse,
                // whatever order the source declares them in.
                FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(field => field.Name).ToArray();
                foreach (FieldInfo field in fields)
                {
                    // Each lambda below holds its own reference to this field, so a class's action
                    // lists map one-to-one onto its sorted fields.
                    FieldInfo fic = field;
                    Type fieldType = fic.FieldType;
                    // Every branch adds a write action and a read action as a pair. For each
                    // class, both lists therefore have the same length and order, and the reader
                    // consumes exactly what the writer produced.
                    if (fieldType == typeof(System.Int32))
                    {
                        serializationData.serializationActions.Add((data, buf) => { buf.WriteInt((int)fic.GetValue(data)); });
                        serializationData.deserializationActions.Add((data, buf) => { fic.SetValue(data, buf.ReadInt()); });
                    }
                    else if (fieldType == typeof(System.Single))
                    {
                        serializationData.serializationActions.Add((data, buf) => { buf.WriteFloat((float)fic.GetValue(data)); });
                        serializationData.deserializationActions.Add((data, buf) => { fic.SetValue(data, buf.ReadFloat()); });
                    }
                    else if (fieldType == typeof(System.Byte))
                    {
                        serializationData.serializationActions.Add((data, buf) => { buf.WriteByte((byte)fic.GetValue(data)); });
                        serializationData.deserializationActions.Add((data, buf) => { fic.SetValue(data, buf.ReadByte()); });
                    }
                    else if (fieldType == typeof(System.String))
                    {
                        serializationData.serializationActions.Add((data, buf) => { buf.WriteString((string)fic.GetValue(data)); });
                        serializationData.deserializationActions.Add((data, buf) => { fic.SetValue(data, buf.ReadString()); });
                    }
                    else if (fieldType == typeof(System.Boolean))
                    {
                        serializationData.serializationActions.Add((data, buf) => { buf.WriteBool((bool)fic.GetValue(data)); });
                        serializationData.deserializationActions.Add((data, buf) => { fic.SetValue(data, buf.ReadBool()); });
                    }
                    else if (fieldType == typeof(GameItem))
                    {
                        // A GameItem travels as the string produced by
                        // Serializer.Serialize_WithTypeName, with a null string meaning no item.
                        // On reading, that string is handed back to Serializer.Deserialize.
                        serializationData.serializationActions.Add((data, buf) => { object gi = fic.GetValue(data); buf.WriteString(gi != null ? Serializer.Serialize_WithTypeName(gi) : null); });
                        serializationData.deserializationActions.Add((data, buf) => { fic.SetValue(data, Serializer.Deserialize(buf.ReadString())); });
                    }
                    else if (fieldType.IsEnum)
                    {
                        // Enum fields, such as the DamageType in HitParams or the Hero.SkillType
                        // in SetQuickPanelSkillParams, go through WriteInt and ReadInt like plain
                        // integers.
                        serializationData.serializationActions.Add((data, buf) => { buf.WriteInt((int)fic.GetValue(data)); });
                        serializationData.deserializationActions.Add((data, buf) => { fic.SetValue(data, buf.ReadInt()); });
                    }
                    else if (fieldType == typeof(Position))
                    {
                        serializationData.serializationActions.Add((data, buf) => { buf.WritePosition((Position)fic.GetValue(data)); });
                        serializationData.deserializationActions.Add((data, buf) => { fic.SetValue(data, buf.ReadPosition()); });
                    }
                    else if (fieldType == typeof(Rotation))
                    {
                        serializationData.serializationActions.Add((data, buf) => { buf.WriteRotation((Rotation)fic.GetValue(data)); });
                        serializationData.deserializationActions.Add((data, buf) => { fic.SetValue(data, buf.ReadRotation()); });
                    }
                    else if (fieldType == typeof(Transformation))
                    {
                        serializationData.serializationActions.Add((data, buf) => { buf.WriteTransformation((Transformation)fic.GetValue(data)); });
                        serializationData.deserializationActions.Add((data, buf) => { fic.SetValue(data, buf.ReadTransformation()); });
                    }
                    else if (fieldType == typeof(object))
                    {
                        // Fields declared as object use the buffer's own WriteObject and
                        // ReadObject, so ByteStreamBuffer decides what such a field can carry.
                        serializationData.serializationActions.Add((data, buf) => { buf.WriteObject(fic.GetValue(data)); });
                        serializationData.deserializationActions.Add((data, buf) => { fic.SetValue(data, buf.ReadObject()); });
                    }
                    else
                        LOG.ErrorF("QHEvents: unknown type {0}. parameter type={1}", fieldType.FullName, serializationData.type.FullName);
                }
                // A field whose type matched no branch is only logged and gets no actions. The
                // class is still registered, but that field is left out of the stream on both
                // sides and keeps its constructor value after deserialization.
                m_serializable.Add(serializationData);
            }

            // Tokens come from type-name order rather than reflection order, so both ends agree
            // without sending any names. Adding or renaming a parameter class shifts the token of
            // every class that sorts after it; for example, DamageParams sorts before HitParams
            // and so gets the smaller token.
            m_serializable.Sort((r1, r2) => string.Compare(r1.type.Name, r2.type.Name));
            for (int i = 0; i < m_serializable.Count; ++i)
                m_typesToIndex[m_serializable[i].type] = i;
        }

        //-------------------------------------------------------------------------------------
        class SerializationData
        {
            /// <summary>
            /// The parameter class this entry writes and rebuilds. DeserializeParameter creates it
            /// with Activator.CreateInstance, so each registered class needs a public parameterless
            /// constructor; DialogSpeechParams supplies one explicitly alongside its constructor
            /// that takes arguments.
            /// </summary>
            public Type type;
            /// <summary>
            /// Per-field writers in field-name order. Each one reads its field from the payload
            /// object and appends the value to the buffer.
            /// </summary>
            public List<Action<object, ByteStreamBuffer>> serializationActions = new List<Action<object, ByteStreamBuffer>>();
            /// <summary>
            /// Per-field readers in the same order as serializationActions. Each one takes the next
            /// value from the buffer and stores it in the new instance.
            /// </summary>
            public List<Action<object, ByteStreamBuffer>> deserializationActions = new List<Action<object, ByteStreamBuffer>>();
        }

        /// <summary>
        /// Returns the position registered for data's exact runtime type. It returns -1 when data
        /// is null, is not a class instance, or belongs to a class with no entry. Strings, boxed
        /// numbers, bools and enums, which many Send helpers pass as payloads, all get -1. Lookup
        /// uses the exact type, so a derived class of a parameter class would not match.
        /// </summary>
        public static int GetSerializationToken(object data)
        {
            if (data == null)
                return -1;
            Type type = data.GetType();
            if (!type.IsClass)
                return -1;
            int index;
            if (m_typesToIndex.TryGetValue(type, out index))
                return index;
            return -1;
        }

        /// <summary>
        /// Writes the token as one byte, then each field in name order. The token is used directly
        /// as a list index, so it must be a value from GetSerializationToken other than -1. Because
        /// it is narrowed to a byte, the round trip holds only while tokens stay below 256.
        /// </summary>
        public static void SerializeParameter(int serializationToken, object data, ByteStreamBuffer buf)
        {
            var sd = m_serializable[serializationToken];
            buf.WriteByte((byte)serializationToken);
            // data must be an instance of the class registered at this token, because each action
            // reads it through that class's FieldInfo.
            foreach (var action in sd.serializationActions)
                action(data, buf);
        }

        /// <summary>
        /// Mirrors SerializeParameter: reads the one-byte token, creates a fresh instance of the
        /// class at that position, and fills its fields in the same name order. Field initializers
        /// run first and are then overwritten by the values read.
        /// </summary>
        public static object DeserializeParameter(ByteStreamBuffer buf)
        {
            // The byte comes back as 0 to 255 and must index an existing entry. It names the same
            // type only if both ends registered identical class sets.
            int serializationToken = buf.ReadByte();
            var sd = m_serializable[serializationToken];
            var data = Activator.CreateInstance(sd.type);
            foreach (var action in sd.deserializationActions)
                action(data, buf);
            return data;
        }

        //---------------------------------------------------------------------------------------
        public static void SetGameItemParameter(GameItem gi, out rpg.gameitem.GameItem pgi, out string pitemID)
        {
            // Both outputs are cleared first, so on return at most one of them is set, and neither
            // is set when gi fails its check.
            pgi = null;
            pitemID = null;
            // Uses GameItem's own truth test rather than a null comparison. When the test fails,
            // both outputs stay null.
            if (!gi)
                return;
            // An item flagged needSave is carried whole so its state travels with the event;
            // otherwise only its itemID is sent. The Create methods of PutToBackpackParams,
            // ItemPickedParams and ItemBoughtParams fill their item and id fields this way.
            if (gi.needSave)
                pgi = gi;
            else
                pitemID = gi.itemID;
        }

        //---------------------------------------------------------------------------------------
        public static void SendM2P_PutToBackpack(string heroID, PutToBackpackParams p) { sendEvent(heroID, QHEventType.M2P_PutToBackpack, p); }
        /// <summary>
        /// Each Send helper only forwards its arguments to sendEvent with a fixed QHEventType. The
        /// payload is either a parameter class below, which can go through SerializeParameter, or a
        /// single string, number, bool, enum or null, which has no token.
        /// </summary>
        public static void SendS2S_OnPutToBackpack(string heroID, PutToBackpackParams p) { sendEvent(heroID, QHEventType.S2S_OnPutToBackpack, p); }
        public static void SendM2P_TakeFromBackpack(string heroID, TakeFromBackpackParams p) { sendEvent(heroID, QHEventType.M2P_TakeFromBackpack, p); }
        public static void SendS2S_TakenFromBackpack(string heroID, TakeFromBackpackParams p) { sendEvent(heroID, QHEventType.S2S_TakenFromBackpack, p); }
        /// <summary>
        /// Carries no payload; the event type and the hero id alone describe the event.
        /// </summary>
        public static void SendS2S_BackpackFull(string heroID) { sendEvent(heroID, QHEventType.S2S_BackpackFull, null); }
        public static void SendM2M_SMSetState(string smLoid, string state) { sendEvent(smLoid, QHEventType.M2M_SMSetState, state); }
        public static void SendM2A_SMStateSet(string smLoid, string state) { sendEvent(smLoid, QHEventType.M2A_SMStateSet, state); }
        /// <summary>
        /// Events not addressed to an object pass null as the first argument. The same holds for
        /// SendM2A_DecorationEvent, both GameItemAdded helpers, the dialog start helpers and the
        /// location, secret, achievement and quest variable helpers.
        /// </summary>
        public static void SendM2A_TaskSetPointer(string objectLoid) { sendEvent(null, QHEventType.M2A_TaskSetPointer, objectLoid); }
        public static void SendM2A_TaskGot(string nodeID, string description) { sendEvent(nodeID, QHEventType.M2A_TaskGot, description); }
        public static void SendM2A_TaskComplete(string nodeID, string description) { sendEvent(nodeID, QHEventType.M2A_TaskComplete, description); }
        public static void SendM2A_DecorationEvent(string eventName) { sendEvent(null, QHEventType.M2A_DecorationEvent, eventName); }
        public static void SendM2A_GameItemAdded(GameItemAddedParams p) { sendEvent(null, QHEventType.M2A_GameItemAdded, p); }
        public static void SendS2S_GameItemAdded(GameItemAddedParams p) { sendEvent(null, QHEventType.S2S_GameItemAdded, p); }
        public static void SendM2A_GameItemDeleted(string loid) { sendEvent(loid, QHEventType.M2A_GameItemDeleted, null); }
        public static void SendM2A_Transform(string loid, Transformation transform) { sendEvent(loid, QHEventType.M2A_Transform, transform); }
        public static void SendA2A_Hit(string attacker, HitParams p) { sendEvent(attacker, QHEventType.A2A_Hit, p); }
        public static void SendS2S_Damaged(string loid, DamageParams p) { sendEvent(loid, QHEventType.S2S_Damaged, p); }
        public static void SendA2A_Freeze(string attacker, string target) { sendEvent(attacker, QHEventType.A2A_Freeze, target); }
        /// <summary>
        /// The duration is boxed as a float payload, so GetSerializationToken returns -1 for it.
        /// </summary>
        public static void S2S_SendFrozen(string loid, float duration) { sendEvent(loid, QHEventType.S2S_Frozen, duration); }
        public static void SendM2M_Explode(string loid, string dropperID) { sendEvent(loid, QHEventType.M2M_Explode, dropperID); }
        public static void SendM2A_Exploded(string loid) { sendEvent(loid, QHEventType.M2A_Exploded, null); }
        public static void SendA2M_Interact(string loid, string target) { sendEvent(loid, QHEventType.A2M_Interact, target); }   // Send to server
        public static void SendA2M_StopInteraction(string loid, string target) { sendEvent(loid, QHEventType.A2M_StopInteraction, target); }   // Send to server
        public static void SendM2M_InteractQuest(string loid, string target) { sendEvent(loid, QHEventType.M2M_InteractQuest, target); }   // While on server
        public static void SendS2S_OnInteraction(string loid, string actorID) { sendEvent(loid, QHEventType.S2S_OnInteraction, actorID); }   
        public static void SendS2S_InteractionStopped(string loid, string actorID) { sendEvent(loid, QHEventType.S2S_InteractionStopped, actorID); }
        public static void SendM2A_Interacted(string loid, string actorID) { sendEvent(loid, QHEventType.M2A_Interacted, actorID); }
        public static void SendM2A_Activate(string loid, bool active) { sendEvent(loid, QHEventType.M2A_Activate, active); }

        public static void SendA2M_PickItem(string actorLoid, string dropLoid) { sendEvent(actorLoid, QHEventType.A2M_PickItem, dropLoid); }
        public static void SendM2P_PickItemFailed(string actorLoid, string dropLoid) { sendEvent(actorLoid, QHEventType.M2P_PickItemFailed, dropLoid); }
        public static void SendM2A_ItemPicked(string actorLoid, string loid) { sendEvent(actorLoid, QHEventType.M2A_ItemPicked, loid); }
        public static void SendM2P_ItemPicked(string actorLoid, ItemPickedParams p) { sendEvent(actorLoid, QHEventType.M2P_ItemPicked, p); }
        public static void SendS2S_ItemPicked(string actorLoid, string loid) { sendEvent(actorLoid, QHEventType.S2S_ItemPicked, loid); }
        public static void SendS2S_EquipItem(string actorLoid, string entityID) { sendEvent(actorLoid, QHEventType.S2S_EquipItem, entityID); }
        public static void SendS2S_ItemEquipped(string actorLoid, string entityID) { sendEvent(actorLoid, QHEventType.S2S_ItemEquipped, entityID); }
        public static void SendA2O_ItemEquipped(string actorLoid, string itemID) { sendEvent(actorLoid, QHEventType.A2O_ItemEquipped, itemID); }
        public static void SendS2S_UnequipItem(string actorLoid, string entityID) { sendEvent(actorLoid, QHEventType.S2S_UnequipItem, entityID); }
        public static void SendS2S_UseItem(string heroID, UseItemParams p) { sendEvent(heroID, QHEventType.S2S_UseItem, p); }
        public static void SendS2S_ItemUsed(string heroID, string entityID) { sendEvent(heroID, QHEventType.S2S_ItemUsed, entityID); }
        public static void SendS2S_BuyItem(string heroID, string itemID) { sendEvent(heroID, QHEventType.S2S_BuyItem, itemID); }
        public static void SendS2S_ItemBought(string heroID, ItemBoughtParams p) { sendEvent(heroID, QHEventType.S2S_ItemBought, p); }
        public static void SendS2S_SellItem(string heroID, SendSellItemParams p) { sendEvent(heroID, QHEventType.S2S_SellItem, p); }
        public static void SendS2S_ItemSold(string heroID, string entityID) { sendEvent(heroID, QHEventType.S2S_ItemSold, entityID); }
        public static void SendS2S_UpgradeItem(string heroID, string entityID) { sendEvent(heroID, QHEventType.S2S_UpgradeItem, entityID); }
        public static void SendS2S_ItemUpgraded(string heroID, string entityID) { sendEvent(heroID, QHEventType.S2S_ItemUpgraded, entityID); }
        public static void SendS2S_SwapBackpackSlots(string heroID, SwapBackpackSlotsParams p) { sendEvent(heroID, QHEventType.S2S_SwapBackpackSlots, p); }
        public static void SendS2S_BackpackSlotsSwapped(string heroID, SwapBackpackSlotsParams p) { sendEvent(heroID, QHEventType.S2S_BackpackSlotsSwapped, p); }
        public static void SendS2S_SetQuickPanelItem(string heroID, SetQuickPanelItemParams p) { sendEvent(heroID, QHEventType.S2S_SetQuickPanelItem, p); }
        public static void SendS2S_QuickPanelItemSet(string heroID, SetQuickPanelItemParams p) { sendEvent(heroID, QHEventType.S2S_QuickPanelItemSet, p); }
        public static void SendS2S_SetQuickPanelSkill(string heroID, SetQuickPanelSkillParams p) { sendEvent(heroID, QHEventType.S2S_SetQuickPanelSkill, p); }
        public static void SendS2S_QuickPanelSkillSet(string heroID, SetQuickPanelSkillParams p) { sendEvent(heroID, QHEventType.S2S_QuickPanelSkillSet, p); }
        /// <summary>
        /// Both death helpers below carry only the DamageType of the cause as their payload.
        /// </summary>
        public static void SendA2A_Die(string loid, DamageType deathCause) { sendEvent(loid, QHEventType.A2A_OnDie, deathCause); }
        public static void SendS2S_Dead(string loid, DamageType deathCause) { sendEvent(loid, QHEventType.S2S_Dead, deathCause); }
        public static void SendS2S_DeathShown(string loid, DamageType deathCause) { sendEvent(loid, QHEventType.S2S_DeathShown, deathCause); }
        public static void SendM2O_Resurrected(string loid, float health) { sendEvent(loid, QHEventType.M2O_Resurrected, health); }
        public static void SendM2M_Drop(string loid, DropParams p) { sendEvent(loid, QHEventType.M2M_Drop, p); }
        public static void SendS2S_DropFromBackpack(string heroID, string entityID) { sendEvent(heroID, QHEventType.S2S_DropFromBackpack, entityID); }
        public static void SendS2S_ItemDropped(string loid, DropItemParams p) { sendEvent(loid, QHEventType.S2S_ItemDropped, p); }
        public static void SendA2O_ItemDropped(string loid, ItemDroppedParams p) { sendEvent(loid, QHEventType.A2O_ItemDropped, p); }
        public static void SendA2M_TakeToHand(string senderID, string itemLoid) { sendEvent(senderID, QHEventType.A2M_TakeToHand, itemLoid); }
        public static void SendA2M_TakeToHandFromBackpack(string senderID, string itemID) { sendEvent(senderID, QHEventType.A2M_TakeToHandFromBackpack, itemID); }
        public static void SendM2A_TakenToHand(string receiver, string itemLoid) { sendEvent(receiver, QHEventType.M2A_TakenToHand, itemLoid); }
        public static void SendA2M_DropFromHand(string senderID, string itemLOID) { sendEvent(senderID, QHEventType.A2M_DropFromHand, itemLOID); }
        public static void SendM2A_DroppedFromHand(string senderID, string itemLOID) { sendEvent(senderID, QHEventType.M2A_DroppedFromHand, itemLOID); }

        public static void SendM2M_Spawn(string loid, SpawnParams p) { sendEvent(loid, QHEventType.M2M_Spawn, p); }
        public static void SendM2M_Spawned(string spawner, string spawned) { sendEvent(spawner, QHEventType.M2M_Spawned, spawned); }
        public static void SendA2A_HeroSkillUsed(string heroID, HeroSkillUsedParams p) { sendEvent(heroID, QHEventType.A2A_HeroSkillUsed, p); }
        /// <summary>
        /// The skill and point helpers send the Hero enum value itself as the payload, not a
        /// parameter class.
        /// </summary>
        public static void SendS2S_HeroSkillUsed(string heroID, Hero.SkillType skillType) { sendEvent(heroID, QHEventType.S2S_HeroSkillUsed, skillType); }
        public static void SendS2S_UpgradeHeroSkill(string heroID, Hero.SkillType skillType) { sendEvent(heroID, QHEventType.S2S_UpgradeHeroSkill, skillType); }
        public static void SendS2S_HeroSkillUpgraded(string heroID, Hero.SkillType skillType) { sendEvent(heroID, QHEventType.S2S_HeroSkillUpgraded, skillType); }
        public static void SendS2S_UseHeroPoint(string heroID, Hero.PointType pointType) { sendEvent(heroID, QHEventType.S2S_UseHeroPoint, pointType); }
        public static void SendS2S_HeroPointUsed(string heroID, Hero.PointType pointType) { sendEvent(heroID, QHEventType.S2S_HeroPointUsed, pointType); }

        public static void SendA2A_Heal(string receiver, float healValue) { sendEvent(receiver, QHEventType.A2A_Heal, healValue); }
        public static void SendS2S_Healed(string loid, float healValue) { sendEvent(loid, QHEventType.S2S_Healed, healValue); }
        public static void SendM2A_OnTriggerEnter(string triggerLOID, OnTriggerParam p) { sendEvent(triggerLOID, QHEventType.M2A_OnTriggerEnter, p); }
        public static void SendM2A_OnTriggerExit(string triggerLOID, OnTriggerParam p) { sendEvent(triggerLOID, QHEventType.M2A_OnTriggerExit, p); }
        public static void SendA2A_Dig(string loid, Position position) { sendEvent(loid, QHEventType.A2A_Dig, position); }

        public static void SendS2S_ExitLocation(string heroID, ExitLocationParam p) { sendEvent(heroID, QHEventType.S2S_ExitLocation, p); }
        //--------------------------------------------------------------------------------------------
        public static void SendM2M_StartDialog(StartDialogParams p) { sendEvent(null, QHEventType.M2M_StartDialog, p); }
        public static void SendM2A_DialogStart(StartDialogParams p) { sendEvent(null, QHEventType.M2A_DialogStart, p); }
        /// <summary>
        /// Argument roles are swapped here: npc is the addressed id and nodeID is the payload.
        /// SendA2M_NextDialog is the reverse, with nodeID as the address and heroID as the payload.
        /// </summary>
        public static void SendM2A_DialogEnd(string nodeID, string npc) { sendEvent(npc, QHEventType.M2A_DialogEnd, nodeID); }
        public static void SendM2A_DialogAvailable(string npc, DialogAvailableParams p) { sendEvent(npc, QHEventType.M2A_DialogAvailable, p); }
        public static void SendM2A_DialogNeedTalk(string npc, bool need) { sendEvent(npc, QHEventType.M2A_DialogNeedTalk, need); }
        public static void SendM2A_DialogSetSpeech(string npcID, DialogSpeechParams p) { sendEvent(npcID, QHEventType.M2A_DialogSetSpeech, p); }
        public static void SendA2M_NextDialog(string nodeID, string heroID) { sendEvent(nodeID, QHEventType.A2M_NextDialog, heroID); }
        public static void SendM2A_DialogNext(string nodeID) { sendEvent(nodeID, QHEventType.M2A_DialogNext, null); }
        public static void SendM2A_DialogSetGiveItem(string npcID, DialogSetGiveItemParams p) { sendEvent(npcID, QHEventType.M2A_DialogSetGiveItem, p); }
        public static void SendM2M_DialogGiveItem(string nodeID, DialogGiveItemParams p) { sendEvent(nodeID, QHEventType.M2M_DialogGiveItem, p); }
        public static void SendM2M_DialogTakeItem(string nodeID, DialogTakeItemParams p) { sendEvent(nodeID, QHEventType.M2M_DialogTakeItem, p); }
        public static void SendM2A_GiveQuestItem(string sender, string questItemID) { sendEvent(sender, QHEventType.M2A_GiveQuestItem, questItemID); }
        public static void SendM2A_TakeQuestItem(string sender, string questItemID) { sendEvent(sender, QHEventType.M2A_TakeQuestItem, questItemID); }
        public static void SendM2M_QuestAddExperience(string sender, string experienceID) { sendEvent(sender, QHEventType.M2M_QuestAddExperience, experienceID); }
        public static void SendM2A_AddExperience(string receiver, int experience) { sendEvent(receiver, QHEventType.M2A_AddExperience, experience); }
        public static void SendS2S_ExperienceAdded(string receiver, int experience) { sendEvent(receiver, QHEventType.S2S_ExperienceAdded, experience); }
        public static void SendM2A_OpenLocation(string sender, string locationID) { sendEvent(sender, QHEventType.M2A_OpenLocation, locationID); }
        public static void SendM2A_OnLocationEnter() { sendEvent(null, QHEventType.M2A_OnLocationEnter, null); }
        public static void SendM2A_LocationComplete(string locationID) { sendEvent(null, QHEventType.M2A_LocationComplete, locationID); }
        public static void SendM2A_OnLocationExit() { sendEvent(null, QHEventType.M2A_OnLocationExit, null); }
        public static void SendM2A_OnSecretFound() { sendEvent(null, QHEventType.M2A_OnSecretFound, null); }
        public static void SendM2A_CompleteAchievement(string achievementID) { sendEvent(null, QHEventType.M2A_CompleteAchievement, achievementID); }
        public static void SendM2M_SetQuestVariable(SetQuestVariableParams p) { sendEvent(null, QHEventType.M2M_SetQuestVariable, p); }


        public static void SendM2O_EnemyPlaySound(string enemyID, gameobject.EnemySounds.SoundType soundType) { QHEvents.sendEvent(enemyID, QHEventType.M2O_EnemyPlaySound, soundType); }

        /// <summary>
        /// Forwards a PUNServer.Event as the payload with no id. Since it is not a nested class of
        /// QHEvents, it has no serialization token.
        /// </summary>
        public static void SendLocalServerEvent(PUNServer.Event e) { sendEvent(null, QHEventType.LocalServerEvent, e); }

        //---------------------------------------------------------------------------------------
        // Client to Plot
        public class PutToBackpackParams
        {
            /// <summary>
            /// Create sets at most one of gameItem and itemID, through SetGameItemParameter; amount
            /// is stored as given.
            /// </summary>
            public GameItem gameItem;
            public string itemID;
            public int amount;

            public static PutToBackpackParams Create(GameItem gameItem, int amount)
            {
                PutToBackpackParams p = new PutToBackpackParams() { amount = amount };
                SetGameItemParameter(gameItem, out p.gameItem, out p.itemID);
                return p;
            }
        }

        public class TakeFromBackpackParams
        {
            public string entityID;
            public int amount;
        }
        //---------------------------------------------------------------------------------------
        // Master to Owner
        public class GameItemAddedParams
        {
            public string itemID;
            public bool hero;
            public GameItem gameItem;
            public string loid;
            public Position position;

            /// <summary>
            /// Chooses one of three encodings. An item that does not need saving sends only itemID.
            /// A saved item that is not a hero sends the whole GameItem. A saved hero sends neither
            /// and only sets hero to true. Unlike SetGameItemParameter, gi is read without a truth
            /// test, so it must not be null. loid and position are stored in every case.
            /// </summary>
            public static GameItemAddedParams Create(GameItem gi, string loid, Position position)
            {
                GameItemAddedParams p = new GameItemAddedParams() { loid = loid, position = position };
                if (!gi.needSave)
                    p.itemID = gi.itemID;
                else if (gi.type != GameItem.Type.Hero)
                    p.gameItem = gi;
                else
                    p.hero = true;
                return p;
            }
        }
        //---------------------------------------------------------------------------------------
        //Server to server
        public class HitParams
        {
            /// <summary>
            /// Carries the same values as DamageParams but with target in place of attacker. In
            /// name order, HitParams is written as damage, damageType, pushBackImpulse, then
            /// target.
            /// </summary>
            public string target;
            public DamageType damageType;
            public float damage;
            public Position pushBackImpulse;
        }

        //-------------------------------------------------------------------------------------
        // Server to server
        public class DamageParams
        {
            public string attacker;
            public float damage;
            public DamageType damageType;
            public Position pushBackImpulse;
        }

        //---------------------------------------------------------------------------------------------------
        // Server to client
        //---------------------------------------------------------------------------------------------------
        public class ItemPickedParams
        {
            public string itemID;
            public GameItem gameItem;
            public int amount;

            public static ItemPickedParams Create(GameItem gi, int amount)
            {
                ItemPickedParams p = new ItemPickedParams() { amount = amount };
                SetGameItemParameter(gi, out p.gameItem, out p.itemID);
                return p;
            }
        }

        public class UseItemParams
        {
            /// <summary>
            /// Written in name order, backpack before slot.
            /// </summary>
            public int slot;
            public bool backpack;
        }

        public class ItemBoughtParams
        {
            public string entityID;
            public GameItem gameItem;

            public static ItemBoughtParams Create(GameItem gi)
            {
                ItemBoughtParams p = new ItemBoughtParams();
                SetGameItemParameter(gi, out p.gameItem, out p.entityID);
                return p;
            }

        }

        public class SendSellItemParams
        {
            public string entityID;
            public string shopName;
        }

        public class SwapBackpackSlotsParams
        {
            public int slot1;
            public int slot2;
        }

        public class SetQuickPanelItemParams
        {
            public int slot;
            /// <summary>
            /// Name order puts enityID before slot, so it is written first; the field's spelling is
            /// part of that order.
            /// </summary>
            public string enityID;
        }

        public class SetQuickPanelSkillParams
        {
            public int slot;
            public Hero.SkillType skillType;
        }
        //---------------------------------------------------------------------------------------
        // Server to owner
        //---------------------------------------------------------------------------------------
        public class DropParams
        {
            public string dropID;
            public Position position;
        }

        public class DropItemParams
        {
            /// <summary>
            /// Written in name order: chest, downPos, dropSequenceIndex, playSound, position,
            /// sendOther. These bools are separate fields here, while ItemDroppedParams packs
            /// PlaySound and Chest into one flags byte.
            /// </summary>
            public Position position;
            public Position downPos;
            public byte dropSequenceIndex;
            public bool playSound;
            public bool chest;
            public bool sendOther;
        }
        //---------------------------------------------------------------------------------------
        public class ItemDroppedParams
        {
            public string itemID;
            public GameItem gameItem;
            public int amount;
            public Position position;
            public Position downPos;
            public byte dropSequenceIndex;
            /// <summary>
            /// Holds Flags values combined and cast to byte: PlaySound alone is 1, Chest alone is
            /// 2, and both together are 3. The field's type is byte, not the enum, so it goes
            /// through the byte branch.
            /// </summary>
            public byte flags;

            [Flags]
            public enum Flags : byte
            {
                PlaySound = 1,
                Chest = 2,
            }
        }

        public class SpawnParams
        {
            public string spawnType;
            /// <summary>
            /// Position and Rotation use the buffer's dedicated writers. The order on the stream is
            /// position, rotation, spawnType.
            /// </summary>
            public Position position;
            public Rotation rotation;
        }

        public class HeroSkillUsedParams
        {
            public Hero.SkillType skillType;
            /// <summary>
            /// A Transformation, so it goes through WriteTransformation. Name order writes
            /// skillType before transform.
            /// </summary>
            public Transformation transform;
        }

        // Triggers

        public class OnTriggerParam
        {
            public string loid;
            public string itemID;
        }

        public class ExitLocationParam
        {
            public string locationID;
            public string enterID;
            public bool locationComplete;
        }

        // Dialogs
        public class StartDialogParams
        {
            /// <summary>
            /// A new instance starts with String.Empty here. After deserialization this value is
            /// replaced by whatever string was read, which may be null.
            /// </summary>
            public string npcName = String.Empty;
            public string heroID;
            public string npcID;
            public string npcIcon;
            public string senderID;
        }

        public class DialogAvailableParams
        {
            public string nodeID;
            public bool available;
        }

        public class DialogSpeechParams
        {
            /// <summary>
            /// A const is a static literal field, so GetFields with Instance skips it and it is
            /// never serialized.
            /// </summary>
            public const string HERO_ID = "hero";

            /// <summary>
            /// True only when actorID equals this constant exactly, using case-sensitive ordinal
            /// comparison. As a property it is never sent, so a receiver gets it from the
            /// transmitted actorID.
            /// </summary>
            public bool actorHero { get { return this.actorID == HERO_ID; } }

            public string actorID;
            public string text;
            public bool branch;
            public string senderID;
            public string experienceID;

            /// <summary>
            /// The parameterless constructor that DeserializeParameter reaches through
            /// Activator.CreateInstance before filling the fields from the buffer.
            /// </summary>
            public DialogSpeechParams() { }
            /// <summary>
            /// experienceID is not set here and stays null unless assigned afterwards; branch is
            /// false unless passed.
            /// </summary>
            public DialogSpeechParams(string actorID, string text, string senderID, bool branch = false)
            {
                this.actorID = actorID;
                this.text = text;
                this.branch = branch;
                this.senderID = senderID;
            }
        }

        public class DialogSetGiveItemParams
        {
            /// <summary>
            /// Same fields as DialogGiveItemParams and DialogTakeItemParams, but each is its own
            /// class and so has its own token.
            /// </summary>
            public string itemID;
            public int amount;
        }

        public class DialogGiveItemParams
        {
            public string itemID;
            public int amount;
        }

        public class DialogTakeItemParams
        {
            public string itemID;
            public int amount;
        }

        public class SetQuestVariableParams
        {
            /// <summary>
            /// Both travel as strings. Name order writes value before variable.
            /// </summary>
            public string variable;
            public string value;
        }

    }
}
