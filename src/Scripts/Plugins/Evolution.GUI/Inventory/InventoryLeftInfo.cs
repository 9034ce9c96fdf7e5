/*
 * Lays out the inventory's ammo-info side panel once at Start: it fills the info text and button
 * label from server phrases, sizes the button, and places the background, vertical and horizontal
 * roots from the screen width and the measured text height. A composite subscription container is
 * created on enable and disposed on disable.
 */
using UnityEngine;
using Yarx;
using Evolution.Protocols;

using MathUtil = Assets.Plugins.Evolution.Util.MathUtil;

public class InventoryLeftInfo : MonoBehaviour
{
	private CompositeDisposable _subscriptions;

	public Transform VRoot;
	public Transform HRoot;
	public Transform TextRoot;
	public Transform BgRoot;

	public UILabel Text;
	public UILabel AmmoInfoButton;
	public UISlicedSprite AmmoInfoButtonLabelBg;

	void Awake()
	{
	}

	void OnEnable()
	{
		this._subscriptions = new CompositeDisposable();
	}

	void OnDisable()
	{
		this._subscriptions.Dispose();
	}

	void Start()
	{
		// Screens at most 1000 units wide get the narrower 240 wrap width; the text height
		// measured after MakePixelPerfect drives the vertical layout below.
		this.Text.lineWidth = UICamera.ScreenWidth2D <= 1000 ? 240 : 280;
		this.Text.text = ModelGame.I.ServerData.GetPhrase("InventoryAmmoInfo");
		this.Text.MakePixelPerfect();
		var textH = this.Text.relativeSize.y * this.Text.transform.localScale.y;

		this.AmmoInfoButton.text = ModelGame.I.ServerData.GetPhrase("InventoryAmmoInfoButtonLabel");
		this.AmmoInfoButton.MakePixelPerfect();
		this.TuneLableBg();

		// w works out to twice the half width minus 722: for a half width of 800, slack is 80 and
		// w is 878, so the background sits at x 878 and the vertical root at x -439.
		var slack = UICamera.HalfScreenWidth2D - 720;
		var w = UICamera.HalfScreenWidth2D + slack - 2;
		this.BgRoot.localPosition = new Vector3(w, -127 + 320, 0);
		this.VRoot.localPosition = new Vector3(-w / 2, 0, this.VRoot.localPosition.z);
		this.TextRoot.localPosition = new Vector3(0, -60, -3);

		// Places the horizontal root 60 units below the text's measured bottom, so longer text
		// pushes it further down.
		this.HRoot.localPosition = new Vector3(0, -114 - textH - 60, 0);

		// An identity tween of 0.06 seconds serves only as a timer that runs TuneLableBg once more
		// when it completes.
		Go.to(this, 0.06f, new TweenConfig().onComplete(AT => this.TuneLableBg()).identity());
	}

	private void TuneLableBg()
	{
		var buttonW = this.AmmoInfoButton.relativeSize.x * this.AmmoInfoButton.transform.localScale.x;
		this.AmmoInfoButton.transform.localScale = new Vector3(MathUtil.RoundToInt(buttonW) + 32, AmmoInfoButton.transform.localScale.y, 1);
		this.AmmoInfoButton.MakePixelPerfect();
	}
}
