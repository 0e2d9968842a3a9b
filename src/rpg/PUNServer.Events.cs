/*
 * Queues outgoing network events, delivers the part meant for this client right away, and batches
 * the rest by audience into one serialized byte array per batch. On receipt, it turns incoming
 * arrays back into queued Event objects. Callers enqueue through SendEvent or SendGameEvent.
 * ProcessEvents then drains m_toSendEvents, hands local deliveries to OnEvent and moves
 * remote-bound events into m_gameEventsToMerge; SendEvents groups those, and RaiseMergedEvents
 * writes, optionally compresses and raises each group. Incoming messages pass through OnEvent and
 * PushReceivedEvent, which expands arrays via ParseEventArray into m_receivedEvents, read by
 * PeekEvent and PopEvent. An event reaches the network only after ProcessEvents and then
 * SendEvents have both run.
 */
using pellavel;
using rpg.game;
using System;
using System.Collections.Generic;

namespace rpg
{
	public partial class PUNServer
	{
		#region Events

		/// <summary>
		/// Returns the oldest received event without removing it, or null on an empty queue where
		/// Queue.Peek would throw.
		/// </summary>
		public Event PeekEvent()
		{
			return m_receivedEvents.Count == 0 ? null : m_receivedEvents.Peek();
		}

		/// <summary>
		/// Removes and returns the oldest received event; it returns null on an empty queue, so
		/// callers can loop until null.
		/// </summary>
		public Event PopEvent()
		{
			return m_receivedEvents.Count == 0 ? null : m_receivedEvents.Dequeue();
		}

		/// <summary>
		/// Each overload fixes the payload to one type at compile time and funnels into
		/// SendEventInt as a CustomEvent carrying gameEventCode; this one sends no payload.
		/// </summary>
		public void SendEvent(byte gameEventCode, ReceiverGroup group, int[] receivers = null)
		{
			SendEventInt(gameEventCode, null, group, receivers);
		}

		public void SendEvent(byte gameEventCode, byte[] data, ReceiverGroup group, int[] receivers = null)
		{
			SendEventInt(gameEventCode, data, group, receivers);
		}

		public void SendEvent(byte gameEventCode, string data, ReceiverGroup group, int[] receivers = null)
		{
			SendEventInt(gameEventCode, data, group, receivers);
		}
		
		public void SendEvent(byte gameEventCode, bool data, ReceiverGroup group, int[] receivers = null)
		{
			SendEventInt(gameEventCode, data, group, receivers);
		}
		
		public void SendEvent(byte gameEventCode, int data, ReceiverGroup group, int[] receivers = null)
		{
			SendEventInt(gameEventCode, data, group, receivers);
		}

		public void SendEvent(byte gameEventCode, int[] data, ReceiverGroup group, int[] receivers = null)
		{
			SendEventInt(gameEventCode, data, group, receivers);
		}

		public void SendEvent(byte gameEventCode, rpg.game.Position data, ReceiverGroup group, int[] receivers = null)
		{
			SendEventInt(gameEventCode, data, group, receivers);
		}

		/// <summary>
		/// Passing receivers sets TargetActors, which makes ProcessEvents skip local delivery and
		/// send only to those actors. With null, group decides both local delivery and the remote
		/// audience.
		/// </summary>
		private void SendEventInt(byte gameEventCode, object data, ReceiverGroup group, int[] receivers = null)
		{
			var options = new RaiseEventOptions()
			{
				CachingOption = EventCaching.DoNotCache,
				Receivers = (global::ReceiverGroup)group,
				TargetActors = receivers
			};

			m_toSendEvents.Add(new ServerEvent()
				{
					eventType = Events.CustomEvent,
					gameEventCode = gameEventCode,
					eventContent = data,
					sendReliable = true,
					options = options
				});
		}

		/// <summary>
		/// Only the master sends anything here. It targets a single actor through TargetActors and
		/// leaves Receivers at its default.
		/// </summary>
		public void SendGameEvent(string receiver, QHEventType eventType, object data, int playerID)
		{
			if(!isMaster)
				return;

			var options = new RaiseEventOptions()
			{
				CachingOption = EventCaching.DoNotCache,
				TargetActors = new[] { playerID }
			};

			SendEvent(Events.GameEvent, new GameEvents.Event(receiver, eventType, data), options, eventType);
		}

