/*
 * Keeps a profile summary panel in step with the player model: health, weapon damage and max ammo,
 * the bonuses currently above zero, and one icon per squad member. While the component is enabled
 * it listens to command streams, and each handler re-runs RefreshStats, RefreshSquad or both,
 * usually followed by RefreshCollider. RefreshStats moves bonus widgets into or out of
 * SkillsItemGrid. RefreshCollider then rebuilds the box collider around Root and places AmmoRoot
 * just below it, so it has to run after any change in content height. Squad icons are reused
 * through _unitIcons, which grows or shrinks to match the squad size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.GameModel;
using Evolution.GameModel;
using Evolution.Protocols;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using Evolution.Util;
using Assets.Plugins.TimeEvents;
using Assets.Scripts.GUI;

public class SummaryController : MonoBehaviour
{
	private const string LiteralHealthLabelPhraseId = "ProfileSummaryHealth";
	private const string LiteralDamageLabelPhraseId = "ProfileSummaryDamage";
	private const string LiteralMaxAmmoLabelPhraseId = "ProfileSummaryMaxAmmo";
	private const string LiteralEquipment = "SummaryEquipment";
	private const string LiteralEquipmentEmpty = "SummaryEquipmentEmpty";

	/// <summary>
	/// Icons are reused across refreshes: index i always shows squad member i, and the list length
	/// matches the squad count after RefreshSquad.
	/// </summary>
	List<SummaryUnitIcon> _unitIcons = new List<SummaryUnitIcon>();
	/// <summary>
	/// A new set is created on every enable and disposed on disable, so handlers run only while the
	/// panel is active.
	/// </summary>
	private CompositeDisposable _subscriptions;

	public GameObject Root;
	public UIDraggablePanel VerticalScrollPanel;
	public GameObject RankButton;
	public GameObject SkillItemPrefab;
	public UIGrid SkillsItemGrid;
	public GameObject SquadUnitIconPrefab;
	public UIGrid SquadGrid;
	public GameObject SquadRoot;

	public SkillItemController StatHealth;
	public SkillItemController StatDamage;
	public SkillItemController StatMaxAmmo;

	// баффы
	public SkillItemController BonusCrit;
	public SkillItemController BonusExp;
	public SkillItemController BonusMaxAmmo;
	public SkillItemController BonusLuck;
	public GameObject BonusesEmptyRoot;
	public GameObject ButtonBonusBuy;

	public GameObject AmmoRoot;

	void OnEnable()
	{
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch> (OnGUISwitch));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch> (OnGUIAfterSwitch));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUISquadStateChanged> (OnGUISquadStateChanged));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ItemPutOn>(OnItemPutOn));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<AllyListChangeCommand>(OnAllyListChangeCommand));
	}

	void OnDisable()
	{
		_subscriptions.Dispose();
	}

	/// <summary>
	/// Every adding command (new list, add, add range) binds the bonus timers of the given goods,
	/// and remove or clear unbinds them. The stats and collider are refreshed afterwards because
	/// bonus widgets may appear or disappear.
	/// </summary>
	void OnBaffListChanged(ReactiveListCommand command, ServerData.StoreGood[] items)
	{
		switch (command)
		{
			case ReactiveListCommand.NewList:
				foreach (var item in items)
				{
					SetTimer(item, true);
				}
			break;

			case ReactiveListCommand.Add:
				foreach (var item in items)
				{
					SetTimer(item, true);
				}
			break;

			case ReactiveListCommand.AddRange:
				foreach (var item in items)
				{
					SetTimer(item, true);
				}
			break;

			case ReactiveListCommand.Remove:
				foreach (var item in items)
				{
					SetTimer(item, false);
				}
			break;

			case ReactiveListCommand.Clear:
				foreach (var item in items)
				{
					SetTimer(item, false);
				}
			break;
		}

		RefreshStats();
		RefreshCollider();
	}

	/// <summary>
	/// The first skill found, checked in the order Skill, Exp, Luck, BonusBullets, decides which
	/// bonus widget's timer is used. Goods with none of these skills change nothing.
	/// </summary>
	private void SetTimer(ServerData.StoreGood item, bool doSubscribe)
	{
		TimerController timerController = null;

		var skill = item.Item.GetSkillNT("Skill");
		if (skill != null)
		{
			timerController = BonusCrit.GetComponentInChildren<TimerController>();
		}
		else
		{
			skill = item.Item.GetSkillNT("Exp");
			if (skill != null)
			{
				timerController = BonusExp.GetComponentInChildren<TimerController>();
			}
			else
			{
				skill = item.Item.GetSkillNT("Luck");
				if (skill != null)
				{
					timerController = BonusLuck.GetComponentInChildren<TimerController>();
				}
				else
				{
					skill = item.Item.GetSkillNT("BonusBullets");
					if (skill != null)
					{
						timerController = BonusMaxAmmo.GetComponentInChildren<TimerController>();
					}
				}
			}
		}

		if (timerController != null)
		{
			if (doSubscribe)
			{
				timerController.Timer = item.Timer;
			}
			else
			{
				timerController.Timer = null;
			}
		}
	}

	void OnBuffTimerChanged(TimeSpan obj)
	{
	}

	void OnAllyListChangeCommand(AllyListChangeCommand obj)
	{
		// Changes to allies outside the squad leave the shown icons unaffected, so they are
		// ignored.
		if (obj.Unit.SquadStatus == SquadMemberStatus.InSquad)
		{
			RefreshSquad();
			RefreshCollider();
		}
	}

	void OnItemPutOn(ItemPutOn obj)
	{
		RefreshStats();
		RefreshCollider();
	}

	void OnGUISwitch(GUISwitch obj)
	{
		// This runs at switch time, before the profile is shown, so the equipment heading already
		// matches whether the bag holds any consumable.
		if (obj.Next == GUIType.Profile)
		{
			var ammoLabel = AmmoRoot.GetComponentInChildren<PhraseLabel>();
			var countRashodka = ModelGame.I.Player.BagItems.Any(be => be.Item.Type.IsRashodka());

			if (countRashodka)
			{
				ammoLabel.Phrase_ = LiteralEquipment;
			}
			else
			{
				ammoLabel.Phrase_ = LiteralEquipmentEmpty;
			}

		}
	}

	void OnGUISquadStateChanged(GUISquadStateChanged obj)
	{
		RefreshSquad();
		RefreshCollider();
	}

	void OnGUIAfterSwitch(GUIAfterSwitch obj)
	{
		// Stats are rebuilt only after the switch to the profile completes, so the shown values
		// reflect changes made on other screens.
		if (obj.Next == GUIType.Profile)
		{
			RefreshStats();
			RefreshCollider();
		}
	}

	void Start()
	{
		// RefreshCollider is not called here; the first layout of collider and AmmoRoot relies on
		// a later event such as the switch to the profile.
		RefreshStats();
		RefreshSquad();
	}

	void RefreshStats()
	{
		StatHealth.Counter.text = Utils.F("{0}{1}", Constants.IconLife, ModelGame.I.Player.MaxHealth.CurrentValue);

		var icon = Constants.BulletSymbol;
		// The out parameter overwrites icon, so the initial value only serves as a default. If the
		// weapon has no damage skill, the text shows the bullet symbol followed by 0.
		var damage = GetDamage(out icon);

		StatDamage.Counter.text = Utils.F("{0}{1}", icon, damage != null ? (object)damage.ValueAsInt : 0);

		StatMaxAmmo.Counter.text = Utils.F("{0}{1}", Constants.ClipSymbol, ModelGame.I.Player.CurrentWeaponParams.MaxAmmo);

		// Each bonus row is shown only when its value is positive; hidden rows are taken out of
		// the grid so that Reposition closes the gaps.
		if (ModelGame.I.Player.BonusCrit > 0)
		{
			BonusCrit.Counter.text = Utils.F("{0}{1}", Constants.IconAccuracy, ModelGame.I.Player.BonusCrit);
			ShowItem(BonusCrit.gameObject, true);
		}
		else
		{
			ShowItem(BonusCrit.gameObject, false);
		}

		if (ModelGame.I.Player.BonusExp > 0)
		{
			BonusExp.Counter.text = Utils.F("{0}{1}", Constants.StarSymbol, ModelGame.I.Player.BonusExp);
			ShowItem(BonusExp.gameObject, true);
		}
		else
		{
			ShowItem(BonusExp.gameObject, false);
		}

		if (ModelGame.I.Player.BonusLuck > 0)
		{
			BonusLuck.Counter.text = Utils.F("{0}{1}", Constants.IconLuck, ModelGame.I.Player.BonusLuck);
			ShowItem(BonusLuck.gameObject, true);
		}
		else
		{
			ShowItem(BonusLuck.gameObject, false);
		}

		if (ModelGame.I.Player.BonusMaxAmmo > 0)
		{
			BonusMaxAmmo.Counter.text = Utils.F("{0}{1}", Constants.ClipSymbol, ModelGame.I.Player.BonusMaxAmmo);
			ShowItem(BonusMaxAmmo.gameObject, true);
		}
		else
		{
			ShowItem(BonusMaxAmmo.gameObject, false);
		}

		SkillsItemGrid.Reposition();
	}

	/// <summary>
	/// Reparents the widget rather than only hiding it, because the grid lays out its children.
	/// Shown items get unit scale, and the position is zeroed so that the grid's Reposition sets
	/// it.
	/// </summary>
	void ShowItem(GameObject item, bool show)
	{
		NguiUtil.ShowWidgetsRecursively(item, show);

		if (show)
		{
			item.transform.parent = SkillsItemGrid.transform;
			item.transform.localScale = new Vector3(1, 1, 1);
		}
		else
		{
			item.transform.parent = GUIController.I.HideObject.transform;
		}
		item.transform.localPosition = new Vector3();
	}

	void RefreshCollider()
	{
		// The panel is refreshed first so that the widget bounds used by AddWidgetCollider reflect
		// the latest text and layout.
		UIPanel panel = NGUITools.FindInParents<UIPanel>(Root);
		panel.Refresh();

		BoxCollider oldBc = GetComponent<BoxCollider>();
		if (oldBc != null)
		{
			Destroy(oldBc);
		}

		BoxCollider bc = NGUITools.AddWidgetCollider(Root);
		var center = bc.center;
		// Z is zeroed so that the collider stays in the widget plane.
		center.z = 0;
		bc.center = center;

		var pos = AmmoRoot.transform.localPosition;
		var parentPost = Root.transform.localPosition;
		// Puts AmmoRoot 30 units below the bottom of the collider, for example with Root at y 0,
		// center.y -100 and height 200 the result is 0 - 100 - 100 - 30 = -230.
		pos.y = parentPost.y + center.y - bc.size.y/2 - 30;
		AmmoRoot.transform.localPosition = pos;
	}

	void RefreshSquad()
	{
		List<ModelUnit> squad = ModelGame.I.Allies.GetInSquadUnits();

		// Only the missing icons are instantiated: with 2 icons and 5 members, indices 2 to 4 are
		// created and named Icon2 to Icon4.
		if (squad.Count > _unitIcons.Count)
		{
			for (int i = _unitIcons.Count; i < squad.Count; i++)
			{
				var icon = Utils.MakeGameObj(SquadUnitIconPrefab, null, string.Empty, true);
				icon.name = "Icon" + i.ToString();
				icon.transform.parent = SquadGrid.transform;
				icon.transform.localScale = Vector3.one;
				SummaryUnitIcon ret = icon.GetComponent<SummaryUnitIcon>();
				ProfileDraggableContents scroll = icon.GetComponent<ProfileDraggableContents>();
				// Each icon forwards drags to both the horizontal profile scroll panel and this
				// vertical panel, so scrolling still works when a drag starts on an icon.
				scroll.HorizontalDraggablePanel = ProfileController2.I.HorizontalScrollPanel;
				scroll.VerticalDraggablePanel = this.VerticalScrollPanel;

				_unitIcons.Add(ret);
			}
		}

		// Surplus icons are removed from the end, for example 4 icons and 1 member destroys the
		// last 3.
		while (squad.Count < _unitIcons.Count)
		{
			var icon = _unitIcons[_unitIcons.Count - 1];
			_unitIcons.RemoveAt(_unitIcons.Count - 1);
			// Destroy takes effect later in the frame, so detaching first keeps the icon out of
			// the SquadGrid.Reposition below.
			icon.transform.parent = null;
			Destroy(icon.gameObject);
		}

		if (squad.Count == 0)
		{
			SquadRoot.SetActive(false);
		}
		else
		{
			SquadRoot.SetActive(true);
			for (int i = 0; i < squad.Count; i++)
			{
				_unitIcons[i].Unit = squad[i];
			}
		}

		SquadGrid.Reposition();
	}

	/// <summary>
	/// Returns the first damage skill found, in the order Damage, fire, special, chemical,
	/// combustion, and sets the matching damage-type icon. Returns null when the weapon has none of
	/// these skills.
	/// </summary>
	ServerData.SkillInt GetDamage(out string icon)
	{
		icon = Constants.BulletSymbol;
		ServerData.Item weapon = ModelGame.I.Player.CurrentWeapon;

		var skill = weapon.GetSkillNT<ServerData.SkillInt>("Damage");
		if (skill != null)
		{
			icon = Constants.BulletSymbol;
			return skill;
		}

		skill = weapon.GetSkillNT<ServerData.SkillInt>("DamTypeFire");
		if (skill != null)
		{
			icon = Constants.ExplosionFireSymbol;
			return skill;
		}

		skill = weapon.GetSkillNT<ServerData.SkillInt>("DamTypeSpecial");
		if (skill != null)
		{
			icon = Constants.EnergySymbol;
			return skill;
		}

		skill = weapon.GetSkillNT<ServerData.SkillInt>("DamTypeChemical");
		if (skill != null)
		{
			icon = Constants.CorrosionSymbol;
			return skill;
		}

		skill = weapon.GetSkillNT<ServerData.SkillInt>("DamageTypeCombastion");
		if (skill != null)
		{
			icon = Constants.CombustionFireSymbol;
			return skill;
		}

		return null;
	}

	void ClickHandler(GameObject button)
	{
		// Only the rank button and the bonus-buy button are handled; any other button does
		// nothing.
		if (button == RankButton)
		{
            GUIController.I.Push(GUIType.RankList, false);
        }
		else if(button == ButtonBonusBuy)
		{
			ShopController.Show(ShopController.Section.ShopFilterPremium, false);
		}
	}
}
