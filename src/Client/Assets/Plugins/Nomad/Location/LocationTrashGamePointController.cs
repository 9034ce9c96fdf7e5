/*
 * Drives one clickable point on the location map that can come from a trash point, a mini-game or
 * a quest runner, and shows it through an image or SWF clip, a crosshair and a frame with a label.
 * Init picks the data source and the view, and ApplyState turns the state, style, selection and
 * focus into sprites, colours and enabled colliders. The property setters call ApplyState only
 * when their value changes. Update plays the timed animations (dead, hide, ping, selection pulse)
 * only while the point is focused, and clicks are reported through ButtonClickEvent and
 * FrameClickEvent.
 */
using System;
using Evolution.GameModel.Quests;
using UnityEngine;

public class LocationTrashGamePointController : MonoBehaviour, ILocationActor
{
	/// <summary>
	/// Seconds since the point became selected; AnimationCurve2 reads it in Update for the pulse.
	/// </summary>
	private float _animTime;
	private bool _selected;
	private bool _focused;
	private LocationTrashGamePointController.StateE _state;
	private LocationTrashGamePointController.StyleE _style;
	private MovieClipBehaviour _clip;

	public AnimationCurve AnimationCurve;

	public AnimationCurve AnimationCurve2;

	public UISprite Image;

	public Transform FrameRoot;

	public UISprite Frame;

	public UISprite FrameImage;

	public UISprite FrameArrow;

	public Transform CrosshairRoot;

	public UISprite Crosshair;

	public PhraseLabel Label;

	public Collider FrameCollider;

	public Collider ButtonCollider;

	/// <summary>
	/// Seconds into the hide animation, or -1 when it is not running; the ping and dead timers
	/// below use the same convention.
	/// </summary>
	private float _hideAnim = -1f;

	/// <summary>
	/// Crosshair base scale and sprite as cached by ApplyState; the pulse and dead animations scale
	/// from this value, and the ping animation restores this sprite.
	/// </summary>
	private Vector3 _crossScale = Vector3.one;

	private string _crosshairSprite;

	private float _pingTime = -1f;

	private float _deadTime = -1f;

	internal ModelQuestRunner Runner { get; private set; }

	public event Action<ILocationActor> ButtonClickEvent;

	public event Action<ILocationActor> FrameClickEvent;

	internal void Init(TrashPointTypeE trashPointType, ServerData.TrashPoint trashPoint, ServerData.MiniGame minigame, ModelQuestRunner runner, ServerData.TrashPointsLink.RotateE rotate, string zoneName, object data)
	{
		// A pooled point can be initialised again, so any clip from the previous Init is handed
		// back to the SwfManager before a new one may be created.
		if ((UnityEngine.Object) this._clip)
		{
			WorldController.I.SwfManager.RemoveSwf(this._clip);
			this._clip = (MovieClipBehaviour) null;
		}
		this.Type = trashPointType;
		this.Runner = runner;
		this.TrashPoint = trashPoint;
		this.Minigame = minigame;
		this.Data = data;
		this.ZoneName = zoneName;
		// Source priority is TrashPoint, then Minigame, then Runner. If all three are null,
		// InitView is not called and the image keeps its previous state.
		if (this.TrashPoint != null)
			this.InitView(trashPoint.Image, trashPoint.SwfName, rotate);
		else if (this.Minigame != null)
			this.InitView(this.Minigame.Image, this.Minigame.SwfName, rotate);
		else if (this.Runner != null)
		{
			// A runner whose data carries no trash point falls back to the fixed container image
			// and never gets a clip.
			string image = this.Runner.Data.TrashPoint == null ? "container2.png" : this.Runner.Data.TrashPoint.Image;
			this.InitView(image, string.Empty, rotate);
		}
		this._selected = false;
		this._hideAnim = -1f;
		// Undoes any shrink left by a previous hide animation, which scales the whole transform.
		this.transform.localScale = Vector3.one;
		this.ApplyState();
	}

