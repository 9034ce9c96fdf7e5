/*
 * Places the right end piece of the ability strip from the screen width and sizes the clipping
 * panel to the gap between the two end pieces.
 */
using System;
using System.Globalization;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using Evolution.Util;
using UnityEngine;
using Yarx;
using Object = UnityEngine.Object;

public class AbilityButtons : MonoBehaviour
{

	private CompositeDisposable _subscriptions;

	public UIPanel panelClipped;

	public Transform TrubaLeft;
	public Transform TrubaRight;


	private void Awake()
	{
		var screenWidth = UICamera.ScreenWidth2D;
		var localPosition = TrubaRight.localPosition;
		// The right piece goes 448 plus 16 units in from the screen width. At 960 it lands at x
		// 496, and with the left piece at 0 the clip region is then centred at 248 and 464 wide.
		TrubaRight.localPosition = new Vector3(screenWidth - 32f * 14f - 16, localPosition.y, localPosition.z);
		var distance = TrubaRight.localPosition.x - TrubaLeft.localPosition.x;
		Utils.LogForce( (distance.ToString(CultureInfo.InvariantCulture)).FmtEx() );
		panelClipped.clipRange = new Vector4( distance / 2f, 0f, distance - 32f, 0f );
		Utils.LogForce(panelClipped.clipRange);
		
	}

	private void OnEnable()
	{
		_subscriptions = new CompositeDisposable();
	}

	private void OnDisable()
	{
		_subscriptions.Dispose();
	}

	private void Start()
	{
	}
}
