/*
 * Makes the particle object Particles mirror an item's model so a glow can be drawn around it. It
 * moves the item model onto ObjectRenderLayer and gives Particles the model's parent and local
 * transform. It then copies the model's mesh into Particles and adjusts placement for weapon, helm
 * and armor items.
 */
using UnityEngine;

public class ObjectGlowEffectRenderController : MonoBehaviour
{
	public GameObject Particles;

	public void SetEffectsMesh(GameObject go, ServerData.Item item)
	{
		go.SetLayerRecursively(LayerMask.NameToLayer("ObjectRenderLayer"));
		// Particles takes go's parent first, so the local scale and position copied next land in
		// the same space as the model.
		Particles.transform.parent = go.transform.parent;
		Particles.transform.localScale = go.transform.localScale;
		Particles.transform.localPosition = go.transform.localPosition;
		
		Mesh	mesh = null;
		// A MeshFilter mesh is used first; the skinned mesh is the fallback, and only in that case
		// is the renderer's shader switched. If neither is found, Particles gets a null mesh.
		if (go.GetComponentInChildren ( typeof ( MeshFilter ) ) != null) {

			mesh = go.GetComponentInChildren<MeshFilter>().mesh;
		}
		if (mesh == null)
		{
            if (go.GetComponentInChildren ( typeof ( SkinnedMeshRenderer ) ) != null) {

				mesh = go.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh;
				go.GetComponentInChildren<SkinnedMeshRenderer>().material.shader = Shader.Find("Mobile/Bumped Specular 2side");
			}
		}
		
		Particles.GetComponent<MeshFilter>().mesh = mesh;
		
		if (item.Type == ServerData.Item.TypeE.Weapon) {

			Particles.transform.localScale = Vector3.one;
		}
		// Helms are reset to unit scale and zero rotation and moved 1.7 units down the parent's y
		// axis, replacing the position copied from the model.
		if (item.Type == ServerData.Item.TypeE.Helm) {

			Particles.transform.localScale = Vector3.one;
			Particles.transform.localRotation = Quaternion.Euler(0, 0, 0);
			Particles.transform.localPosition = new Vector3(0, -1.7f, 0);

		}
		if (item.Type == ServerData.Item.TypeE.Armor) {

			// Armor is shown at half size at the parent's origin, whatever the model's own
			// transform was.
			Particles.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			Particles.transform.localRotation =  Quaternion.Euler(0, 0, 0);
			Particles.transform.localPosition = new  Vector3(0, 0, 0);

		}
	}
}
