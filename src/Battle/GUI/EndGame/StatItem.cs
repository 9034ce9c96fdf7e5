/*
 * Animates one end-game statistics row once IsStarted is set. After an optional Delay, the row
 * slides in from off-screen on its Side during the first half of AnimationDuration, and a splash
 * sprite then sweeps across the background during the second half. Every frame after the delay,
 * ValueAnimation gives a 0..1 progress that FormatAction turns into the label text. AlignTexts is
 * then broadcast so that components such as TextAligner can re-lay out the changed text.
 */
using UnityEngine;

public class StatItem: MonoBehaviour {
	
	public enum SideE { Left, Right };
		
	private	float		_delayTimer;
	private	float		_timer;
	private	bool		_wasSoundPlayed;
	private float		_startXSplash;
	private float		_finishXSplash;
	private float		_startXMove;
	private float		_finishXMove;
	private float		_moveTime;
	private float		_splashTime;
	
	public SideE		Side;
	public object		StartValue;
	public object		FinishValue;
	public object		NearestValue;
	public AnimationCurve ValueAnimation;
	public AnimationCurve ScaleAnimation;
	public AnimationCurve MoveXAnimation;
	public float		Delay;
	public float		AnimationDuration;
	public UILabel		Text;
	public ActionD<UILabel, object, object, object, float> FormatAction;
	public bool			IsStarted;
	public bool			IsTooltipNeed;
	public UISlicedSprite	Background;
	public UISprite			Splash;
	
	void Start() {
		// The editor-placed x is the resting position, so it must be read before the row is moved
		// off-screen.
		_finishXMove		= transform.localPosition.x;
		_startXMove			= Side == SideE.Left ? - Screen.width : Screen.width;
		transform.localPosition	= new Vector3(_startXMove, 
													 transform.localPosition.y,
													 transform.localPosition.z);
		
		// The splash starts just past one edge of the background and ends at the mirrored x. For
		// example, a background scale of 200 and a splash scale of 40 give 120, which becomes -120
		// on the Right side.
		_startXSplash		= (Background.transform.localScale.x + Splash.transform.localScale.x) / 2.0f;
		_startXSplash		*= (Side == SideE.Right) ? -1 : 1;
		_finishXSplash		= - _startXSplash;
		
		Splash.transform.localPosition		= new Vector3(_startXSplash, 
															  Splash.transform.localPosition.y,
															  Splash.transform.localPosition.z);
	}
	
	// Update is called once per frame
	void Update() {
		if (!IsStarted) {
			return;
		}
		
		// The slide phase and the splash phase each take half of AnimationDuration.
		_moveTime = _splashTime = AnimationDuration / 2.0f;
		
		// _timer does not advance until the accumulated delay reaches Delay.
		if (Delay > 0) {
			_delayTimer += Time.deltaTime;
			if (_delayTimer < Delay) {
				return;
			}
		}
		
		
		_timer += Time.deltaTime;
		float t		= 0.0f;
		float maxT	= 0.0f;
		float x		= 0.0f;
		
		Vector3 newPos = transform.localPosition;
		
		//	Управляет плавным появлением записи на свое место
		if (_timer <= _moveTime) {
			t			= _timer / _moveTime;
			// Progress t is scaled to the curve's last key time, so a curve of any length spans
			// the phase. For example, with the last key at 2 and t = 0.25, the curve is evaluated
			// at 0.5.
			Keyframe lastKey = MoveXAnimation[MoveXAnimation.length - 1];
			maxT = lastKey.time;
			x			= MoveXAnimation.Evaluate(Mathf.Clamp(t * maxT, 0.0f, maxT));
			newPos = Vector3.Lerp(new Vector3(_startXMove, 
											   newPos.y,
											   newPos.z),
										new Vector3(_finishXMove, 
											   newPos.y,
											   newPos.z)
										, x);;
			transform.localPosition = newPos;
		}
		else {
			//	Управляет плавным смещением блика
			
			newPos = new Vector3(_finishXMove, 
												   newPos.y,
												   newPos.z);

			// After the duration ends, t exceeds 1, but Mathf.Lerp clamps it, so the splash stays
			// at its finish x.
			t		= (_timer - _moveTime) / _splashTime;
			transform.localPosition = newPos;
			Vector3 splashPos = Splash.transform.localPosition;
			
			splashPos.x		= Mathf.Lerp(_startXSplash, _finishXSplash, t);
			
			Splash.transform.localPosition	= splashPos;
		}
		
		//	Управляет изменением параметров
		t		= _timer / AnimationDuration;
		maxT	= ValueAnimation[ValueAnimation.length - 1].time;
		x	= ValueAnimation.Evaluate(Mathf.Clamp(t * maxT, 0.0f, maxT));
		// The value progress is clamped so that curve overshoot never reaches FormatAction.
		x	= Mathf.Clamp01(x);
		
		if (FormatAction != null) {
			FormatAction(Text, StartValue, FinishValue, NearestValue, x);
		}
		
		BroadcastMessage("AlignTexts");
		
		//	Воспроизводит звук
		if (!_wasSoundPlayed && _timer >= AnimationDuration / 2f) {
			SoundController.I.PlayGUISound("win_menu_stats", false);
			_wasSoundPlayed = true;
		}
	}
}
