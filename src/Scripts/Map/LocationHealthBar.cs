/*
 * Shows the player's health as a label and a filled bar, redrawing when either the current or the
 * maximum health changes.
 */
using System;
using UnityEngine;
using Yarx;

 public class LocationHealthBar : MonoBehaviour
 {
   private CompositeDisposable _subscriptions;

   public UILabel Label;
   public UISprite Icon;
   public UIFilledSprite Progress;

   private void ClickHandler(GameObject sender)
   {
   }

   private void Awake()
   {
   }

   /// <summary>
   /// OnDisable disposes and nulls the subscriptions, so each enable after a disable subscribes
   /// afresh.
   /// </summary>
   private void OnEnable()
   {
     if (_subscriptions == null)
     {
       _subscriptions = new CompositeDisposable();

       _subscriptions.Add(ModelGame.I.Player.Health.Subscribe(OnHealthChanged));
       _subscriptions.Add(ModelGame.I.Player.MaxHealth.Subscribe(OnHealthChanged));
     }
   }

   private void OnDisable()
   {
     Utils.DisposeAndSetNull(ref _subscriptions);
   }

   /// <summary>
   /// The argument is ignored: both values are reread, so a change to either recomputes the pair.
   /// Either widget may be unassigned.
   /// </summary>
   private void OnHealthChanged(int value)
   {
     int currentHealth = ModelGame.I.Player.Health.CurrentValue;
     int maxHealth = ModelGame.I.Player.MaxHealth.CurrentValue;
     if (Progress != null)
     {
       Progress.fillAmount = Utils.Normalize(currentHealth, maxHealth);
     }

     if (Label != null)
     {
       Label.text = currentHealth.ToString();
     }
   }

   private void Start()
   {
     this.OnHealthChanged(0);
   }
 }
