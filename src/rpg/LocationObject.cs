/*
 * Pairs a game item with a behavior object, tracks the object's transform and active flag, and
 * serializes through DataContract. Before writing, _OnSerializing fills the private backing
 * fields: it stores the whole item or behavior only when it needs saving or belongs to a change
 * record, and otherwise stores just the item ID. After reading, _OnDeserialized rebuilds gameItem
 * and behavior from those fields, deriving the behavior from the item type when none was stored.
 * GetChanges compares the object with an initial state to build a sparse change record, and
 * ApplyChanges merges such a record into another instance.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using UnityEngine;
using rpg.gameitem;
using rpg.game;


namespace rpg
{
    namespace location
    {
        [DataContract]
        public class LocationObject : ILocationObject
        {
            /// <summary>
            /// Holds the inverse of active, so the default false means the object starts out
            /// active.
            /// </summary>
            [DataMember]
            private bool ia;
            [DataMember]
            private Transformation t;
            [DataMember]
            private rpg.gameitem.GameItem gi;
            /// <summary>
            /// Holds only the item ID when the full item is not written; _OnDeserialized recreates
            /// the item from it.
            /// </summary>
            [DataMember]
            private string iid;
            /// <summary>
            /// One slot per behavior class, filled by _OnSerializing, so each behavior is
            /// serialized under its own declared type.
            /// </summary>
            [DataMember]
            private Behavior b;
            [DataMember]
            private HP bhp;
            [DataMember]
            private Enemy be;
            [DataMember]
            private Spawn bs;
            [DataMember]
            private bool rt;

            /// <summary>
            /// Set only on records built by GetChanges; it makes _OnSerializing write the full item
            /// and behavior.
            /// </summary>
            public bool isChanges { get; private set; } = false;
            public string loid { get; private set; }
            public bool active { get { return !this.ia; } set { this.ia = !value; } }
            public bool runtime { get { return this.rt; } set { this.rt = value; } }
            public bool transformChanged { get; set; } = false;
            public Transformation transform { get { return this.t; } set { this.t = value; } }
            ITransformation ILocationObject.transform { get { return this.transform; } }
            public GameItem gameItem { get; private set; } = null;
            public Behavior behavior { get; private set; } = null;
            public BehaviorType behaviorType { get { return this.behavior ? this.behavior.type : BehaviorType.None; } }
            /// <summary>
            /// A null check, so code can write if (lo).
            /// </summary>
            public static implicit operator bool(LocationObject r) { return r != null; }
            /// <summary>
            /// Hero, Hat and Weapon items never yield a record. Runtime objects, or a call without
            /// an initial state, return this object itself. Otherwise the result is null when
            /// nothing differs. If something does differ, a new record gets loid and active plus
            /// only the changed parts. For example, if only active flipped, the record's transform,
            /// gameItem and behavior stay null.
            /// </summary>
            public LocationObject GetChanges(LocationObject initialState)
            {
                if (this.gameItem)
                {
                    switch (this.gameItem.type)
                    {
                        case GameItem.Type.Hero:
                        case GameItem.Type.Hat:
                        case GameItem.Type.Weapon: return null;
                    }
                }
                if (this.runtime || initialState == null) return this;
                bool gameItemChanged = this.gameItem && this.gameItem.changed;
                bool behaviorChanged = this.behavior && this.behavior.changed;
                if (!this.transformChanged && !gameItemChanged && !behaviorChanged && initialState.active == this.active)
                    return null;
                var lo = new LocationObject();
                lo.isChanges = true;
                lo.loid = this.loid;
                lo.active = this.active;
                if (this.transformChanged) lo.transform = this.transform;
                if (gameItemChanged) lo.gameItem = this.gameItem;
                if (behaviorChanged) lo.behavior = this.behavior;
                return lo;
            }
            /// <summary>
            /// Always copies active. A null transform, item or behavior in the record means keep
            /// the current one.
            /// </summary>
            public void ApplyChanges(LocationObject lo)
            {
                this.active = lo.active;
                if (lo.transform != null)
                {
                    this.transform = lo.transform;
                    // Setting this flag lets a later GetChanges report the applied transform
                    // again.
                    this.transformChanged = true;
                }
                if (lo.gameItem) this.gameItem = lo.gameItem;
                if (lo.behavior) this.behavior = lo.behavior;
            }
            [OnDeserialized]
            private void _OnDeserialized(StreamingContext context)
            {
                // A full stored item takes precedence over rebuilding one from its ID.
                if (this.gi) this.gameItem = this.gi;
                else this.gameItem = GameItemManager.CreateGameItem(this.iid);
                
                // The first filled slot wins, and at most one is filled on save.
                if (this.b) this.behavior = this.b;
                else if (this.bhp) this.behavior = this.bhp;
                else if (this.be) this.behavior = this.be;
                else if (this.bs) this.behavior = this.bs;
                // With no stored behavior, a fresh one is derived from the item's type.
                // SetGameItem also reassigns gameItem to the same item.
                if (!this.behavior) this.SetGameItem(this.gameItem);
            }
            [OnSerializing]
            private void _OnSerializing(StreamingContext context)
            {
                // Clearing every slot first keeps values from an earlier save out of this one.
                this.b = null;
                this.be = null;
                this.bs = null;
                this.bhp = null;
                // A behavior that needs no saving is left out and is rebuilt fresh from the item
                // on load.
                if (this.behavior && (this.behavior.needSave || this.isChanges))
                {
                    if (this.behavior is HP)
                    {
                        this.bhp = (HP)this.behavior;
                    }
                    else if (this.behavior is Enemy)
                    {
                        this.be = (Enemy)this.behavior;
                    }
                    else if (this.behavior is Spawn)
                    {
                        this.bs = (Spawn)this.behavior;
                    } else
                    {
                        this.b = this.behavior;
                    }
                }
                this.gi = null;
                this.iid = null;
                // With no item, both gi and iid stay null.
                if(this.gameItem)
                {
                    if(this.gameItem.needSave || this.isChanges) this.gi = this.gameItem;
                    else this.iid = this.gameItem.itemID;
                }
            }
            public void Init(string loid, LocationObjectParams p)
            {
                this.loid = loid;
                // Runs only when a behavior exists, so the behavior must be set before this call.
                if (this.behavior) this.behavior.Init(this, p);
            }

            /// <summary>
            /// A null item, an item type not listed, or an unlisted LocObject ID leaves any
            /// existing behavior in place. An unknown interactableType falls back to the plain
            /// Interactable.
            /// </summary>
            public void SetGameItem(GameItem gi)
            {
                this.gameItem = gi;
                if (!this.gameItem) return;
                switch (gameItem.type)
                {
                    case GameItem.Type.HP: this.behavior = new HP(); break;
                    case GameItem.Type.Enemy: this.behavior = new Enemy(); break;
                    case GameItem.Type.Hero: this.behavior = new Hero(); break;
                    case GameItem.Type.Interactable:
                        switch (gameItem.asInteractable.interactableType)
                        {
                            case "onetime": this.behavior = new Interactable_OneTime(); break;
                            case "torch": this.behavior = new Interactable_Torch(); break;
                            case "heal": this.behavior = new Interactable_Heal(); break;
                            case "healing_point": this.behavior = new Interactable_HealingPoint(); break;
                            case "npc": this.behavior = new Interactable_NPC(); break;
                            case "transportable": this.behavior = new Interactable_Transportable(); break;
                            case "shop": this.behavior = new Interactable_Shop(); break;
                            case "movable": this.behavior = new Interactable_Movable(); break;
                            case "bomb": this.behavior = new Interactable_Bomb(); break;
                            case "statemachine": this.behavior = new Interactable_StateMachine(); break;
                            case "switch": this.behavior = new Interactable_Switch(); break;
                            case "door": this.behavior = new Interactable_Door(); break;
                            case "gate": this.behavior = new Interactable_Gate(); break;
                            case "trigger": this.behavior = new Interactable_Trigger(); break;
                            case "treasure": this.behavior = new Interactable_Treasure(); break;
                            case "exit": this.behavior = new Interactable_Exit(); break;
                            default: this.behavior = new Interactable(); break;
                        }
                        break;
                    case GameItem.Type.LocObject:
                        switch (gameItem.itemID)
                        {
                            case "locobj_drop": this.behavior = new Drop(); break;
                            case "locobj_spawn": this.behavior = new Spawn(); break;
                            case "locobj_dummy": this.behavior = new Dummy(); break;
                        }
                        break;
                }
            }

            /// <summary>
            /// Tolerance for both position checks, so moves smaller than 0.01 are ignored.
            /// </summary>
            private const float SAME_POSITION_DELTA = 0.01f;
            /// <summary>
            /// Until a change has been recorded, a move the XZ check finds within the delta is
            /// dropped. After the first recorded change, only the full position check decides. A
            /// move that passes stores t and sets transformChanged for GetChanges.
            /// </summary>
            public void UpdateState_Transformation(Transformation t)
            {
                if (!this.transformChanged)
                {
                    if (this.transform.IsSamePositionXZ(ref t, SAME_POSITION_DELTA)) return;
                }
                if (this.transform.IsSamePosition(ref t, SAME_POSITION_DELTA)) return;
                this.transformChanged = true;
                this.transform = t;
            }
            static private Dictionary<string, int> rs = null;
        }
    }
}
