// Stand-in for uniSWF's MovieClipBehaviour (the uniSWF Flash renderer, not rebuilt): the component that
// shows one symbol of a swf file on its GameObject. It makes its MovieClip from the swf and symbol
// set on it (on Awake, again when setUri changes them), playing it looped or once as loop says, and keeps
// its settings; it draws nothing.
using UnityEngine;

using pumpkin.display;

public class MovieClipBehaviour : MonoBehaviour
{
	public static bool defaultUnityCompat42DrawMeshOverrideEnabled = true;

	/// <summary>The swf file (path under the swf resources).</summary>
	public string swf;
	public string symbolName;
	public bool loop = true;
	public float fps = 30f;
	public Vector2 drawScale = Vector2.one;
	public bool useFastRenderer;

	public MovieClip movieClip;

	public void Awake()
	{
		if (movieClip == null || movieClip.swfUri != swf || movieClip.symbolName != symbolName)
			movieClip = new MovieClip(string.IsNullOrEmpty(symbolName) ? swf : swf + ":" + symbolName);
		movieClip.looping = loop;
	}

	public void setUri(string uri)
	{
		swf = uri;
		Awake();
	}
}
