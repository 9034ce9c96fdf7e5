// Stands in for NGUI 2.x UIAtlas (Tasharen Entertainment's NGUI, not served by any registry): the list of
// named sprite rectangles of one texture. The game ships no art; an atlas prefab lists the sprites a job
// reads (name, outer and inner rectangles in pixels).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	[Serializable]
	public class Sprite
	{
		public string name = "Unnamed";
		public Rect outer = new Rect(0f, 0f, 1f, 1f);
		public Rect inner = new Rect(0f, 0f, 1f, 1f);
	}

	[SerializeField] Material material;
	[SerializeField] List<Sprite> sprites = new List<Sprite>();

	public List<Sprite> spriteList
	{
		get { return sprites; }
		set { sprites = value ?? new List<Sprite>(); }
	}

	public Texture texture { get { return material != null ? material.mainTexture : null; } }

	public BetterList<string> GetListOfSprites()
	{
		var list = new BetterList<string>();
		foreach (var s in sprites) if (!string.IsNullOrEmpty(s.name)) list.Add(s.name);
		return list;
	}

	public Sprite GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		foreach (var s in sprites)
			if (s.name == name) return s;
		return null;
	}
}
