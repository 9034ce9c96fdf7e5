/*
 * Drives three battle HUD pieces through a static instance: a main message label, a secondary
 * label with a text queue, and a warning plate with text. Public Show and Hide calls only reset
 * timers, texts and the stage field. Update then advances them on every unpaused frame, fading
 * labels along AlphaAnimation over each root's clip length. It also steps the warning through
 * scale, flicker, outro and hide stages, and a boss warning ends by publishing GUIStartBossIntro.
 */
using System.Collections.Generic;
using Evolution;
using Evolution.Util;
using UnityEngine;

public class BattleMessageController : MonoBehaviour
{
	public static BattleMessageController I { get; private set; }

	public GameObject LabelRoot;
	public UILabel LabelMessage;
	public AnimationCurve AlphaAnimation;

	public GameObject BossWarningRoot;
	public UISlicedSprite WarningPlate;
	public PhraseLabel LabelWarning;
	public AnimationCurve BossWarningScaleAnimation;
	public AnimationCurve BossWarningTextFlickAnimation;
	public AnimationCurve BossWarningAlphaOutroAnimation;

	public GameObject SecondaryLabelRoot;
	public UILabel SecondaryMessageLabel;

	private float _timerWarning;
	private bool _isBossWarning;

	/// <summary>
	/// float.MaxValue marks an idle timer: Update advances a timer only while it is below the clip
	/// length, so no fade runs until a Show call zeroes it.
	/// </summary>
	private float _timerMessage = float.MaxValue;
	private float _secondaryMessageTimer = float.MaxValue;
	/// <summary>
	/// Update runs stages 0 to 3; a value of 4 or more leaves the warning idle.
	/// </summary>
	private int _warningStage = int.MaxValue;

	private Queue<string> _secondaryTexts = new Queue<string>();


	private void Start()
	{
		I = this;

		LabelRoot.ShowWidgetsRecursively(false);
		BossWarningRoot.ShowWidgetsRecursively(false);
		SecondaryLabelRoot.ShowWidgetsRecursively(false);

		_timerWarning = float.MaxValue;
		_secondaryMessageTimer = float.MaxValue;
	}

	private void OnEnable()
	{
		// Start resets only the warning and secondary timers, so _timerMessage and _warningStage
		// keep their values across a disable and enable.
		Start();
	}

	private void OnDestroy()
	{
		I = null;
	}

	private void Update()
	{
		// While paused no timer advances, so fades and warning stages continue from where they
		// stopped.
		if (ModelGame.I.BattleData != null && ModelGame.I.BattleData.IsBattleInPause)
		{
			// in pause
			return;
		}

		Keyframe lastKeyFrame = AlphaAnimation.keys[AlphaAnimation.length - 1];
		float timeTotal = lastKeyFrame.time;

		if (_timerMessage < LabelRoot.animation.clip.length)
		{
			_timerMessage += Time.deltaTime;
			// The timer is normalised by the clip length, then scaled to the curve's last key
			// time. With a 2 s clip and a curve ending at 1, after 0.5 s the curve is read at
			// 0.25.
			float t = _timerMessage / LabelRoot.animation.clip.length;
			LabelMessage.alpha = AlphaAnimation.Evaluate(t * timeTotal);
		}

		if (SecondaryLabelRoot != null)
		{
			if (_secondaryMessageTimer < SecondaryLabelRoot.animation.clip.length)
			{
				_secondaryMessageTimer += Time.deltaTime;
				float t = _secondaryMessageTimer / SecondaryLabelRoot.animation.clip.length;
				SecondaryMessageLabel.alpha = AlphaAnimation.Evaluate(t * timeTotal);
			}
			else if (_secondaryTexts.Count > 0)
			{
				// for show secondary queued messages
				StartShowSecondaryText(_secondaryTexts.Dequeue());
			}
		}

		if (_warningStage < 4)
		{
			switch (_warningStage)
			{
				// stage 0: animate warning plate default state
				case 0:
					Keyframe lastStep = BossWarningScaleAnimation[BossWarningScaleAnimation.length - 1];
					float stepTotal = lastStep.time;
					if (_timerWarning <= stepTotal)
					{
						float t = BossWarningScaleAnimation.Evaluate(_timerWarning);
						Vector3 newScale = WarningPlate.transform.localScale;
						// The curve value maps the plate width from 200 to 412; a value of 0.5
						// gives 306.
						newScale.x = Mathf.Lerp(200f, 412f, t);
						WarningPlate.transform.localScale = newScale;
					}
					else
					{
						// move to text animation stage
						_warningStage++;
						_timerWarning = 0;
						LabelWarning.enabled = true;
					}

					break;

				// stage 1: animate warning text flicking
				case 1:
					Keyframe lastKeyMsgFlick = BossWarningTextFlickAnimation[BossWarningTextFlickAnimation.length - 1];
					float timeMsgFlick = lastKeyMsgFlick.time;
					// A sniper warning keeps flickering with no time limit; only HideSniperWarning
					// moves it on to stage 2.
					if (!_isBossWarning || _timerWarning <= timeMsgFlick)
					{
						// text flicks until hidden in sniper mode
						// or until the timer expires in boss mode
						float t = BossWarningTextFlickAnimation.Evaluate(_timerWarning);
						LabelWarning.alpha = t;
					}
					else
					{
						// boss mode timer expired, move to outro stage
						_warningStage++;
						_timerWarning = 0;
					}

					break;

				// stage 2: animate warning plate & text outro
				case 2:
					Keyframe lastKeyOutro = BossWarningAlphaOutroAnimation[BossWarningAlphaOutroAnimation.length - 1];
					float timeOutro = lastKeyOutro.time;
					if (_timerWarning <= timeOutro)
					{
						float t = BossWarningAlphaOutroAnimation.Evaluate(_timerWarning);
						LabelWarning.alpha = t;
						WarningPlate.alpha = t;
					}
					else
					{
						// move to hide stage
						_warningStage++;
					}

					break;

				// stage 3: hide widgets and call specific boss event
				case 3:
					if (WarningPlate.enabled)
					{
						BossWarningRoot.ShowWidgetsRecursively(false);
					}

					if (_isBossWarning)
					{
						CommandsStreams.Main.OnNext(new GUIStartBossIntro());
					}

					_warningStage++;
					break;
			}

			// A stage that resets the timer to 0 gets one frame's delta added at once, so the next
			// stage first evaluates at deltaTime.
			_timerWarning += Time.deltaTime;
		}
	}