		/// <summary>
		/// Broadcast form used by the public router below. The group decides both local delivery
		/// and the remote audience in ProcessEvents.
		/// </summary>
		private void SendGameEvent(ReceiverGroup group, string receiver, QHEventType eventType, object data)
		{
			var options = new RaiseEventOptions()
			{
				CachingOption = EventCaching.DoNotCache,
				Receivers = (global::ReceiverGroup)group,
			};

			SendEvent(Events.GameEvent, new GameEvents.Event(receiver, eventType, data), options, eventType);
		}

		/// <summary>
		/// Queues a ServerEvent; qhEventType travels with game events and defaults to Invalid for
		/// other kinds.
		/// </summary>
		private void SendEvent(Events eventType, object data, RaiseEventOptions options, QHEventType qhEventType = rpg.game.QHEventType.Invalid)
		{
			m_toSendEvents.Add(
				new ServerEvent()
					{
						eventType = eventType,
						eventContent = data,
						sendReliable = true,
						options = options,
						qhEventType = qhEventType
					});
		}

		public void ProcessEvents()
		{
			// The two lists are swapped so that any event queued while the loop runs, for example
			// by code reached from OnEvent, lands in the fresh m_toSendEvents instead of modifying
			// the list being enumerated.
			var tmp = m_toSendEvents;
			m_toSendEvents = m_sendingEvents;
			m_sendingEvents = tmp;
			m_toSendEvents.Clear();
			var isMaster = this.isMaster; //this field calculated each time

			// There is no network offline: All, MasterClient and Self are delivered locally, while
			// Others has no one to reach and is dropped.
			if(offlineMode)
			{
				foreach(var evnt in m_sendingEvents)
				{
					try
					{
						switch((ReceiverGroup)evnt.options.Receivers)
						{
							case ReceiverGroup.All:
							case ReceiverGroup.MasterClient:
							case ReceiverGroup.Self:
                                OnEvent(evnt.eventType, evnt.eventContent, 0);
								break;
							
							case ReceiverGroup.Others:
								continue;

							default:
								LOG.ErrorF("PUNServer.ProcessEvents: invalid receiver group '{0}'", (ReceiverGroup)evnt.options.Receivers);
								continue;
						}
					}
					catch(Exception e)
					{
						LOG.ExceptionF(e, "PUNServer.SendEvents: event={0}", evnt.eventType);
					}
				}

				m_sendingEvents.Clear();
				return;
			}

			// When this client is alone, remote-bound events are not even queued for merging.
			var hasOtherPlayers = PhotonNetwork.otherPlayers.Length > 0;

			foreach(var evnt in m_sendingEvents)
			{
				try
				{
					// Events with explicit TargetActors skip local delivery and go straight to
					// merging.
					if(evnt.options.TargetActors == null)
					{
						switch((ReceiverGroup)evnt.options.Receivers)
						{
							case ReceiverGroup.All:
                                OnEvent(evnt.eventType, evnt.eventContent, 0);
								// After local delivery the group is narrowed to Others so the
								// network copy does not come back to this client; it can then
								// merge with plain Others events.
								evnt.options.Receivers = global::ReceiverGroup.Others;
								break;

							case ReceiverGroup.Self:
                                OnEvent(evnt.eventType, evnt.eventContent, 0);
								continue;

							// On the master this event is handled locally only; on any other
							// client it breaks out to be sent to the master.
							case ReceiverGroup.MasterClient:
								if(isMaster)
								{
                                    OnEvent(evnt.eventType, evnt.eventContent, 0);
									continue;
								}
								break;
							case ReceiverGroup.Others:
								break;
							default:
								LOG.ErrorF("PUNServer.ProcessEvents: invalid receiver group '{0}'", (ReceiverGroup)evnt.options.Receivers);
								continue;
						}
					}

					if(hasOtherPlayers)
					{
						m_gameEventsToMerge.Add(evnt);
					}
				}
				catch(Exception e)
				{
					LOG.ExceptionF(e, "PUNServer.SendEvents: event={0}", evnt.eventType);
				}
			}

			m_sendingEvents.Clear();
		}

