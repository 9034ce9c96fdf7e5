// Stands in for NGUI 2.x UISpriteAnimation (Tasharen Entertainment's NGUI, not served by any registry)
// with the game's additions (StartIndex, OnFinish): steps the object's sprite through the atlas sprites
// whose names start with namePrefix, framesPerSecond a second, looping or once (then OnFinish is called).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISpriteAnimation : MonoBehaviour
{
	[SerializeField] int mFPS = 30;
	[SerializeField] string mPrefix = "";
	[SerializeField] bool mLoop = true;

	/// <summary>The frame the animation starts from on Reset (the game's addition).</summary>
	public int StartIndex;
	/// <summary>Called when an animation that does not loop has shown its last frame (the game's addition).</summary>
	public Action OnFinish;

	UISprite mSprite;
	float mDelta;
	int mIndex;
	bool mActive = true;
	readonly List<string> mSpriteNames = new List<string>();

	void Start() { RebuildSpriteList(); }

	void Update()
	{
		if (!mActive || mSpriteNames.Count <= 1 || mFPS <= 0) return;
		mDelta += Time.deltaTime;
		var rate = 1f / mFPS;
		if (rate >= mDelta) return;
		mDelta = rate > 0f ? mDelta - rate : 0f;
		if (++mIndex >= mSpriteNames.Count)
		{
			mIndex = 0;
			mActive = mLoop;
		}
		if (mActive)
		{
			mSprite.spriteName = mSpriteNames[mIndex];
			mSprite.MakePixelPerfect();
		}
		else if (OnFinish != null) OnFinish();
	}

	void RebuildSpriteList()
	{
		if (mSprite == null) mSprite = GetComponent<UISprite>();
		mSpriteNames.Clear();
		if (mSprite == null || mSprite.atlas == null) return;
		foreach (var s in mSprite.atlas.spriteList)
			if (string.IsNullOrEmpty(mPrefix) || s.name.StartsWith(mPrefix)) mSpriteNames.Add(s.name);
		mSpriteNames.Sort(string.CompareOrdinal);
	}

	/// <summary>Starts the animation again from StartIndex.</summary>
	public void Reset()
	{
		if (mSprite == null) RebuildSpriteList();
		mActive = true;
		mDelta = 0f;
		mIndex = mSpriteNames.Count > 0 ? Mathf.Clamp(StartIndex, 0, mSpriteNames.Count - 1) : 0;
		if (mSprite != null && mSpriteNames.Count > 0)
		{
			mSprite.spriteName = mSpriteNames[mIndex];
			mSprite.MakePixelPerfect();
		}
	}
}
