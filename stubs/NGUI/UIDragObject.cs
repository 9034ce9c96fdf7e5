// Stands in for NGUI 2.x UIDragObject (Tasharen Entertainment's NGUI, not served by any registry): the
// target follows the touch that drags this object, scaled per axis by scale.
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
	public Transform target;
	public Vector3 scale = Vector3.one;

	Plane mPlane;
	Vector3 mLastPos;
	bool mPressed;

	void OnPress(bool pressed)
	{
		if (!enabled || !gameObject.activeInHierarchy || target == null) return;
		mPressed = pressed;
		if (!pressed) return;
		mLastPos = UICamera.lastHit.point;
		mPlane = new Plane(UICamera.currentCamera != null ? UICamera.currentCamera.transform.rotation * Vector3.back : Vector3.back, mLastPos);
	}

	void OnDrag(Vector2 delta)
	{
		if (!enabled || !gameObject.activeInHierarchy || target == null || !mPressed || UICamera.currentCamera == null) return;
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
		var ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
		float dist;
		if (!mPlane.Raycast(ray, out dist)) return;
		var currentPos = ray.GetPoint(dist);
		var offset = currentPos - mLastPos;
		mLastPos = currentPos;
		if (offset.x != 0f || offset.y != 0f)
		{
			offset = target.InverseTransformDirection(offset);
			offset = Vector3.Scale(offset, scale);
			offset = target.TransformDirection(offset);
		}
		target.position += offset;
	}
}