		/// <summary>
		/// Groups consecutive events that share the same Receivers and TargetActors and raises one
		/// message per group, keeping their order. For example, queued audiences [Others, Others,
		/// MasterClient, Others] give three messages: one with two events, then one with one, then
		/// one with one.
		/// </summary>
		public void SendEvents()
		{
			if(m_gameEventsToMerge.Count == 0)
				return;
			
			try
			{
				m_mergedEvents.Clear();
				foreach(var evnt in m_gameEventsToMerge)
				{
					if(m_mergedEvents.Count == 0)
					{
						m_mergedEvents.Add(evnt);
						continue;
					}

					var first = m_mergedEvents[0];

					// A new batch starts when Receivers differ, or when either side has
					// TargetActors and the arrays are not equal. Two null target lists count as
					// equal.
					if(first.options.Receivers != evnt.options.Receivers ||
						(first.options.TargetActors != null || evnt.options.TargetActors != null) &&
						!pellavel.utils.Array.ArraysEqual(first.options.TargetActors, evnt.options.TargetActors))
					{
						RaiseMergedEvents(m_mergedEvents);
						m_mergedEvents.Clear();
					}

					m_mergedEvents.Add(evnt);
				}

				RaiseMergedEvents(m_mergedEvents);
				m_mergedEvents.Clear();
			}
			catch(Exception e)
			{
				LOG.Exception("PUNServer.SendEvents", e);
			}

			// This sits outside the try, so a failing batch is not resent on the next call.
			m_gameEventsToMerge.Clear();
		}

		/// <summary>
		/// Writes every event of a batch into m_streamBuffer, then reuses the first ServerEvent as
		/// the carrier by replacing its type and content with an EventArray byte copy. Its options
		/// decide who receives the whole batch. A master with no tracked other players sends
		/// nothing.
		/// </summary>
		private void RaiseMergedEvents(List<ServerEvent> events)
		{
			if(events.Count == 0 || (isMaster && m_otherPlayers.Count == 0))
				return;
			
			m_streamBuffer.Reset();

			foreach(var evnt in events)
			{
				try
				{
					// Each entry starts with a marker byte that ParseEventArray reads: a
					// game-event marker written by SerializeGameEvent, or gameEventCode followed
					// by one object for custom events.
					switch(evnt.eventType)
					{
						case Events.GameEvent:
							SerializeGameEvent((GameEvents.Event)evnt.eventContent, m_streamBuffer);
							break;
						case Events.CustomEvent:
							m_streamBuffer.WriteByte(evnt.gameEventCode);
							m_streamBuffer.WriteObject(evnt.eventContent);
							break;
						default:
							LOG.ErrorF("PUNServer.RaiseToMergeGameEvents: invalid event type {0}", evnt.eventType);
							break;
					}
				}
				catch(Exception e)
				{
					LOG.ExceptionF(e, "PUNServer.RaiseToMergeGameEvents: eventType={0} content type={1}", evnt.eventType, evnt.eventContent != null ? evnt.eventContent.GetType().FullName : "null");
				}
			}

			// If every entry failed to serialize, nothing is left to send.
			if(m_streamBuffer.empty)
				return;

			var first = events[0];
			first.eventType = Events.EventArray;
			first.eventContent = m_streamBuffer.CloneData();

            first.qhEventType = QHEventType.Invalid;

			// The loop runs at most once, since every path breaks to the plain send below or
			// returns. Payloads under 150 bytes, failed compression, or results no smaller than
			// the input go out uncompressed. For example, 400 bytes compressing to 120 are sent as
			// EventArray_Compressed with a 120-byte copy of m_buffer.
			while(first.eventContent != null && first.eventType == Events.EventArray)
			{
				var bytes = first.eventContent as byte[];
				if(bytes == null || bytes.Length < 150)
					break;

				int newLength;
				if(!Zip.CompressInplace(bytes, m_buffer, out newLength))
				{
					LOG.ErrorF("PUNServer.RaiseEvent: unable to compress event {0}", first.eventType);
					break;
				}

				if(bytes.Length <= newLength)
					break;

				PhotonNetwork.RaiseEvent((byte)Events.EventArray_Compressed, pellavel.utils.Array.Clone(m_buffer, 0, newLength), first.sendReliable, first.options);
				return;
			}

			PhotonNetwork.RaiseEvent((byte)first.eventType, first.eventContent, first.sendReliable, first.options);
		}

