/*
 * Keeps a marker aimed at a bot and fades it in or out. After Init, each Update rotates RotNode so
 * its +X axis points from the map camera position toward the bot's local position. It also moves
 * Front's alpha toward Alpha. Update does nothing while Bot is unset.
 */
using System;
using System.Linq;
using Evolution.GameModel;
using Yarx;
using UnityEngine;

public class LocatorSwfBot : MonoBehaviour
{
	private bool _firstUpdate;

	public Transform RotNode;

	public UISprite Front;

	public float Radius;

	private float _alpha = 1f;

	public LocationLocator Locator { get; private set; }

	public SwfBot Bot { get; private set; }

	public float Dist => Vector2.Distance(Bot.transform.localPosition, Location.GetCamPos());

	public float Alpha
	{
		get
		{
			return _alpha;
		}
		set
		{
			_alpha = value;
		}
	}

	public LocationMapController Location => Locator.Location;

	public void Init(LocationLocator locator, SwfBot bot)
	{
		Locator = locator;
		Bot = bot;
		// Makes the first Update after Init snap again rather than ease.
		_firstUpdate = true;
		Invalidate(instant: true);
	}

	private void Invalidate(bool instant)
	{
		Vector2 val = Bot.transform.localPosition;
		Vector2 to = val - Location.GetCamPos();
		to.Normalize();
		RotNode.localRotation = Quaternion.FromToRotation(new Vector3(1f, 0f, 0f), to);
		Color color = Front.color;
		// Signed gap between target and current alpha.
		float num = Alpha - color.a;
		float num2 = Mathf.Abs(num);
		// Gaps of 0.01 or less are left alone so the alpha settles instead of jittering.
		if (num2 > 0.01f)
		{
			if (!instant)
			{
				// Limits fading to 2 alpha units per second; at 60 fps one step is about 0.033.
				num2 = Mathf.Min(num2, Time.deltaTime * 2f);
			}
			if (num < 0f)
			{
				num2 = 0f - num2;
			}
			color.a += num2;
			Front.color = color;
		}
	}

	private void Update()
	{
		if (!(Bot == null))
		{
			Invalidate(_firstUpdate);
			_firstUpdate = false;
		}
	}

	public Vector2 GetAreaPos()
	{
		Matrix4x4 worldToLocalMatrix = Locator.transform.worldToLocalMatrix;
		Matrix4x4 localToWorldMatrix = Front.transform.localToWorldMatrix;
		// Maps Front's local point (1,1) into Locator's local space.
		return worldToLocalMatrix.MultiplyPoint(localToWorldMatrix.MultiplyPoint(Vector2.one));
	}
}
