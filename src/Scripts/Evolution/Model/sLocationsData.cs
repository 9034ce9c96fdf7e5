/*
 * Builds one NpcBot for each NPC entry in a location's data and routes dialog events to them. Each
 * bot looks up its zone mask and center tile and chains a dialog, a recruit offer and questions.
 * ShowDialog sets a reply flag when a dialog opens, and the DialogFinished or DialogClosed
 * messages that LocationNpc forwards to every bot continue the chain. Restart rebuilds the list,
 * and Dispose drops both subscriptions.
 */
using System;
using System.Collections.Generic;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Game;
using Assets.Plugins.TiledLocation;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Assets.Plugins.GameModel;

namespace Evolution.GameModel
{
	public class LocationNpc : IDisposable
	{
		public class NpcBot
		{
			public readonly LocationNpc Owner;
			internal readonly ServerData.NpcLoc _data;
			public readonly MaskData Zone;
			public readonly Tuple<int, int> Coord;
			private GUIController.QuestionsData _questionsData;
			private bool _reply;
			private Transform _recruitBot;

			public NpcBot(LocationNpc owner, ServerData.NpcLoc data)
			{
				Owner = owner;
				_data = data;
				// Questions exist only when an Npc resolves, either from the entry itself or from
				// its player.
				ServerData.Npc npc = Npc;
				if(npc != null)
				{
					_questionsData = new GUIController.QuestionsData();
					_questionsData.questions = npc.Questions;
				}

				// A missing mask leaves both Zone and Coord null.
				Zone = Owner.Location.GetZoneMaskByName(_data.Zone, -1);
				Coord = Zone == null ? null : Zone.GetCenter();
			}

			public void Recruit(Transform sender)
			{
				// Checks the recruit price, adds the player as an ally, and only then takes the
				// resources, so nothing is charged when AddUnitToMyUnits returns null.
				ModelWarehouse.TakeResourceTransaction transaction = ModelGame.I.Warehouse.QueryTakeResources(RecruitPrice, string.Empty, sender);
				if(transaction.IsCanBeDone)
				{
					ModelUnit unit = ModelGame.I.Allies.AddUnitToMyUnits(Player);
					if(unit != null)
					{
						transaction.Take();

						CommandsStreams.Main.OnNext(new Protocols.Locations.LocationNpcEvent(Owner, Protocols.Locations.LocationNpcEvent.EventTypeE.Recruited, this));
					}
				}
			}

			public void RecruitOffer(Transform sender)
			{
				GUIController.I.ShowRecruitOffer(this, sender == null ? Vector3.zero : GUIController.CalculateScreenPoint(sender.gameObject));
			}

			public Tuple<ServerData.Item, int> RecruitPrice
			{
				get
				{
					// Returns the player's first price tuple, or null when there is no player or
					// no price list.
					var enumerator = !ReferenceEquals(Player, null) && !ReferenceEquals(Player.Price, null) ? Player.Price.GetEnumerator() : null;
					if(enumerator != null)
					{
						enumerator.MoveNext();
						return enumerator.Current;
					}

					return null;
				}
			}

			public ServerData.Player Player
			{
				get { return _data.Player; }
			}

			public bool IsShowRecruit
			{
				// IsRamadan is always false here, so this is true only when the entry has a
				// player.
				get { return _data.Player != null || IsRamadan; }
			}

			public bool IsHide
			{
				get { return false; }
			}

			public bool IsRamadan
			{
				get { return false; }
			}

			public bool WasRecruited
			{
				get { return _data.Player != null && ModelGame.I.Allies.IsIn(_data.Player.Id); }
			}

			public bool ShowQuestions(bool playIntro)
			{
				if(_questionsData != null && _questionsData.questions.Length > 0)
				{
					ModelGame.I.Dialogs.ShowQuestions(Npc, _questionsData, true, true, !playIntro);

					return true;
				}

				return false;
			}

			/// <summary>
			/// Order of choice: a dialog if one exists and opens, otherwise a recruit offer when
			/// there is a player, otherwise the questions. _reply records that the end of the
			/// dialog should continue with the offer or the questions.
			/// </summary>
			public void ShowDialog(Transform sender)
			{
				_recruitBot = sender;
				_reply = false;
				if(!ReferenceEquals(Dialog, null) && ModelGame.I.Dialogs.ShowDialog(Dialog, true, false))
				{
					_reply = true;
				}
				else if(Player != null)
				{
					RecruitOffer(sender);
				}
				else
				{
					ShowQuestions(true);
				}
			}