		/// <summary>
		/// Local and network delivery meet here. Offline, only game events are handled, passed
		/// straight to GameEvents.SendEvent without queuing. Online, everything goes through
		/// PushReceivedEvent into m_receivedEvents.
		/// </summary>
		private void OnEvent(Events eventType, object content, int senderid)
		{
			if(offlineMode)
			{
				if(eventType == Events.GameEvent)
				{
					GameEvents.SendEvent((GameEvents.Event)content);
				}
			}
			else
				PushReceivedEvent(eventType, content, senderid);
		}

		/// <summary>
		/// Single game events are queued as they are. Arrays are expanded into one queued Event per
		/// entry, after decompressing into m_buffer when compressed. Other event types are not
		/// queued. Errors are logged, not rethrown, so entries parsed before a failure stay queued.
		/// </summary>
		private void PushReceivedEvent(Events eventType, object content, int senderID = -1)
		{
			try
			{
				switch(eventType)
				{
					#region GameEvents

					case Events.GameEvent:
						m_receivedEvents.Enqueue(new Event((byte)eventType, content, senderID));
						break;

					#endregion

					#region Merged GameEvents

					case Events.EventArray :
						ParseEventArray(new ByteStreamBuffer((byte[])content), senderID);
						break;

					case Events.EventArray_Compressed:
						int length;
						// A failed decompression drops the whole message without logging.
						if(!Zip.DecompressInplace((byte[])content, m_buffer, out length))
							return;
						ParseEventArray(new ByteStreamBuffer(m_buffer, 0, length), senderID);
						break;
					#endregion
				};
			}
			catch(Exception e)
			{
				LOG.ExceptionF(e, "PUNServer.PushReceivedEvent: eventType={0} content type={1}", eventType, content != null ? content.GetType().FullName : "null");
			}
		}
		
		/// <summary>
		/// Reads entries until the buffer ends, each led by its marker byte. GameEvent_Complex is
		/// queued under the GameEvent code, so consumers see one code for both forms. Any other
		/// byte is taken as a custom code followed by one object, so custom codes of 250 or 251
		/// would be misread as game events.
		/// </summary>
		private void ParseEventArray(ByteStreamBuffer buf, int senderID)
		{
			byte eventCode = 0;
			try
			{
				while(!buf.end)
				{
					eventCode = buf.ReadByte();
					switch((Events)eventCode)
					{
						case Events.GameEvent:
							m_receivedEvents.Enqueue(new Event(eventCode, DeserializeGameEvent(buf, false), senderID));
							break;
						
						case Events.GameEvent_Complex:
							m_receivedEvents.Enqueue(new Event((byte)Events.GameEvent, DeserializeGameEvent(buf, true), senderID));
							break;
						
						default:
							var content = buf.ReadObject();
							m_receivedEvents.Enqueue(new Event(eventCode, content, senderID));
							break;
					}
				}
			}
			catch(Exception e)
			{
				LOG.ExceptionF(e, "PUNServer.ParseEventArray: eventCode={0} coop eventType={1}", eventCode, (Coop.Events)eventCode);
				// Rethrown so that PushReceivedEvent logs it; the remaining entries of this array
				// are lost.
				throw new Exception("Can't parse all evetns", e);
			}
		}

		/// <summary>
		/// Layout is: marker byte, event type byte, receiver string, then the payload. A token
		/// other than -1 marks data that QHEvents serializes itself, written after the
		/// GameEvent_Complex marker; otherwise WriteObject is used. QHEventType values must fit in
		/// a byte for this round trip.
		/// </summary>
		private void SerializeGameEvent(GameEvents.Event e, ByteStreamBuffer buf)
		{
			var token = QHEvents.GetSerializationToken(e.data);
			var complex = token != -1;
			buf.WriteByte(complex ? (byte)Events.GameEvent_Complex : (byte)Events.GameEvent);
			buf.WriteByte((byte)e.eventType);
			buf.WriteString(e.receiver);

			if(complex)
			{
				QHEvents.SerializeParameter(token, e.data, buf);
			}
			else
			{
				buf.WriteObject(e.data);
			}
		}

