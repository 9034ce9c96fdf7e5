/*
 * Survives scene loads, warms up all loaded shaders when it starts, and hides the GUI wait screen
 * two seconds afterwards.
 */
using System.Collections;
using UnityEngine;

public class ShaderCache : MonoBehaviour
{
	public Shader[] Cache;

	private bool flag;

	private void Start()
	{
		Object.DontDestroyOnLoad(base.gameObject);
		Shader.WarmupAllShaders();
		StartCoroutine(HideWaitScreen());
	}

	private IEnumerator HideWaitScreen()
	{
		yield return new WaitForSeconds(2f);
		GUIController.I.HideWaitScreen();
	}

	private void Update__FORDEBUG()
	{
		if (!flag)
		{
			Debug.Break();
			flag = true;
		}
	}
}
