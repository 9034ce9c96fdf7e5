using UnityEngine;

/// <summary>
/// Объект (вспышка, спрайт эффекта) всегда повёрнут к камере: к своей Camera, если ForceUseCamera, иначе к главной
/// </summary>
public class Billboard : MonoBehaviour
{
	public Camera Camera;
	public bool ForceUseCamera;

	private void LateUpdate()
	{
		Camera cam = ForceUseCamera || Camera.main == null ? Camera : Camera.main;
		if (cam == null)
		{
			return;
		}
		transform.rotation = Quaternion.LookRotation(transform.position - cam.transform.position, cam.transform.up);
	}
}