	public void ShowText(string text, bool negative = false, bool useSound = true)
	{
		Animation anim = LabelRoot.animation;

		LabelRoot.ShowWidgetsRecursively(true);

		anim.Stop();
		// Both branches below overwrite this value.
		string animationName = "Label";
		if (negative)
		{
			animationName = "label_negative";
			LabelMessage.color = Color.red;
			LabelMessage.effectColor = Color.white;
			if (useSound)
			{
				SoundController.I.PlayGUISound("Error", true);
			}
		}
		else
		{
			animationName = "Label";
			LabelMessage.color = new Color32(212, 202, 171, 255);
			LabelMessage.effectColor = Color.black;
		}

		LabelMessage.text = text;
		// Zeroing the timer restarts the alpha fade in Update.
		_timerMessage = 0;
		anim.Play(animationName);
	}

	private void ShowWarning()
	{
		var scale = WarningPlate.transform.localScale;
		scale.x = 200f;
		WarningPlate.transform.localScale = scale;

		WarningPlate.enabled = true;

		WarningPlate.alpha = 1;

		_timerWarning = 0;

		_warningStage = 0;
	}

	public void ShowBossWarning()
	{
		ShowWarning();
		// This is set before the next Update, so stage 3 sees the right mode.
		_isBossWarning = true;

		SoundController.I.PlayGUISound("boss_alarm", true);
	}

	public void ShowSniperWarning()
	{
		ShowWarning();
		_isBossWarning = false;
	}

	public void HideSniperWarning()
	{
		_timerWarning = 0f;
		// Jumping to stage 2 replays the outro from its start and then hides the root, even if no
		// warning was running.
		_warningStage = 2;
	}

	public void ShowSecondaryText(string text)
	{
		// A timer at or past the clip length, including the initial MaxValue, means no secondary
		// text is showing.
		if (_secondaryMessageTimer >= SecondaryLabelRoot.animation.clip.length)
		{
			// show text now
			StartShowSecondaryText(text);
		}
		else
		{
			// wait current animation ends
			_secondaryTexts.Enqueue(text);
		}
	}

	private void StartShowSecondaryText(string text)
	{
		Animation anim = SecondaryLabelRoot.animation;

		SecondaryLabelRoot.ShowWidgetsRecursively(true);

		anim.Stop();

		SecondaryMessageLabel.text = text;
		_secondaryMessageTimer = 0;

		anim.Play();
	}

	public void HideSecondaryText()
	{
		// This only hides widgets; the queue and timer stay, so queued texts can still appear
		// later.
		SecondaryLabelRoot.ShowWidgetsRecursively(false);
	}
}
