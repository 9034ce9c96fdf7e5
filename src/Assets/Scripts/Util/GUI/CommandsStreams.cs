/*
 * Holds the game-wide command buses (Main, External, Client) and a set of value channels that GUI
 * code reads and writes, and ResetChans rebuilds all of them together. The static constructor
 * calls ResetChans once, so every channel has a starting value before its first use. A later call
 * disposes the subscriptions made here and replaces every subject and channel with a new instance,
 * while code holding an old reference keeps the old object. The only wiring inside this class
 * turns assault start and stop events on Main into the true/false state of MainBaseAssaultChan.
 */
using System;
using System.Collections.Generic;
using ServerData;
using Yarx;
using Yarx.Collections;
using Yarx.Subjects;

using Evolution.Protocols;

using Assets.Plugins.GameModel;
using static Assets.Plugins.GameModel.ModelWarehouse;
using Evolution.Protocols.BattleOut;
using Evolution.Protocols.Locations;

internal static class CommandsStreams
{
	/// <summary>
	/// Holds only the subscriptions this class makes itself. ResetChans disposes it before creating
	/// the next one.
	/// </summary>
	private static CompositeDisposable _subscriptions = new CompositeDisposable();
	internal static CommandSubject Main { get; private set; }
	internal static CommandSubject External { get; private set; }
	internal static CommandSubject Client { get; private set; } // Клиентские сообщения
	
	internal static UnityBehavior<Dictionary<Tuple<Item.TypeE>, Tuple<int, int>>> ResChan;

	internal static UnityBehavior<Tuple<Item.TypeE, int, int>> LastChangedResource;
	
	internal static UnityBehavior<Dictionary<Tuple<int>, int>> UniqueChan;
	
	internal static UnityBehavior<UniqueItem> FlagChan;
	
	internal static UnityBehavior<bool> MainBaseAssaultChan;

	internal static UnityBehavior<Tuple<bool, DateTime>> InternetTime; 

	static CommandsStreams()
	{
		ResetChans();
	}
	
	public static void ResetChans()
	{
		// Disposing first detaches the assault handler from the previous Main before a handler is
		// attached to the new one.
		_subscriptions.Dispose();
		_subscriptions = new CompositeDisposable();
		
		// These are fresh subjects, so subscribers registered on the previous instances
		// (WeaponButton.Start, for example) are not carried over and must subscribe again.
		Main = new CommandSubject();
		External = new CommandSubject();
		Client = new CommandSubject();
		
		ResChan = new UnityBehavior<Dictionary<Tuple<Item.TypeE>, Tuple<int, int>>>(
			new Dictionary<Tuple<Item.TypeE>, Tuple<int, int>>());
		// Seeded with Magmatit and two zeros so the channel already has a value before any
		// resource change is published.
		LastChangedResource = new UnityBehavior<Tuple<Item.TypeE, int, int>>(Tuple.Create(Item.TypeE.Magmatit, 0, 0));
		UniqueChan = new UnityBehavior<Dictionary<Tuple<int>, int>>(new Dictionary<Tuple<int>, int>());
		FlagChan = new UnityBehavior<UniqueItem>(null);
		MainBaseAssaultChan = new UnityBehavior<bool>(false);
		
		// Event types other than AttackStarted and AttackStopped leave the assault flag unchanged.
		_subscriptions.Add(Main.Subscribe<LocationAssaultEvent>(lae =>
		{
			if(lae.EventType == LocationAssaultEvent.EventTypeE.AttackStarted)
			{
				MainBaseAssaultChan.OnNext(true);
			}
			else if(lae.EventType == LocationAssaultEvent.EventTypeE.AttackStopped)
			{
				MainBaseAssaultChan.OnNext(false);
			}
		}));

		InternetTime = new UnityBehavior<Tuple<bool, DateTime>>(Tuple.Create(false, DateTime.MinValue));

		GC.Collect();
	}

	/// <summary>
	/// Affects the three command buses only. The value channels keep publishing.
	/// </summary>
	public static void PauseAll()
	{
		Main.Pause();
		External.Pause();
		Client.Pause();
	}
	
	public static void UnpauseAll()
	{
		Main.Unpause();
		External.Unpause();
		Client.Unpause();
	}
}
