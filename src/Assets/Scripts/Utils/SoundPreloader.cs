/*
 * Reads a list of sound resource paths from a text asset once and caches it, then loads each path
 * as an AudioClip and logs an error for any that fail to load.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;



public static class SoundPreloader
{
	private static string[] AllSounds;

	public static void PreloadAllSounds()
	{
		LoadAllNames();
		foreach (var key in AllSounds)
		{
			Object obj = Utils.LoadResource(key, typeof(AudioClip));
			if (obj == null)
				Debug.LogError("[FUCKUP] " + key);
		}
	}

	private static void LoadAllNames(bool force = false)
	{
		if (AllSounds != null && !force) return;
		var textAsset = (TextAsset)Utils.LoadResource("sounds/sounds_list", typeof(TextAsset));
		// Splitting on both '\n' and '\r' and dropping empty entries turns "a\r\nb" into two names
		// rather than three.
		AllSounds = textAsset.text.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
	}
}
