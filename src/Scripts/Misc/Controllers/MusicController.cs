/*
 * Plays themed background music with crossfades on an AudioSource that it adds to its own object,
 * which persists across scene loads. Each Play*Track call goes through PlayTrack. PlayTrack picks
 * a clip name, taking it from a precached clip or from a random pick that avoids the previous
 * name, and ChangeTrack then starts a fade-out. Update drives the rest: it fades out, unloads the
 * old clip, starts the next one, fades in, and picks another clip of the same theme when a track
 * ends. Location assault events switch between boss and gameplay music.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Evolution.Protocols.Locations;
using Yarx;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class MusicController : UnityEngine.MonoBehaviour
{
	public enum MusicTheme
	{
		GamePlay,
		Fight,
		Boss,
		MainMenu,
		Runner,
		End
	}
	
	public const string VolumeVarName = "music_volume";
	public bool UseBackgroundLoader = true;
	
	public string[] FightTracks; //!< Боевые треки
	public string[] GameplayTracks; //!< Игровые треки
	public string[] BossTracks; //!< Босcовые треки
	public string[] MainMenuTracks;
	public string[] RunnerTracks;
	public string BattleLevelName;
	public float FadeSpeed = 1.0f;

	public bool DisableMusic { get; set; }

	private UnityEngine.AudioSource _musicSource; //!< Источник
	private string _nextTrackName = string.Empty;
	private bool _fadeOut;
	private bool _fadeIn;
	private UnityEngine.AudioClip _currentTrack;
	private UnityEngine.AudioClip _preloadTrack;
	private bool _mustReload;
	private CompositeDisposable _subscriptions;
	private bool _pause;

	/// <summary>
	/// Starts as End, which no Play method uses, so the first PlayTrack call for any theme is never
	/// skipped as a repeat.
	/// </summary>
	private MusicTheme _currentTheme = MusicTheme.End;
	private Dictionary<MusicTheme, UnityEngine.AudioClip> _precacheTrack = new Dictionary<MusicTheme, UnityEngine.AudioClip>();

	private float _volume = 1.0f;
	
	/// <summary>
	/// Set in Start and cleared in OnDestroy.
	/// </summary>
	internal static MusicController I { get; private set; }

	public float Volume
	{
		get
		{
			return _volume;
		}
		set
		{
			// Clamped to 0–1, so setting 1.5 stores 1.0. The setter writes to the AudioSource, so
			// it needs Start to have run first.
			_volume = UnityEngine.Mathf.Clamp(value, 0.0f, 1.0f);
			_musicSource.volume = _volume;
		}
	}

	private void Start()
	{
		I = this;
		
		UnityEngine.Object.DontDestroyOnLoad(gameObject);
		
		_musicSource = gameObject.AddComponent<UnityEngine.AudioSource>();
		
		_musicSource.playOnAwake = false;
		
		_musicSource.bypassEffects = true;
		
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<LocationAssaultEvent>(OnLocationAssaultEvent));
		
		// Pushes the stored volume into the newly created source.
		Volume = _volume;
	}

	private void OnDestroy()
	{
		if (_musicSource != null)
		{
			_musicSource.Stop();
			_musicSource.clip = null;
		}
		_musicSource = null;
		
		if (_currentTrack != null)
		{
			UnityEngine.Resources.UnloadAsset(_currentTrack);
			_currentTrack = null;
		}

		_subscriptions.Dispose();
		I = null;
	}

	private void Update()
	{
		if (DisableMusic)
		{
			// Stopped every frame while music is disabled; the fade flags are left as they are.
			_musicSource.Stop();
			return;
		}
		
		if (_fadeOut)
		{
			if (_musicSource.volume > 0.01f)
			{
				// Dividing by timeScale cancels the scaling of deltaTime, so the fade runs at
				// real-time speed. For example, 0.016 at timeScale 0.5 gives a step of 0.032. At
				// timeScale 0, deltaTime is 0 and the fade does not advance.
				_musicSource.volume -= (UnityEngine.Time.deltaTime / (UnityEngine.Time.timeScale > 0 ? UnityEngine.Time.timeScale : 1)) * FadeSpeed;
			}
			else
			{
				_musicSource.Stop();
				_musicSource.volume = 0;
				if (_currentTrack != null)
				{
					_musicSource.clip = null;
					UnityEngine.Resources.UnloadAsset(_currentTrack);
					_currentTrack = null;
				}
				// Without the background loader, the next clip is loaded by name at this point,
				// once the fade-out has finished.
				if (!UseBackgroundLoader)
				{
					_fadeOut = false;
					_currentTrack = (UnityEngine.AudioClip)Utils.LoadResource("music/" + _nextTrackName);
					_musicSource.clip = _currentTrack;
					_musicSource.Play();
					_fadeIn = true;
				}
				else if (_preloadTrack != null && _preloadTrack.isReadyToPlay)
				{
					_fadeOut = false;
					_currentTrack = _preloadTrack;
					_preloadTrack = null;
					_musicSource.clip = _currentTrack;
					_musicSource.Play();
					_fadeIn = true;
				}
			}
		}
		if (_fadeIn)
		{
			if (_musicSource.volume < _volume)
			{
				_musicSource.volume += (UnityEngine.Time.deltaTime / (UnityEngine.Time.timeScale > 0 ? UnityEngine.Time.timeScale : 1)) * FadeSpeed;
			}
			else
			{
				_fadeIn = false;
				// Snapped to the target because the last step can overshoot it.
				_musicSource.volume = _volume;
			}
		}

		// Detects that a track ended by itself: nothing is playing, a name is set and no fade is
		// running. Stop clears the name, so a stopped controller does not restart.
		if (!_mustReload && !_musicSource.isPlaying && _nextTrackName != string.Empty && !_fadeIn && !_fadeOut)
        {
			_mustReload = true;
		}

		if (_mustReload)
		{
			_mustReload = false;
			// Passes true so that PlayTrack does not skip a replay of the theme that is already
			// current.
			switch (_currentTheme)
			{
				case MusicTheme.GamePlay:
					PlayGameplayTrack(true);
					break;
				case MusicTheme.Fight:
					PlayFightTrack(true);
					break;
				case MusicTheme.Boss:
					PlayBossTrack(true);
					break;
				case MusicTheme.MainMenu:
					PlayMainMenuTrack(true);
					break;
				case MusicTheme.Runner:
					PlayRunnerTrack(true);
					break;
			}
		}
		
	}
	
	internal void PlayBaseAssaultTrack()
	{
		// A base assault uses the boss theme.
		PlayBossTrack();
	}

	public void PlayBossTrack(bool nextTrack = false)
	{
		PlayTrack(MusicTheme.Boss, nextTrack);
	}

	public void PlayGameplayTrack(bool nextTrack = false)
	{
		PlayTrack(MusicTheme.GamePlay, nextTrack);
	}
	
	public void PlayFightTrack(bool nextTrack = false)
	{
		PlayTrack(MusicTheme.Fight, nextTrack);
	}
	
	public void PlayRunnerTrack(bool nextTrack = false)
	{
		PlayTrack(MusicTheme.Runner, nextTrack);
	}
	
	private void ChangeTrack(UnityEngine.AudioClip clip)
	{
		_fadeOut = true;
		// Cancels any fade-in so that it does not work against the new fade-out.
		_fadeIn = false;
		// A precached clip is used as it is. Otherwise the clip is loaded now when the background
		// loader is on, or at the end of the fade-out when it is off.
		if (clip != null)
		{
			_preloadTrack = clip;
		}
		else if (UseBackgroundLoader)
		{
			_preloadTrack = (UnityEngine.AudioClip)Utils.LoadResource("music/" + _nextTrackName);
		}
	}

	public void Stop()
	{
		_fadeOut = true;
		_nextTrackName = string.Empty;
	}

	private void OnLocationAssaultEvent(LocationAssaultEvent msg)
	{
		// AttackStarted switches to boss music and AttackStopped to gameplay music; other event
		// types are ignored.
		if (msg.EventType == LocationAssaultEvent.EventTypeE.AttackStarted)
		{
			PlayBaseAssaultTrack();
		}
		else if (msg.EventType == LocationAssaultEvent.EventTypeE.AttackStopped)
		{
			PlayGameplayTrack();
		}
	}

	public bool Pause 
	{
		get
		{
			return _pause;
		}
		set
		{
			// Pausing mutes through Volume, which also zeroes the stored volume. Unpausing reloads
			// the saved volume. _pause is assigned first so that the !_pause check in
			// RestoreSettings passes.
			if (_pause != value)
			{
				_pause = value;
				if (value)
				{
					Volume = 0.0f;
				}
				else
				{
					RestoreSettings();
				}
			}
		}
	}

	public bool IsPaused 
	{
		get
		{
			return _pause;
		}
	}

	public void PlayMainMenuTrack(bool nextTrack = false)
	{
		PlayTrack(MusicTheme.MainMenu, nextTrack);
	}

	public void PrecacheTrack(MusicTheme theme)
	{
		UnityEngine.AudioClip clip;
		_precacheTrack.TryGetValue(theme, out clip);
		// Keeps at most one cached clip per theme and caches nothing without the background
		// loader.
		if (clip != null || !UseBackgroundLoader)
		{
			return;
		}
		// The name is chosen against the pending name, so it tends to differ from the track that
		// is about to play.
		string track = GetTrackName(theme, _nextTrackName);
		if (track != string.Empty)
		{
			clip = (UnityEngine.AudioClip)Utils.LoadResource("music/" + track);
		}
		else
		{
			clip = null;
		}
		if (clip != null)
		{
			_precacheTrack.Add(theme, clip);
		}
	}

	private UnityEngine.AudioClip GetPrecacheTrack(MusicTheme theme)
	{
		UnityEngine.AudioClip clip;
		if (_precacheTrack.TryGetValue(theme, out clip))
		{
			// Removed on read, so each precached clip is used only once.
			_precacheTrack.Remove(theme);
			return clip;
		}
		return null;
	}
	
	public void SaveSettings()
	{
		// While paused the volume is 0, so it is not saved.
		if (!_pause)
		{
			ModelGame.I.Values.Set(VolumeVarName, Volume);
		}
	}

	public void RestoreSettings()
	{
		if (!_pause)
		{
			// Defaults to 1.0 when no value is stored.
			Volume = ModelGame.I.Values.Get(VolumeVarName, 1.0f);
		}
	}

	#region Private & Internal Functions
	
	private string GetTrackName(MusicTheme theme, string prev)
	{
		string[] tracks = null;
		switch (theme)
		{
		case MusicTheme.GamePlay:
		{
			tracks = GameplayTracks;
			break;
		}
		case MusicTheme.Fight:
		{
			tracks = FightTracks;
			break;
		}
		case MusicTheme.Boss:
		{
			tracks = BossTracks;
			break;
		}
		case MusicTheme.MainMenu:
		{
			tracks = MainMenuTracks;
			break;
		}
		case MusicTheme.Runner:
		{
			tracks = RunnerTracks;
			break;
		}
		}
		if (tracks.Length > 0)
		{
			if (tracks.Length > 1)
			{
				// A previous name that is not in the list gives -1, which never matches. On a
				// clash the index moves down one, or up one at index 0. With 3 tracks and previous
				// index 0, a roll of 0 becomes 1. With previous index 2, a roll of 2 becomes 1.
				var prevIndex = prev != string.Empty ? Utils.IndexOf<string>(tracks, prev) : -1;
				var index = UnityEngine.Random.Range(0, tracks.Length);
				if (prevIndex == index)
				{
					if ((index - 1) >= 0) 
					{
						index -= 1;
					}
					else if ((index + 1) < tracks.Length) 
					{
						index += 1;
					}
				}

				return tracks[index];
			}

			// A theme with one track always repeats it.
			return tracks[0];
		}
		
		UnityEngine.Debug.LogWarning("music tracks for theme=" + theme + " not found");
		return string.Empty;
	}

	private void PlayTrack(MusicTheme theme, bool nextTrack)
	{
		if (DisableMusic) return;
		// Repeated calls for the current theme are ignored unless nextTrack asks for a new track.
		if (_currentTheme == theme && !nextTrack) return;
		
		_currentTheme = theme;
		
		var precacheClip = GetPrecacheTrack(theme);
		if (precacheClip != null)
		{
			// The name is taken from the cached clip so that the next random pick avoids it.
			_nextTrackName = precacheClip.name;
		}
		else
		{
			_nextTrackName = GetTrackName(theme, _nextTrackName);
		}

		ChangeTrack(precacheClip);
	}

	#endregion

}