		/// <summary>
		/// Reads the layout SerializeGameEvent writes, after ParseEventArray has already consumed
		/// the marker byte that decides complex.
		/// </summary>
		private GameEvents.Event DeserializeGameEvent(ByteStreamBuffer buf, bool complex)
		{
			var eventType = (QHEventType)buf.ReadByte();
			var receiver = buf.ReadString();
			object eventContent;
			if(complex)
			{
				eventContent = QHEvents.DeserializeParameter(buf);
			}
			else
			{
				eventContent = buf.ReadObject();
			}

			return new GameEvents.Event( receiver, eventType, eventContent);
		}

		#endregion

		#region GameEvents

		/// <summary>
		/// Routes a game event by type to its audience. A2A and M2A reach everyone including this
		/// client, S2S stays local, A2M and M2M go to the master, and A2O and M2O go to other
		/// clients. Only the master sends M2M, M2O, M2A and M2P types. Types not listed fall to
		/// default and are dropped.
		/// </summary>
		public void SendGameEvent(string receiver, QHEventType eventType, object data)
		{
			switch(eventType)
			{
				#region AnyToAll

				case QHEventType.A2A_Hit:
				case QHEventType.A2A_Dig:
				case QHEventType.A2A_HeroSkillUsed:
				case QHEventType.A2A_Die:
				case QHEventType.A2A_Freeze:
				case QHEventType.A2A_Heal:
					SendGameEvent(ReceiverGroup.All, receiver, eventType, data);
					break;

				#endregion

				#region SelfToSelf

				case QHEventType.S2S_Healed:
				case QHEventType.S2S_DropFromBackpack:
				case QHEventType.S2S_UseHeroPoint:
				case QHEventType.S2S_EquipItem:
				case QHEventType.S2S_UnequipItem:
				case QHEventType.S2S_UseItem:
				case QHEventType.S2S_ItemBought:
				case QHEventType.S2S_SellItem:
				case QHEventType.S2S_UpgradeItem:
				case QHEventType.S2S_SwapBackpackSlots:
				case QHEventType.S2S_UpgradeHeroSkill:
				case QHEventType.S2S_SetQuickPanelItem:
				case QHEventType.S2S_SetQuickPanelSkill:
				case QHEventType.S2S_GameItemAdded:
				case QHEventType.S2S_ItemDropped:
				case QHEventType.S2S_Dead:
				case QHEventType.S2S_DeathShown:
				case QHEventType.S2S_Damaged:
				case QHEventType.S2S_BackpackFull:
				case QHEventType.S2S_ItemPicked:
				case QHEventType.S2S_ItemEquipped:
				case QHEventType.S2S_HeroSkillUsed:
				case QHEventType.S2S_ItemUsed:
				case QHEventType.S2S_BuyItem:
				case QHEventType.S2S_ItemSold:
				case QHEventType.S2S_ItemUpgraded:
				case QHEventType.S2S_BackpackSlotsSwapped:
				case QHEventType.S2S_OnPutToBackpack:
				case QHEventType.S2S_TakenFromBackpack:
				case QHEventType.S2S_QuickPanelItemSet:
				case QHEventType.S2S_QuickPanelSkillSet:
				case QHEventType.S2S_HeroSkillUpgraded:
				case QHEventType.S2S_HeroPointUsed:
				case QHEventType.S2S_ExperienceAdded:
				case QHEventType.S2S_Frozen:
				case QHEventType.S2S_ExitLocation:
				case QHEventType.S2S_OnInteraction:
				case QHEventType.S2S_InteractionStopped:
					SendGameEvent(ReceiverGroup.Self, receiver, eventType, data);
					break;

				#endregion

				#region AnyToMaster

				case QHEventType.A2M_PickItem:
				case QHEventType.A2M_Interact:
				case QHEventType.A2M_StopInteraction:
				case QHEventType.A2M_NextDialog:
				case QHEventType.A2M_TakeToHand:
				case QHEventType.A2M_TakeToHandFromBackpack:
				case QHEventType.A2M_DropFromHand:
					SendGameEvent(ReceiverGroup.MasterClient, receiver, eventType, data);
					break;

				#endregion

				#region AnyToOwner

				case QHEventType.A2O_ItemEquipped:
				case QHEventType.A2O_ItemDropped:
					SendGameEvent(ReceiverGroup.Others, receiver, eventType, data);
					break;

				#endregion

				#region MasterToPlayer

				case QHEventType.M2P_PickItemFailed:
				case QHEventType.M2P_ItemPicked:
				case QHEventType.M2P_PutToBackpack:
				case QHEventType.M2P_TakeFromBackpack:
					// The master delivers to its own hero locally; in coop it targets another
					// hero's player actor. Outside coop an event for another hero is dropped, as
					// is any call from a non-master.
					if(isMaster)
					{
						if(receiver == App.game.currentHeroID)
						{
							SendGameEvent(ReceiverGroup.Self, receiver, eventType, data);
						}
						else
						{
							if(isCoop)
							{
								var player = App.coop.GetPlayer(receiver);
								if(player != null)
								{
									SendGameEvent(receiver, eventType, data, player.playerID);
								}
								else
								{
									LOG.ErrorF("PUNServer.SendGameEvent: player with id '{0}' not found. eventType={1}", receiver, eventType);
								}
							}
						}
					}
					break;

				#endregion

				#region MasterToMaster

				case QHEventType.M2M_InteractQuest:
				case QHEventType.M2M_Explode:
				case QHEventType.M2M_SMSetState:
				case QHEventType.M2M_SetQuestVariable:
				case QHEventType.M2M_QuestAddExperience:
				case QHEventType.M2M_Drop:
				case QHEventType.M2M_Spawn:
				case QHEventType.M2M_Spawned:
				case QHEventType.M2M_StartDialog:
				case QHEventType.M2M_DialogGiveItem:
				case QHEventType.M2M_DialogTakeItem:
					// On the master, MasterClient means local delivery only, so these events never
					// leave the master.
					if(isMaster)
					{
						SendGameEvent(ReceiverGroup.MasterClient, receiver, eventType, data);
					}
					break;

				#endregion

				#region MasterToOwner

				case QHEventType.M2O_EnemyPlaySound:
                case QHEventType.M2O_Resurrected:
					if(isMaster)
					{
						SendGameEvent(ReceiverGroup.Others, receiver, eventType, data);
					}
					break;

				#endregion

				#region MasterToAll

				case QHEventType.M2A_GameItemAdded:
				case QHEventType.M2A_GameItemDeleted:
				case QHEventType.M2A_Transform:
				case QHEventType.M2A_Interacted:
				case QHEventType.M2A_Activate:
				case QHEventType.M2A_Exploded:
				case QHEventType.M2A_SMStateSet:
				case QHEventType.M2A_TaskSetPointer:
				case QHEventType.M2A_TaskGot:
				case QHEventType.M2A_TaskComplete:
				case QHEventType.M2A_DecorationEvent:
				case QHEventType.M2A_OnTriggerEnter:
				case QHEventType.M2A_OnTriggerExit:
				case QHEventType.M2A_OnSecretFound:
				case QHEventType.M2A_CompleteAchievement:
				case QHEventType.M2A_OpenLocation:
				case QHEventType.M2A_OnLocationEnter:
				case QHEventType.M2A_OnLocationExit:
				case QHEventType.M2A_LocationComplete:
				case QHEventType.M2A_GiveQuestItem:
				case QHEventType.M2A_TakeQuestItem:
				case QHEventType.M2A_AddExperience:
				case QHEventType.M2A_DialogStart:
				case QHEventType.M2A_DialogSetSpeech:
				case QHEventType.M2A_DialogNext:
				case QHEventType.M2A_DialogEnd:
				case QHEventType.M2A_DialogAvailable:
				case QHEventType.M2A_DialogNeedTalk:
				case QHEventType.M2A_DialogSetGiveItem:
                case QHEventType.M2A_TakenToHand:
                case QHEventType.M2A_DroppedFromHand:
                case QHEventType.M2A_ItemPicked:
                    if(isMaster)
					{
						SendGameEvent(ReceiverGroup.All, receiver, eventType, data);
					}
					break;

				#endregion

				default:
					break;
			}
		}

		#endregion GameEvents
	}
}
