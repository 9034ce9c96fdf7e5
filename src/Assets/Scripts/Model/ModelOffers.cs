/*
 * Runs timed special offers from server data, with offers grouped by their GroupIndex and one
 * OfferGroup built for each distinct index. A group allows at most one current offer at a time.
 * Its delay timer counts down, then it activates a random available offer. Activation stops that
 * timer and publishes an OfferEvent. Ending the offer by expiry, accept or decline restarts the
 * group timer and starts the offer's own cooldown. Update has to be called repeatedly to drive
 * every timer, and Read only fills groups and offers that were already built from the current
 * server data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Common;
using Assets.Plugins.GameModel;
using Assets.Plugins.TimeEvents;
using Evolution.GameModel;
using Evolution.Protocols;
using UnityEngine;
using Yarx;

public class ModelOffers
{
  /// <summary>
  /// Published on CommandsStreams.Main whenever an offer starts or ends. Use covers both accept and
  /// decline, and Expired covers timeouts and forced replacement.
  /// </summary>
  public class OfferEvent : Command
  {
    public enum EventTypeE
    {
      Activate,
      Use,
      Expired
    }

    public OfferEvent( Offer offer, EventTypeE eventType ) {
      Offer = offer;
      EventType = eventType;
    }

    public Offer Offer { get; private set; }

    public EventTypeE EventType { get; private set; }
  }

  public class Offer
  {
    private int     m_useCount;

    public Offer( OfferGroup owner, ServerData.SpecialOffers data )
    {
      Owner       = owner;
      Data        = data;
      UseCount    = 0;
      IsActivated = false;
      Delay       = Main.CreateInternetTimeEvent();
      LifeTime    = Main.CreateNonInternetTimeEvent();

      // Builds the reference Price by summing, for each offered item, the first usable price of
      // the first non-trader store good with the same item id. Storage and currency are taken from
      // the first contribution, and later items only add their count to it.
      for ( int i = 0; i < Data.Items.Length; ++i )
      {
        var                   item = Data.Items[i];
        foreach ( var keyValue in ModelGame.I.ServerData.StoreGoods )
        {
          var                 good = keyValue.Value;

          if ( good.Item != null && good.Item.Id == item.Item.Id && good.TraderGood == false )
          {
            foreach ( var price in good.Price )
            {
              if ( price.Item1 == null )
                continue;

              // The scale is item count over store count. For example, 10 offered against a store
              // pack of 5 gives 200 percent. If either count is 1 or less, the full store price is
              // used, and Mathf.Max keeps each contribution at 1 or more.
              var           percent = ( item.Count > 1 && good.Count > 1 ) ? 100.0f * item.Count / good.Count : 100.0f;
              if ( Price == null )
                Price = new ServerData.PriceCount( item.Storage, price.Item1.Id, Mathf.Max( Utils.GetPercent( price.Item2, percent ), 1 ) );
              else
                Price = new ServerData.PriceCount( Price.Storage, Price.Item.Id, Price.Count + Mathf.Max( Utils.GetPercent( price.Item2, percent ), 1 ) );
              // Only the first price entry with a non-null item is used, and the outer break stops
              // at the first matching good.
              break;
            }
            break;
          }
        }
      }
    }

    public void Update( float deltaTime )
    {
      // When LifeTime reports completion, the offer ends as Expired. Deactivate does nothing if
      // the offer is not active.
      if ( LifeTime.Update() )
        Deactivate( OfferEvent.EventTypeE.Expired );
    }

    public void Activate()
    {
      // The group's CurrentOffer check keeps a second offer from starting while another one in the
      // same group is running.
      if ( IsActivated || Owner.CurrentOffer != null )
        return;

      IsActivated = true;
      LifeTime.Start( new TimeSpan( 0, Data.LifeTime, 0 ) );
      Owner.OnActivatedEvent( this );
    }

    /// <summary>
    /// ForceDone on LifeTime keeps it from firing again later. Delay becomes this offer's cooldown
    /// of PeriodTime minutes, which IsAvailable checks. The owner then clears CurrentOffer and
    /// restarts the group timer.
    /// </summary>
    public void Deactivate( OfferEvent.EventTypeE eventType = OfferEvent.EventTypeE.Expired )
    {
      if ( !IsActivated )
        return;

      IsActivated = false;
      LifeTime.ForceDone();
      Delay.Start( new TimeSpan( 0, Data.PeriodTime, 0 ) );

      Owner.OnDeactivatedEvent( this, eventType );
    }

    public bool IsActivated { get; private set; }

    /// <summary>
    /// Accept and Declain both end here, so a decline also counts toward the UseCount limit and
    /// starts the cooldown.
    /// </summary>
    private void Use()
    {
      if ( !IsActivated )
        return;

      ++UseCount;
      Deactivate( OfferEvent.EventTypeE.Use );
    }

    /// <summary>
    /// Returns false without granting anything if the offer is inactive or the warehouse cannot
    /// cover NewPrice. Payment is taken before items and units are added.
    /// </summary>
    public bool Accept( Transform sender )
    {
      if ( !IsActivated )
        return false;

      // При акцепте считаем что заплатили
      if ( NewPrice != null )
      {
        var transaction = ModelGame.I.Warehouse.QueryTakeResources( NewPrice.Item.Type, NewPrice.Count, "", sender );
        if ( !transaction.IsCanBeDone )
          return false;

        transaction.Take();
      }

      foreach ( var itemCount in Data.Items )
      {
        ModelGame.I.Warehouse.AddItem( itemCount.Item, itemCount.Count );
        GUIController.I.ShowItemPopup( itemCount.Item, ModelGame.I.Warehouse.GetItemCount( itemCount.Item, itemCount.Count ), ModelGame.I.Warehouse.GetTotalCount( itemCount.Item, itemCount.Count ));
      }

      foreach ( var unit in Data.Units )
      {
        // A null result means no unit was added, so no popup is shown.
        var newModelUnit = ModelGame.I.Allies.AddUnitToMyUnits( unit.Unit );
        if ( newModelUnit != null )
          GUIController.I.ShowUnitPopup( newModelUnit );
      }
      Use();

      return true;
    }

    /// <summary>
    /// Ends the offer with no payment and no reward.
    /// </summary>
    public void Declain()
    {
      if ( !IsActivated )
        return;

      Use();
    }

    public int UseCount
    {
      get { return m_useCount; }
      private set
      {
        m_useCount = value;
      }
    }

    public bool IsAvailable
    {
      // A MaxLevel of 0 skips the whole level check, including MinLevel. With Min 5 and Max 10,
      // level 12 fails. A Data.UseCount of 0 means no limit. If the cooldown is not done,
      // Delay.Update is called here as a side effect.
      get
      {
        var                 curLevel = ModelGame.I.Player.Level.CurrentValue;
        return  ( Data.MaxLevel == 0 || ( curLevel >= Data.MinLevel && curLevel <= Data.MaxLevel ) ) &&
                ( Data.UseCount == 0 || UseCount < Data.UseCount ) &&
                ( Delay.Done || Delay.Update() );
      }
    }

    public ServerData.PriceCount Price { get; private set; }

    public ServerData.PriceCount NewPrice
    {
      get
      {
        // Built fresh on each read from the last NewPrice entry. The item id is -1 when that entry
        // has no item, and the result is null for an empty array, in which case Accept charges
        // nothing.
        return Data.NewPrice.Length > 0 ? new ServerData.PriceCount( Data.NewPrice[Data.NewPrice.Length - 1].Storage, Data.NewPrice[Data.NewPrice.Length - 1].Item != null ? Data.NewPrice[Data.NewPrice.Length - 1].Item.Id : -1, Data.NewPrice[Data.NewPrice.Length - 1].Count ) : null;
      }
    }

    public OfferGroup Owner { get; private set; }

    public ITimeEvent Delay { get; private set; }

    public ITimeEvent LifeTime { get; private set; }

    public ServerData.SpecialOffers Data { get; private set; }

    #region Model Impl

    public void Write( JsonSaver save )
    {
      save.Add( "useCount", UseCount );
      save.Add( "delay", Delay.GetSerializationString() );
      save.Add( "lifeTime", LifeTime.GetSerializationString() );
      save.Add( "isActivated", IsActivated );
    }

    /// <summary>
    /// Restores IsActivated directly, with no OnActivatedEvent, so the group's CurrentOffer is
    /// restored separately by OfferGroup.Read.
    /// </summary>
    public void Read( Dictionary<string, object> json )
    {
      UseCount    = JsonUtils.JsonGetInt( "useCount", json );
      Delay.StartFromSerializationString( JsonUtils.JsonGetString( "delay", json ) );
      LifeTime.StartFromSerializationString( JsonUtils.JsonGetString( "lifeTime", json ) );
      IsActivated = JsonUtils.JsonGetBool( "isActivated", json );
    }

    #endregion
  }

  public class OfferGroup
  {
    /// <summary>
    /// FirstOffer is the offer with the lowest MinLevel, and on a tie the earliest one enumerated
    /// is kept. The group timer starts right away, so the first offer cannot appear before one
    /// delay has passed.
    /// </summary>
    public OfferGroup( ModelOffers owner, int groupdIndex )
    {
      Owner       = owner;
      GroupIndex  = groupdIndex;

      Offers      = new List<Offer>();
      Delay       = Main.CreateInternetTimeEvent();
      FirstOffer  = null;

      Offers.Clear();
      foreach ( var keyValue in ModelGame.I.ServerData.SpecialOffers )
      {
        var                         value = keyValue.Value;
        if ( value.GroupIndex != groupdIndex )
          continue;

        var                         offer = new Offer( this, value );
        Offers.Add( offer );

        if ( FirstOffer == null || FirstOffer.Data.MinLevel > offer.Data.MinLevel )
          FirstOffer = offer;
      }

      StartDelay();
    }

    public void Dispose()
    {
    }

    public void Update( float deltaTime )
    {
      // The current offer is updated first, so its expiry restarts the group timer within the same
      // tick.
      if ( CurrentOffer != null )
        CurrentOffer.Update( deltaTime );

      if ( Delay.Update() )
      {
        // If the timer fires but no offer is available, the timer is restarted so the group tries
        // again after another full delay.
        if ( !GenerateEvent() )
          StartDelay();
      }
    }

    private void StartDelay()
    {
      // Delay minutes are looked up by GroupIndex in SpecialOfferDelay, and a group with no entry
      // gets a zero delay.
      var keyValue = Utils.Find( ModelGame.I.ServerData.Timeouts.SpecialOfferDelay, ( ServerData.KeyValueInt a ) => a.Key == GroupIndex );
      Delay.Start( new TimeSpan( 0, keyValue != null ? keyValue.Value : 0, 0 ) );
    }

    private void StopDelay()
    {
      Delay.ForceDone();
    }

    private bool GenerateEvent( Offer offer )
    {
      // Activates this specific offer only if the group is free and the offer passes IsAvailable.
      if ( CurrentOffer == null && offer.IsAvailable )
      {
        offer.Activate();
        return true;
      }

      return false;
    }

    public bool GenerateEvent()
    {
      if ( CurrentOffer != null )
        return false;

      var                           avibleStore = new List<Offer>();
      foreach ( var candidate in Offers )
      {
        if ( candidate.IsAvailable )
          avibleStore.Add( candidate );
      }

      avibleStore.Sort( ( a, b ) =>
      {
        if ( a.Delay.EndTime > b.Delay.EndTime )
          return 1;
        if ( a.Delay.EndTime < b.Delay.EndTime )
          return -1;
        return 0;
      } );
    
      if ( avibleStore.Count == 0 )
        return false;

      // The choice is uniformly random over every available offer.
      var                           offer = avibleStore[UnityEngine.Random.Range( 0, avibleStore.Count )];     
      
      return GenerateEvent( offer );
    }

    public Offer GetOffer( int id )
    {
      return Offers.Find( a => a.Data.Id == id );
    }

    /// <summary>
    /// The running offer ends as Expired first, which restarts the group timer and publishes its
    /// event. If the requested offer is not available, the group is left with no current offer.
    /// </summary>
    public void SetCurrentOffer( Offer offer )
    {
      if ( CurrentOffer != null )
        CurrentOffer.Deactivate( OfferEvent.EventTypeE.Expired );

      GenerateEvent( offer );
    }

    /// <summary>
    /// Called by Offer.Activate and Offer.Deactivate. These calls keep CurrentOffer in step, and
    /// the group timer runs only while no offer is active.
    /// </summary>
    public void OnActivatedEvent( Offer offer )
    {
      CurrentOffer = offer;
      StopDelay();
      CommandsStreams.Main.OnNext( new OfferEvent( offer, OfferEvent.EventTypeE.Activate ) );
    }

    public void OnDeactivatedEvent( Offer offer, OfferEvent.EventTypeE eventType )
    {
      CurrentOffer = null;
      StartDelay();
      CommandsStreams.Main.OnNext( new OfferEvent( offer, eventType ) );
    }

    public void OnPlayerLevelChanged( int value )
    {
      // Bypasses the group timer. As soon as the level reaches FirstOffer's MinLevel and that
      // offer was never used, it is tried. For example, MinLevel 3 and a new level of 3 with
      // UseCount 0 activates it, as long as no other offer is running and IsAvailable holds.
      if ( FirstOffer != null && value >= FirstOffer.Data.MinLevel && FirstOffer.UseCount == 0 )
        GenerateEvent( FirstOffer );
    }

    public ModelOffers Owner { get; private set; }

    public Offer FirstOffer { get; private set; }

    public Offer CurrentOffer { get; private set; }

    public List<Offer> Offers { get; private set; }

    public ITimeEvent Delay { get; private set; }

    public int GroupIndex { get; private set; }


    #region Model Impl

    public void Write( JsonSaver save )
    {
      // A value of -1 marks no current offer. Each offer is written with its id so Read can match
      // it.
      save.Add( "currentOffer", CurrentOffer != null ? CurrentOffer.Data.Id : -1 );
      save.Add( "delay", Delay.GetSerializationString() );

      var                 offersList = save.AddList( "offers" );
      foreach ( var offer in Offers )
      {
        var               offerElement = offersList.AddListElement();
        offerElement.Add( "id", offer.Data.Id );
        offer.Write( offerElement );
      }
    }

    public void Read( Dictionary<string, object> json )
    {
      if ( json == null )
        return;

      int id    = JsonUtils.JsonGetInt( "currentOffer", json, -1 );
      // Set without Activate, so no event is raised and an unknown id or -1 gives null.
      CurrentOffer  = GetOffer( id );

      var delayStr  = JsonUtils.JsonGetString( "delay", json, String.Empty );
      if ( delayStr != String.Empty )
        Delay.StartFromSerializationString( delayStr );

      var offers  = JsonUtils.GetList( json, "offers" );
      if ( offers != null )
      {
        foreach ( var item in offers )
        {
          var offerJson = (Dictionary<string, object>)item;
          var offerId   = JsonUtils.JsonGetInt( "id", offerJson, -1 );
          var offer     = GetOffer( offerId );
          if ( offer != null )
            offer.Read( offerJson );
        }
      }

      // If the saved group timer has already finished and no offer was current, every still-active
      // offer is ended as Expired and the timer is restarted.
      if ( Delay.Done && CurrentOffer == null )
      {
        foreach ( var offer in Offers )
          offer.Deactivate( OfferEvent.EventTypeE.Expired );
        StartDelay();
      }
    }

    #endregion
  }

  private CompositeDisposable     _subscriptions;

  public ModelOffers()
  {
    Groups = new Dictionary<int, OfferGroup>();

    Invalidate();
    SubscribeOnEvents();
  }

  public void SubscribeOnEvents()
  {
    // Any previous subscription is disposed first, so repeated calls do not subscribe to level
    // changes twice.
    Utils.DisposeAndSetNull( ref _subscriptions );
    _subscriptions  = new CompositeDisposable();

    _subscriptions.Add( ModelGame.I.Player.Level.Subscribe( new Action<int>( OnPlayerLevelChanged ) ));
  }

  public void Dispose()
  {
    Utils.DisposeAndSetNull( ref _subscriptions );
  }

  public void Update( float deltaTime )
  {
    foreach ( var f in Groups )
      f.Value.Update( deltaTime );
  }

  public void Invalidate()
  {
    // Rebuilds every group from server data, dropping all runtime state such as use counts, timers
    // and current offers.
    Groups.Clear();

    foreach ( var keyValue in ModelGame.I.ServerData.SpecialOffers )
    {
      var             index = keyValue.Value.GroupIndex;
      if ( GetGroup( index ) == null )
        Groups.Add( index, new OfferGroup( this, index ) );
    }
  }

  public void Reset()
  {
    Invalidate();
  }

  private void OnPlayerLevelChanged( int value )
  {
    foreach ( var group in Groups )
      group.Value.OnPlayerLevelChanged( value );
  }

  public OfferGroup GetGroup( int index )
  {
    OfferGroup offerGroup = null;
    Groups.TryGetValue( index, out offerGroup );
    return offerGroup;
  }

  public Offer GetOffer( int id )
  {
    // Searches the groups in dictionary order and returns the first offer with a matching id, or
    // null.
    foreach ( var group in Groups )
    {
      var offer = group.Value.Offers.Find( a => a.Data.Id == id );
      if ( offer != null )
        return offer;
    }
    return null;
  }

  public List<Offer> GetActiveOffers()
  {
    var result  = new List<Offer>();
    foreach ( var group in Groups )
    {
      if ( group.Value.CurrentOffer != null )
        result.Add( group.Value.CurrentOffer );
    }

    return result;
  }

  public bool GenerateEvent()
  {
    var             result = false;
    foreach ( var group in Groups )
      result |= group.Value.GenerateEvent();

    return result;
  }

  public Dictionary<int, OfferGroup> Groups { get; private set; }

  #region Model Impl

  public void Write( JsonSaver save )
  {
    JsonSaver       groupsArray = save.AddList( "groups" );

    foreach ( var keyvalue in Groups )
    {
      JsonSaver   saver = groupsArray.AddListElement();
      // The index is saved so Read can match each entry to a group rebuilt from current server
      // data.
      saver.Add( "index", keyvalue.Value.GroupIndex );
      keyvalue.Value.Write( saver );
    }
  }

  public void Read( Dictionary<string, object> json )
  {
    if ( json == null )
      return;

    var             groups = JsonUtils.GetList( json, "groups" );
    if ( groups != null )
    {
      foreach ( var item in groups )
      {
        var groupJson = (Dictionary<string, object>)item;
        var index     = JsonUtils.JsonGetInt( "index", groupJson, -1 );
        var group     = GetGroup( index );
        // Saved groups whose index no longer exists are ignored.
        if ( group != null )
          group.Read( groupJson );
      }
    }
    else
    {
      // Старый метод сериализации
      int id            = JsonUtils.JsonGetInt( "currentOffer", json, -1 );
      var curOffer      = GetOffer( id );
      if ( curOffer != null )
      {
        var delayStr    = JsonUtils.JsonGetString( "delay", json, String.Empty );
        if ( delayStr != String.Empty )
          curOffer.Owner.Delay.StartFromSerializationString( delayStr );
        // This goes through Activate, so the offer is restored only if IsAvailable holds at load
        // time, and activation force-finishes the delay restored just above. The offer records
        // read afterwards then overwrite its use count, timers and IsActivated.
        curOffer.Owner.SetCurrentOffer( curOffer );
      }

      var offers        = JsonUtils.GetList( json, "offers" );
      if ( offers != null )
      {
        foreach ( var item in offers )
        {
          var offerJson = (Dictionary<string, object>)item;
          var offerId   = JsonUtils.JsonGetInt( "id", offerJson, -1 );
          var offer     = GetOffer( offerId );
          if ( offer != null )
            offer.Read( offerJson );
        }
      }
    }


  }

  #endregion
}