			/// <summary>
			/// Acts only after ShowDialog opened a dialog; the stored sender positions the offer
			/// and is then cleared.
			/// </summary>
			public void OnDialogFinished(DialogFinished msg)
			{
				if(_reply)
				{
					if(Player != null)
					{
						RecruitOffer(_recruitBot);
					}
					else
					{
						ShowQuestions(false);
					}

					_reply = false;
					_recruitBot = null;
				}
			}

			public void OnDialogClosed(DialogClosed msg)
			{
				// Reacts only to this bot's own questions object. The chosen question's dialog is
				// shown and arms _reply, and if it fails to open, the questions are shown again.
				// An index of -1 closes with no follow-up.
				if(_questionsData != null && ReferenceEquals(msg.QuestionsData, _questionsData))
				{
					_reply = false;
					ServerData.Dialog dialog = msg.QuestionsData.questionIndex == -1 ? null : msg.QuestionsData.questions[msg.QuestionsData.questionIndex].Dialog;
					if(!ReferenceEquals(dialog, null) && ModelGame.I.Dialogs.ShowDialog(dialog, true, true))
					{
						_reply = true;
					}
					else if(!ReferenceEquals(dialog, null))
					{
						ShowQuestions(false);
					}
				}
			}

			public string ZoneName
			{
				get { return _data.Zone; }
			}

			private SwfBot _swfBot;

			public SwfBot SwfBot
			{
				get { return _swfBot; }
				set
				{
					_swfBot = value;
					if(_swfBot != null)
					{
						_swfBot.IsRamadan = IsRamadan;
					}
				}
			}

			public ServerData.Dialog Dialog
			{
				get { return _data.Dialog; }
			}

			public ServerData.Npc Npc
			{
				// Falls back to the player's Npc when the entry has none.
				get { return _data.Npc != null ? _data.Npc : Player == null ? null : Player.Npc; }
			}
			public string SwfName { get { return _data.SwfName; } }

			public bool IsShow { get { return false; } }
		}

		private CompositeDisposable _subscriptions;

		internal readonly ModelLocation Location;

		public readonly List<NpcBot> NpcBots = new List<NpcBot>();

		internal LocationNpc(ModelLocation location)
		{
			Location = location;
			// The bots are built before the subscriptions are added.
			Invalidate();

			_subscriptions = new CompositeDisposable();
			_subscriptions.Add(CommandsStreams.Main.Subscribe<DialogFinished>(OnDialogFinished));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<DialogClosed>(OnDialogClosed));
		}

		#region IDisposable implementation
		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}
		#endregion

		/// <summary>
		/// Bots whose dialog has a Ramadan bonus and an attached SwfBot switch between Recruit and
		/// Hided; all other bots are left unchanged.
		/// </summary>
		private void OnRamadanShowNpc(bool showNpc)
		{
			foreach(var npcBot in NpcBots)
			{
				if(npcBot._data != null &&
					npcBot._data.Dialog != null &&
					npcBot._data.Dialog.RamadanBonus != null &&
					npcBot.SwfBot != null)
				{
					if(showNpc)
					{
						npcBot.SwfBot.State = SwfBot.StateE.Recruit;
					}
					else
					{
						npcBot.SwfBot.State = SwfBot.StateE.Hided;
					}
				}
			}
		}

		/// <summary>
		/// Clears and rebuilds the list, so earlier bots and their dialog state are dropped.
		/// </summary>
		private void Invalidate()
		{
			NpcBots.Clear();
			foreach(var npcLoc in Location.Data.NpcList)
			{
				NpcBots.Add(new NpcBot(this, npcLoc));
			}
		}

		private void OnDialogFinished(DialogFinished msg)
		{
			foreach(NpcBot bot in NpcBots)
			{
				bot.OnDialogFinished(msg);
			}
		}

		private void OnDialogClosed(DialogClosed msg)
		{
			foreach(NpcBot bot in NpcBots)
			{
				bot.OnDialogClosed(msg);
			}
		}

		public void Restart()
		{
			Invalidate();
		}

		public void Update(float deltaTime)
		{
		}
	}
}
