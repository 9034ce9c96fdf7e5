/*
 * Plays a one-shot pickup effect under SwfRoot: a text label clip, an icon animation clip, or
 * both. Make creates the prefab at a position and calls Collect, which plays an optional sound and
 * starts the Animate coroutine. Animate waits until both clips stop, rewinds them, and calls
 * PlayingComplete to remove them from the swf manager. The Item overload of Make picks the text,
 * colour, scale and sound from the item type and the warehouse limits.
 */
using System.Collections;
using UnityEngine;

using ServerData;
using System.Collections.Generic;

public class LocationDropAnim : MonoBehaviour {
	private const string GUIPath = "GUI/Location/";

	/// <summary>
	/// The icon stem is lowercased into this pattern, e.g. "Disc" gives
	/// "_Z/_swf/icon_anim/disc.swf".
	/// </summary>
	private const string Uri = @"_Z/_swf/icon_anim/{0}.swf";
	const string DigitsUri = @"_Z/_swf/fonts/drop_digits.swf";

	private MovieClipBehaviour _clip;
	private MovieClipBehaviour _digitClip;
	private pumpkin.text.TextField _digitTF;
	private bool _isPlaying;
	public Transform SwfRoot;


	/// <summary>
	/// The clip does not loop, so it stops on its own and Animate can detect the end.
	/// </summary>
	private void CreateClip(string icon) {
		_clip = WorldController.I.SwfManager.NewSwf(D.Fmt(Uri, icon.ToLower()), "abc", null, SwfRoot);
		_clip.fps = 60;
		_clip.movieClip.looping = false;
		_clip.movieClip.play();
	}

	/// <summary>
	/// Finds the text field through child "txt_01" then "txt", uppercases the text, tints it, and
	/// scales the clip evenly on both axes.
	/// </summary>
	private pumpkin.text.TextField CreateText(string text, Color color, float scale) {
		_digitClip = WorldController.I.SwfManager.NewSwf(DigitsUri, "SimpleText", null, SwfRoot);
		_digitClip.fps = 30;
		_digitClip.movieClip.looping = false;
		_digitClip.transform.localPosition = new Vector3(0, 0, -1f);

		pumpkin.display.MovieClip textSWF = _digitClip.movieClip.getChildByName<pumpkin.display.MovieClip>("txt_01");
		pumpkin.text.TextField textTF = textSWF.getChildByName<pumpkin.text.TextField>("txt");
		textTF.type = pumpkin.text.TextFieldType.DYNAMIC;
		textTF.text = text.ToUpper();
		textTF.colorTransform = color;

		_digitClip.movieClip.play();
		_digitClip.movieClip.scaleY = _digitClip.movieClip.scaleX = scale;

		return textTF;
	}

	/// <summary>
	/// An empty text or icon skips that clip. The first yield gives the clips a frame to start
	/// before isPlaying is polled. The loop runs while either existing clip is still playing. The
	/// clips are then cleared and rewound to frame 1, and one more frame passes before removal.
	/// </summary>
	private IEnumerator Animate(string text, string icon, Color color, float scale) {
		_digitTF = null;
		if (text != string.Empty) {
			_digitTF = CreateText(text, color, scale);
		}
		if (icon != string.Empty) {
			CreateClip(icon);
		}
		_isPlaying = true;

		yield return null;

		while (_clip && _clip.movieClip.isPlaying || _digitClip && _digitClip.movieClip.isPlaying) {
			yield return null;
		}

		if (_digitTF != null) {
			_digitTF.text = string.Empty;
			_digitClip.movieClip.gotoAndStop(1);
		}

		if (_clip != null) {
			_clip.movieClip.gotoAndStop(1);
		}
		yield return null;

		PlayingComplete();
	}

	/// <summary>
	/// The _isPlaying guard makes removal happen once, whether it is reached from the coroutine's
	/// end or from OnDisable.
	/// </summary>
	private void PlayingComplete() {
		if (_isPlaying) {
			_isPlaying = false;
			if (_clip) {
				WorldController.I.SwfManager.RemoveSwf(_clip);
			}
			if (_digitClip) {
				WorldController.I.SwfManager.RemoveSwf(_digitClip);
			}
		}
	}

	#region MonoBehaviours

	/// <summary>
	/// Removes the clips if the object is disabled partway through the animation.
	/// </summary>
	private void OnDisable() {
		PlayingComplete();
	}

	#endregion

	#region Interface

	/// <summary>
	/// An empty soundName plays no sound.
	/// </summary>
	public void Collect(string text, string icon, string soundName, Color color, float scale) {
		if (soundName != string.Empty) {
			SoundController.I.PlayGUISound(soundName, false);
		}
		StartCoroutine(Animate(text, icon, color, scale));
	}

	#endregion

	#region Statics

	public static LocationDropAnim Make(Transform parent, Vector3 pos, string text, string icon, string soundName, Color color, float scale) {
		LocationDropAnim p = Utils.MakeGameObj(GUIPath + "LocationDropAnim", parent, string.Empty).GetComponent<LocationDropAnim>();
		p.transform.localPosition = pos;
		p.Collect(text, icon, soundName, color, scale);
		return p;
	}

	/// <summary>
	/// Technology shows a formatted phrase in blue at half scale; if formatting throws, the message
	/// is logged and the text stays empty, so only the icon plays. Document shows a white phrase at
	/// half scale. If the warehouse limit is reached, it shows a red two-line label with a bullet
	/// or resource hint. Otherwise it shows "+amount" in orange, e.g. 25 gives "+25".
	/// </summary>
	public static LocationDropAnim Make(Transform parent, Vector3 pos, Item item, int amount) {
		string text = string.Empty;
		string icon = string.Empty;
		float scale = 1;
		Color color = Color.white;

		icon = item.IconNameStem();

		Item limitedItem = null;
		if (item.Type == Item.TypeE.Technology) {
			try {
				text = Utils.F(ModelGame.I.ServerData.GetPhrase("TechItemDropLabel"), item.Info);
			}
			catch (System.Exception ex) {
				Utils.LogWarning(ex.Message);
			}
			color = new Color(0, 204 / 255f, 1);
			scale = 0.5f;
		}
		else if (item.Type == Item.TypeE.Document) {
			text = ModelGame.I.ServerData.GetPhrase("DocumentDropLabel");
			color = Color.white;
			scale = 0.5f;
		}
		else if (ModelGame.I.Warehouse.LimitReached(item, out limitedItem)) {
			if (ServerDataExtensions.IsBullets(limitedItem.Type)) {
				text = ModelGame.I.ServerData.GetPhrase("ResourceMaxLabel") + "\n" + ModelGame.I.ServerData.GetPhrase("BulletMaxHint");
			}
			else {
				text = ModelGame.I.ServerData.GetPhrase("ResourceMaxLabel") + "\n" + ModelGame.I.ServerData.GetPhrase("ResourceMaxHint");
			}
			color = new Color(1, 0, 0, 1);
		}
		else {
			text = D.Fmt("+{0}", amount);
			color = new Color(1, 169 / 255f, 40 / 255f);
		}

		List<string> soundList = ServerDataExtensions.BonusSoundNames(item.Type);
		// The integer Random.Range excludes its upper bound, so the index runs from 0 to Count-1;
		// an empty list plays no sound.
		string sound = soundList.Count <= 0 ? string.Empty : soundList[UnityEngine.Random.Range(0, soundList.Count)];
		return Make(parent, pos, text, icon, sound, color, scale);
	}

	
	#endregion

}