	private void OnDestroy()
	{
		// WorldController.I is checked too because it may already be gone when this object is
		// destroyed.
		if ((UnityEngine.Object) this._clip && (UnityEngine.Object) WorldController.I)
			WorldController.I.SwfManager.RemoveSwf(this._clip);
		this._clip = (MovieClipBehaviour) null;
	}

	public void ResetData()
	{
		this.Data = (object) null;
	}

	private void InitView(string image, string swfName, ServerData.TrashPointsLink.RotateE rotate)
	{
		// An empty image name hides the sprite and leaves the rotation untouched.
		if (image != string.Empty)
		{
			this.Image.enabled = true;
			this.Image.SetSprite(image.GetIconNameFromGarbage(string.Empty));
			// North turns the image 90 degrees and South 270 degrees about Z, and West mirrors it
			// about Y. Any other value leaves the current rotation as it is.
			switch (rotate)
			{
				case ServerData.TrashPointsLink.RotateE.North:
					this.Image.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 90f);
					break;
				case ServerData.TrashPointsLink.RotateE.South:
					this.Image.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 270f);
					break;
				case ServerData.TrashPointsLink.RotateE.West:
					this.Image.transform.localRotation = Quaternion.Euler(0.0f, 180f, 0.0f);
					break;
			}
		}
		else
			this.Image.enabled = false;
		if (!(swfName != string.Empty))
			return;
		// The name is used twice in the path, so "abc" becomes "_Z/_swf/abc/abc.swf". The clip is
		// parented next to the image rather than under it, so the image rotation does not apply to
		// it.
		this._clip = WorldController.I.SwfManager.NewSwf(Utils.F("_Z/_swf/{0}/{0}.swf", (object) swfName, (object) swfName), "main", (SwfParams) null, this.Image.transform.parent);
	}

	private void ApplyState()
	{
		// Disabled wins over every style: the point keeps the Collect look but gets a gray
		// crosshair.
		if (this.State == LocationTrashGamePointController.StateE.Disabled)
		{
			this.Crosshair.SetSprite("cross_hair_gray");
			this.Frame.SetSprite("frame_green");
			this.FrameImage.SetSprite("collect_ico");
			this.FrameArrow.SetSprite("arrow_green");
			this.Label.SetPhrase("Collect");
		}
		else if (this._style == LocationTrashGamePointController.StyleE.Collect)
		{
			this.Crosshair.SetSprite("cross_hair_green");
			this.Frame.SetSprite("frame_green");
			this.FrameImage.SetSprite("collect_ico");
			this.FrameArrow.SetSprite("arrow_green");
			this.Label.SetPhrase("Collect");
		}
		else if (this._style == LocationTrashGamePointController.StyleE.Detonate)
		{
			this.Crosshair.SetSprite("cross_hair");
			this.Frame.SetSprite("cross_hair_frame");
			this.FrameImage.SetSprite("sabotagePic");
			this.FrameArrow.SetSprite("arrow_red");
			this.Label.SetPhrase("Detonate");
		}
		else if (this._style == LocationTrashGamePointController.StyleE.Runner)
		{
			this.Crosshair.SetSprite("cross_hair");
			this.Frame.SetSprite("cross_hair_frame");
			this.FrameImage.SetSprite("112889_3_2194_130450_ava_dog_sm");
			this.FrameArrow.SetSprite("arrow_red");
			this.Label.SetPhrase("RunnerOnLocation");
		}
		else if (this._style == LocationTrashGamePointController.StyleE.Break)
		{
			this.Crosshair.SetSprite("cross_hair_boss");
			this.Frame.SetSprite("cross_hair_frame_boss");
			this.FrameImage.SetSprite("break_game_icon");
			this.FrameArrow.SetSprite("arrow_orange");
			this.Label.SetPhrase("Hack");
		}
		// An unselected crosshair is drawn at half opacity.
		this.Crosshair.color = !this._selected ? new Color(1f, 1f, 1f, 0.5f) : Color.white;
		// The frame needs selection and focus together, while the colliders need only focus. A
		// dead point shows neither, so it cannot be clicked.
		this.FrameRoot.gameObject.SetActive(this._selected && this._focused && this._state != LocationTrashGamePointController.StateE.Dead);
		this.Crosshair.enabled = this._focused;
		this.FrameCollider.enabled = this._focused && this._state != LocationTrashGamePointController.StateE.Dead;
		this.ButtonCollider.enabled = this._focused && this._state != LocationTrashGamePointController.StateE.Dead;
		// Caches the sprite and scale after they change, so the ping and pulse animations always
		// work relative to the current look.
		this._crosshairSprite = this.Crosshair.spriteName;
		this._crossScale = this.Crosshair.transform.localScale;
	}

	private void Animate(float alpha)
	{
		// An alpha of 0 gives the base scale and an alpha of 1 gives 1.2 times it. For example,
		// 0.5 gives 1.1.
		this.Crosshair.transform.localScale = this._crossScale * Mathf.Lerp(1f, 1.2f, alpha);
	}

	private void Update()
	{
		float num;
		// While unfocused, every timer stops advancing, so animations freeze and resume when focus
		// returns.
		if (!this._focused)
			return;
		if ((double) this._deadTime >= 0.0)
		{
			// Shrinks the crosshair from its base scale to zero over 0.5 seconds. For example, at
			// 0.25 s it is at half size.
			this.Crosshair.transform.localScale = Vector3.Lerp(this._crossScale, Vector3.zero, this._deadTime / 0.5f);
			if ((double) (this._deadTime = this._deadTime + Time.deltaTime) >= 0.5)
				this._deadTime = -1f;
		}
		if ((double) this._hideAnim >= 0.0)
		{
			// Normalises 0.25 seconds to 0..1 (0.125 s gives 0.5) and feeds that to AnimationCurve
			// as the scale of the whole point. The frame where the value reaches 1 is still
			// applied before the timer resets.
			num = Mathf.Clamp(this._hideAnim / 0.25f, 0.0f, 1f);
			this.transform.localScale = Vector3.one * this.AnimationCurve.Evaluate(num);
			if ((double) num < 1.0)
				this._hideAnim += Time.deltaTime;
			else
				this._hideAnim = -1f;
		}
		if ((double) this._pingTime >= 0.0)
		{
			// The clamped time is divided into 0.15 s slots: even slots show the swapped sprite
			// and odd slots show the cached one. This gives six slots and three flashes in 0.9 s.
			float f = Mathf.FloorToInt(Mathf.Clamp(this._pingTime, 0.0f, 0.9f) / 0.15f) % 2f;
			// The flash sprite is the boss crosshair, or the plain crosshair when the boss one is
			// already in use, so the flash always differs visibly.
			this.Crosshair.spriteName = (double) f != 0.0 ? this._crosshairSprite : (!(this._crosshairSprite == "cross_hair_boss") ? "cross_hair_boss" : "cross_hair");
			this._pingTime += Time.deltaTime;
			if ((double) this._pingTime >= 0.899999976158142)
			{
				// Restores the cached sprite so the ping never leaves the flash sprite showing.
				this.Crosshair.spriteName = this._crosshairSprite;
				this._pingTime = -1f;
			}
		}
		if (!this._selected)
			return;
		// _animTime grows without limit. What AnimationCurve2 returns past its last key depends on
		// the curve's wrap settings.
		this._animTime += Time.deltaTime;
		num = this.AnimationCurve2.Evaluate(this._animTime);
		this.Animate(num);
	}

	private void OnButtonClick()
	{
		// A disabled point explains itself with a message box instead of raising ButtonClickEvent.
		if (this.State == LocationTrashGamePointController.StateE.Disabled)
		{
			GUIController.I.ShowMessageBox("TrashGamePointNotAvailable", "OK", (ActionD) (() => {}), false, GUIController.CalculateScreenPoint(this.gameObject));
		}
		else
		{
			if (this.ButtonClickEvent == null)
				return;
			this.ButtonClickEvent(this);
		}
	}

	private void OnFrameButtonClick()
	{
		if (this.FrameClickEvent == null)
			return;
		this.FrameClickEvent((ILocationActor) this);
	}

	public void Collect()
	{
		string sound = string.Empty;
		// Only trash points have a sound. Mini-game and runner points hide silently.
		if (this.TrashPoint != null)
			sound = this.TrashPoint.Sound;
		if (sound != string.Empty)
			SoundController.I.PlayGUISound(sound, true);
		this.HideAnim(true);
	}

	public void HideAnim(bool start = true)
	{
		// Input is cut at once, even when start is false, so a collected point cannot be clicked
		// again during or after the shrink.
		this.FrameCollider.enabled = false;
		this.ButtonCollider.enabled = false;
		if (!start)
			return;
		this._hideAnim = 0.0f;
	}

	public ServerData.TrashPoint TrashPoint { get; private set; }

	public ServerData.MiniGame Minigame { get; private set; }

	public Transform GetTransform()
	{
		return this.transform;
	}

	public SwfBot GetBot()
	{
		// A trash point has no bot, so this always returns null.
		return (SwfBot) null;
	}

	public LocationTrashGamePointController GetTrashGamePoint()
	{
		return this;
	}

	public bool Selected
	{
		get
		{
			return this._selected;
		}
		set
		{
			// Changing the selection restarts the pulse from zero. Deselecting puts the crosshair
			// back to its base scale before ApplyState caches it again.
			if (this._selected == value)
			    return;
			this._selected = value;
			this._animTime = 0.0f;
			if (!this._selected)
				this.Animate(0.0f);
			this.ApplyState();
		}
	}

	public bool Focused
	{
		get
		{
			return this._focused;
		}
		set
		{
			if (this._focused == value)
				return;
			this._focused = value;
			this.ApplyState();
		}
	}

	public LocationTrashGamePointController.StateE State
	{
		get
		{
			return this._state;
		}
		set
		{
			if (this._state == value)
				return;
			this._state = value;
			this.ApplyState();
		}
	}

	public LocationTrashGamePointController.StyleE Style
	{
		get
		{
			return this._style;
		}
		set
		{
			if (this._style == value)
				return;
			this._style = value;
			this.ApplyState();
		}
	}

	public void StartPingAnim()
	{
		// Calling this again during a ping restarts the flash sequence from the beginning.
		this._pingTime = 0.0f;
	}

	public void StartDeadAnim()
	{
		this._deadTime = 0.0f;
	}

	internal TrashPointTypeE Type { get; private set; }

	public object Data { get; private set; }

	public string ZoneName { get; private set; }

	public bool Detonate
	{
		get
		{
			// Like Monster, Organic and Drop below, this reads the trash point first and then the
			// mini-game. A runner-only point reports false, or null for Drop.
			if (this.TrashPoint != null)
				return this.TrashPoint.Detonate;
			if (this.Minigame != null)
				return this.Minigame.Detonate;
			return false;
		}
	}

	public bool Monster
	{
		get
		{
			if (this.TrashPoint != null)
				return this.TrashPoint.Monster;
			if (this.Minigame != null)
				return this.Minigame.Monster;
			return false;
		}
	}

	public bool Organic
	{
		get
		{
			if (this.TrashPoint != null)
				return this.TrashPoint.Organic;
			if (this.Minigame != null)
				return this.Minigame.Organic;
			return false;
		}
	}

	public ServerData.Bonus Drop
	{
		get
		{
			if (this.TrashPoint != null)
				return this.TrashPoint.Drop;
			if (this.Minigame != null)
				return this.Minigame.Drop;
			return (ServerData.Bonus) null;
		}
	}

	/// <summary>
	/// Disabled points stay clickable but only show a message; Dead points hide their frame and
	/// colliders.
	/// </summary>
	public enum StateE
	{
		Enabled,
		Disabled,
		Dead,
	}

	public enum StyleE
	{
		Collect,
		Detonate,
		Break,
		Runner,
	}
}
