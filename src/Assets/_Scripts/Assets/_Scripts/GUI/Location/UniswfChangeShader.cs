using UnityEngine;

// On a uniSWF movie: gives the movie's materials the shader the screen wants (ShaderName); Refresh after
// the movie was loaded anew, since loading makes new materials.
public class UniswfChangeShader : MonoBehaviour
{
	public string ShaderName;

	public void Refresh()
	{
		if (string.IsNullOrEmpty(ShaderName))
			return;
		var shader = Shader.Find(ShaderName);
		foreach (var renderer in GetComponentsInChildren<Renderer>(true))
		{
			foreach (var material in renderer.sharedMaterials)
			{
				if (material != null)
					material.shader = shader;
			}
		}
	}
}
