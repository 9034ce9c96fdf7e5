// Stand-in for ImageEffectBase from Unity's Standard Assets (Image Effects, not rebuilt): the base of a
// camera post effect, holding the effect's shader and the material made from it on first use.
using UnityEngine;

public class ImageEffectBase : MonoBehaviour
{
	public Shader shader;

	Material _material;

	protected Material material
	{
		get
		{
			if (_material == null)
			{
				_material = new Material(shader);
				_material.hideFlags = HideFlags.HideAndDontSave;
			}
			return _material;
		}
	}
}
