using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Evolution.Battle;
using LocalServer = Evolution.Battle.LocalServer;
using Evolution.Protocols.BattleOut;
using Yarx;


public class SoundController : MonoBehaviour
{
	public const string VOLUME_VAR_NAME = "sound_volume";

	public const string BATTLE_AND_WEAPON_SOUNDS_PATH = "sounds/battle_and_weapons/";
	public const string GUI_SOUNDS_PATH = "sounds/gui/";
	public const string RUNNER_SOUNDS_PATH = "sounds/runner/";
	public const string MATCH3_SOUNDS_PATH = "sounds/match3/";

	/// <summary>
	/// End is only a loop bound for GetSoundTraits; it has no name array, so GetButtonSounds
	/// returns null for it.
	/// </summary>
	public enum ButtonSound { Default, ResourceSpent, ResourceNotEnough, Production, ButtonTapBot, End}

	/// <summary>
	/// Priority decides whether a button sound may cut off the GUI clip that is still early in
	/// playback: the new sound is dropped when its priority is lower than the current clip's.
	/// </summary>
	private class SoundTraits
	{
		private const int cDefPriority = 0;

		public readonly int Priority;

		public SoundTraits( int priority )
		{
			Priority = priority;
		}

		public static readonly SoundTraits cDefault = new SoundTraits( cDefPriority );
		public static readonly SoundTraits cButtonDefault = new SoundTraits( cDefPriority + 1 );
	}

	private enum SoundType
	{
		GUI = 1,
		Battle,
		Runner
	}

	/// <summary>
	/// Kinds not listed here get cButtonDefault (1). Default at -1 cannot interrupt any tracked GUI
	/// clip except another Default sound, while Production at 2 can interrupt all of them.
	/// </summary>
	private static readonly Dictionary<ButtonSound, SoundTraits> cButtonSoundTraits =
		new Dictionary<ButtonSound, SoundTraits>()
		{
			{ ButtonSound.Default, new SoundTraits( -1 ) },
			{ ButtonSound.Production, new SoundTraits( SoundTraits.cButtonDefault.Priority + 1 ) },
		};

	//Sounds that are not played from config
	private static readonly string[] MiscWeaponSounds = new string[]
	{
		"granata",
		"granata_throw",
		"grenade_freeze",
		"grenade_heal",
		"granata_osechka"
	};

	private static readonly string[] MiscBattleSounds = new string[]
	{
		"Bullet_Impact_1",
		"Bullet_Impact_2",
		"Bullet_Impact_Armour1",
		"Bullet_Impact_Armour2",
		"Bullet_Impact_Miss1",
		"Bullet_Impact_Miss2",
		"ChangeWeapon",    
		"EnemyLaser",
		"Melee_damage",
		"shield_appear",
		"shield_disappear",
		"stasis_shot",
	};

	/// <summary>
	/// Loaded into the GUI map when battle content is filled, and removed again by
	/// UnloadBattleSounds.
	/// </summary>
	private static readonly string[] MiscGuiBattleSounds = new string[]
	{
		"Error",
		"reload",
		"reload_bonus",
		"reload_fail",
		"ability_ready",
		"SniperOn",
	};

	private static readonly string[] MiscRunnerSounds = new string[]
	{
		"mg_robodog_hit_rock",
		"mg_robodog_jump",
		"mg_robodog_shot1",
		"mg_robodog_shot2",
		"mg_robodog_step1",
		"mg_robodog_step2",
		"mg_robodog_step3",
		"mg_robodog_step4",
		"mg_speed_loop",
		"mg_spider_hit",
		"mg_spider_jump",
		"mg_spider_steps_loop"
	};

	private static readonly string[] Match3Sounds = new string[]
	{
		"mg2_chips_fall",
		"mg2_collected_popup",
		"mg2_collected_valuable",
		"mg2_game_end",
		"mg2_item_collect",
		"mg2_item_collect_valueable",
		"mg2_item_fly",
		"mg2_match3",
		"mg2_ready",
		"mg2_select_chain",
		"mg2_select_first"
	};

	/// <summary>
	/// Name lists set on the component; PlayButtonSound picks one entry at random per press.
	/// </summary>
	public string[] ButtonSoundsDefault = new string[0];
	public string[] ButtonSoundsProduction = new string[0];
	public string[] ButtonSoundsResourceNotEnough = new string[0];
	public string[] ButtonSoundsResourceSpent = new string[0];
	public string[] ButtonSoundsTapBot = new string[0];
	/// <summary>
	/// Preloaded in Start, and also grows whenever GetAudioClipByName lazily loads a GUI clip, so
	/// UnloadGUISound covers lazily loaded clips too.
	/// </summary>
	public string[] GUISoundsNames = new string[0];

	/// <summary>
	/// Pooled sources that were started; each play appends its source, so one source can appear
	/// more than once. Update re-pitches them and StopRunnerSound removes them.
	/// </summary>
	private readonly List<AudioSource> _activeSources = new List<AudioSource>();
	/// <summary>
	/// Keyed by the whole requested name, which may be a comma-separated list; the value holds one
	/// clip per variant.
	/// </summary>
	private readonly Dictionary<string, List<AudioClip>> _battleMap = new Dictionary<string, List<AudioClip>>();
	private AudioSource _guiSoundSource;
	private AudioSource _match3AudioSource;
	private readonly Dictionary<string, AudioClip> _guiMap = new Dictionary<string, AudioClip>();
	private readonly Dictionary<string, List<AudioClip>> _runnerMap = new Dictionary<string, List<AudioClip>>();
	private readonly Dictionary<string, AudioClip> _match3Map = new Dictionary<string, AudioClip>();
	/// <summary>
	/// Pool shared by battle and runner playback; any source that is not playing is reused.
	/// </summary>
	private readonly List<AudioSource> _sourceBuffer = new List<AudioSource>();
	private CompositeDisposable _subscriptions;
	/// <summary>
	/// Last Time.timeScale seen by Update; a change triggers re-pitching.
	/// </summary>
	private float _timeScale = 1f;
	private float _volume = 1f; 

	public bool DisableSound { get; set; }
	internal float Volume
	{
		get { return _volume; }
		// Out-of-range values are clamped (1.5 becomes 1), and the value is pushed to NGUITools so
		// its sounds follow the same volume.
		set	{ _volume = Mathf.Clamp(value, 0f, 1f); NGUITools.soundVolume = _volume; }
	}

	internal static SoundController I { get; private set; }

	private void Start()
	{
		I = this;
		DontDestroyOnLoad(gameObject);

		_subscriptions = new CompositeDisposable();
		_subscriptions.Add( CommandsStreams.Main.Subscribe<ContentLoaded>( BattleContentLoaded ) );
		_subscriptions.Add( CommandsStreams.Main.Subscribe<GUIAfterSwitch>( OnGUIAfterSwitch ) );

		_guiSoundSource = gameObject.AddComponent<AudioSource>();
		_guiSoundSource.playOnAwake = false;
		_guiSoundSource.bypassEffects = true;

		_match3AudioSource = gameObject.AddComponent<AudioSource>(); 
		_match3AudioSource.playOnAwake = false;
		_match3AudioSource.bypassEffects = true;

		FillGUISoundList();

		// Reassigns the current value so the setter pushes it to NGUITools at startup.
		Volume = _volume;
	} 

	private void OnDestroy()
	{
		_subscriptions.Dispose();
		I = null;
	}

	/// <summary>
	/// Runs on every ContentLoaded message; FillBattleSoundList unloads the previous battle's clips
	/// first.
	/// </summary>
	private void BattleContentLoaded( ContentLoaded msg )
	{
		LocalServer.BattleData data = ModelGame.I.BattleData;
		FillBattleSoundList(data);
	}

	private void OnGUIAfterSwitch( GUIAfterSwitch msg )
	{
		switch ( msg.Next )
		{
			case GUIType.BuildingBase:
				PlayGUISound( "buildingsound_reactor" );
				break;
			case GUIType.BuildingBarraks:
				PlayGUISound( "buildingsound_kazarma" );
				break;
			case GUIType.BuildingPolygon:
				PlayGUISound( "buildingsound_kazarma" );
				break;
			case GUIType.BuildingEmbassy:
				PlayGUISound( "buildingsound_embassy" );
				break;
			case GUIType.BuildingTurel:
				PlayGUISound( "buildingsound_embassy" );
				break;
			case GUIType.BuildingMine:
				PlayGUISound( "buildingsound_shahta" );
				break;
			case GUIType.BuildingWorkshop:
				PlayGUISound( "buildingsound_arsenal" );
				break;
			case GUIType.BuildingAirport:
				PlayGUISound( "buildingsound_aerodrom" );
				break;
			case GUIType.BuildingZrk:
				PlayGUISound("buildingsound_ZRK");
				break;
			case GUIType.BuildingResourceStorage:
				PlayGUISound( "buildingsound_store" );
				break;
			case GUIType.BuildingLaboratory:
				// No lab sound plays when msg.Current is the tech window.
				if ( msg.Current != GUIType.TechWindow )
					PlayGUISound( "buildingsound_laba" );
				break;
			case GUIType.BuildingFactory:
				PlayGUISound( "buildingsound_workshop" );
				break;
			case GUIType.BuildBase:
				Evolution.GameModel.ModelBuilding b = ModelGame.I.CurrentShownBuilding;
				// An empty building slot gets the default button sound instead of the build sound.
				if ( b != null && b.IsNone )
					PlayButtonSound( ButtonSound.Default );
				else
					PlayGUISound( "buildingsound_build" );
				break;
		}
	}

	private void FillGUISoundList()
	{
		foreach (var name in GUISoundsNames)
		{
			AudioClip clip = (AudioClip)Utils.LoadResource(GUI_SOUNDS_PATH + name);
			// A missing clip is only logged; a later play request retries the load through
			// GetAudioClipByName.
			if ( clip == null )
			{
				Debug.LogWarning(String.Format("Sound '{0}' can't be found in path '{1}'", name, GUI_SOUNDS_PATH));
				continue;
			}
			_guiMap[name] = clip;
		}
	}

	/// <summary>
	/// Only names in GUISoundsNames are released; entries with a null clip are removed without
	/// unloading.
	/// </summary>
	private void UnloadGUISound()
	{
		foreach (var name in GUISoundsNames)
		{
			if (_guiMap.ContainsKey(name))
			{
				if (_guiMap[name] != null)
					Resources.UnloadAsset(_guiMap[name]);
				_guiMap.Remove(name);
			}
		}
	}

	/// <summary>
	/// With a source given, the shared GUI source is stopped when stopAll is set, then the clip
	/// plays on the given source. Without a source, stopAll replaces the shared GUI source's clip;
	/// otherwise the clip plays once at the origin via PlayClipAtPoint and loop is ignored. Returns
	/// null when sound is disabled or the clip cannot be found.
	/// </summary>
	public AudioClip PlayGUISound( AudioSource source, string soundName, bool stopAll = true, bool loop = false)
	{
		if (DisableSound)
			return null;
		AudioClip clip = GetAudioClipByName(GUI_SOUNDS_PATH, soundName, SoundType.GUI);
		if (clip != null)
		{
			if (source != null)
			{
				if (stopAll)
					_guiSoundSource.Stop();
				source.volume = Volume;
				source.clip = clip;
				source.loop = loop;
				source.Play();
			}
			else if (stopAll)
			{
				_guiSoundSource.volume = Volume;
				_guiSoundSource.clip = clip;
				_guiSoundSource.loop = loop;
				_guiSoundSource.Play();
			}
			else
				AudioSource.PlayClipAtPoint(clip, Vector3.zero, Volume);
			return clip;
		}
		return null;
	}


	public AudioClip PlayGUISound(string soundName, bool stopAll = true, bool loop = false)
	{
		return PlayGUISound(null, soundName, stopAll, loop);
	}

	public void PlayButtonSound(ButtonSound sound)
	{
		if (DisableSound)
			return;

		// Button sounds are suppressed while the game is loading.
		if (ModelGame.I.IsInLoadGame)
			return;

		string soundName = GetButtonSound(sound);
		if (soundName != String.Empty)
		{
			// The guard applies only while the current clip is within the first tenth of its
			// samples. For a 44100-sample clip at position 4000, 40000 < 44100 so the guard
			// applies; at 4500, 45000 is not less, and any button sound replaces it.
			if (_guiSoundSource.clip != null && _guiSoundSource.isPlaying &&
				_guiSoundSource.timeSamples * 10 < _guiSoundSource.clip.samples)
			{
				// The same clip in its first tenth is not restarted.
				if (soundName == _guiSoundSource.clip.name)
					return;

				var myTraits = GetButtonSoundTraits(sound);
				// Maps the playing clip's name back to the button kind whose array lists it; clips
				// not listed in any array get priority 0.
				var curTrait = GetSoundTraits(_guiSoundSource.clip.name);
				if (myTraits.Priority < curTrait.Priority)
					return;
			}

			AudioClip clip = GetAudioClipByName(GUI_SOUNDS_PATH, soundName, SoundType.GUI);
			if (clip != null)
			{
				_guiSoundSource.Stop();
				_guiSoundSource.clip = clip;
				_guiSoundSource.volume = Volume;
				_guiSoundSource.Play();
			}
		}
		else
			Debug.LogWarning("button sound of type " + sound + " is not found");
	}

	/// <summary>
	/// Collects sound names for each non-null unit: the SoundName skill of the first weapon, of the
	/// second weapon when it is a different non-null object, and the threat and death sounds. The
	/// set removes duplicates across units.
	/// </summary>
	void AddBattleSounds( List<LocalServer.UnitBattleData> units, ref HashSet<string> soundNames )
	{
		foreach ( LocalServer.UnitBattleData u in units )
		{
			if ( u == null ) continue;

			ServerData.Item w1 = u.Model.Weapon;
			ServerData.Item w2 = u.Model.SecondWeapon;
			
			ServerData.Skill snd = w1.GetSkillNT( "SoundName" );
			if ( snd != null && !string.IsNullOrEmpty( snd.Value ) )
				soundNames.Add( snd.Value );

			if ( w1 != w2 && w2 != null )
			{
				snd = w2.GetSkillNT( "SoundName" );
				if ( snd != null && !string.IsNullOrEmpty( snd.Value ) )
					soundNames.Add( snd.Value );
			}

			string ss = u.Model.ThreatSoundName;
			if ( !string.IsNullOrEmpty( ss ) )
				soundNames.Add( ss );

			string sd = u.Model.SoundOfDeath;
			if ( !string.IsNullOrEmpty( sd ) )
				soundNames.Add( sd );
		}
	}

	
	/// <summary>
	/// Cache-only lookup: unlike the other categories, no lazy load happens, so the sound plays
	/// only after FillMatch3SoundList.
	/// </summary>
	public AudioClip GetMatch3Clip(string soundName)
	{
		return !_match3Map.ContainsKey(soundName) 
			? null 
			: _match3Map[soundName];
	}


	public void PlayMatch3Sound(string soundName)
	{
		if (DisableSound)
			return;
		AudioClip clip = GetMatch3Clip(soundName);
		if (clip == null)
			return;
		_match3AudioSource.Stop();
		_match3AudioSource.volume = Volume;
		_match3AudioSource.clip = clip;
		_match3AudioSource.Play();
	}

	/// <summary>
	/// Returns false if unloading found a null entry or any clip failed to load; the clips that did
	/// load are still stored.
	/// </summary>
	public bool FillMatch3SoundList()
	{
		bool result = UnloadMatch3Sounds();
		foreach (var name in Match3Sounds)
		{
			string path = MATCH3_SOUNDS_PATH + name;
			var clip = (AudioClip)Resources.Load(path);
			if (clip == null)
				result = false;
			else
				_match3Map[name] = clip;
		}
		return result;
	}

	public bool UnloadMatch3Sounds()
	{
		var result = true;
		foreach (var soundClip in _match3Map.Values)
			if (soundClip != null)
				Resources.UnloadAsset(soundClip);
			else
				result = false;
		_match3Map.Clear();
		return result;
	}

	/// <summary>
	/// Preloads through GetAudioClipByName, which caches each clip in _runnerMap.
	/// </summary>
	public void FillRunnerSoundList()
	{
		UnloadRunnerSounds();
		foreach (string name in MiscRunnerSounds)
			GetAudioClipByName(RUNNER_SOUNDS_PATH, name, SoundType.Runner);
	}

	public void UnloadRunnerSounds()
	{
		foreach(List<AudioClip> clips in _runnerMap.Values)
		{
			if (clips == null)
				continue;
			foreach( var clip in clips )
				Resources.UnloadAsset( clip );
		}
		_runnerMap.Clear();
		// Destroys the game objects of every pooled source, including those used by battle sounds,
		// which stops them.
		foreach (AudioSource source in _sourceBuffer)
		{
			if (source != null)
				Destroy(source.gameObject);
		}
		_sourceBuffer.Clear();
		_activeSources.Clear();
	}

	/// <summary>
	/// Unloads first, then loads the GUI battle clips, the de-duplicated unit and misc weapon
	/// sounds, and finally the fixed battle sounds.
	/// </summary>
	private void FillBattleSoundList( LocalServer.BattleData data )
	{
		UnloadBattleSounds();

		foreach (string name in MiscGuiBattleSounds)
			GetAudioClipByName(GUI_SOUNDS_PATH, name, SoundType.GUI);

		var sounds = new HashSet<string>();
		
		AddBattleSounds( data.OpponentQueue, ref sounds );
		AddBattleSounds( data.PlayerQueue, ref sounds );
		
		foreach (string misc in MiscWeaponSounds)
			sounds.Add(misc);

		foreach( var soundName in sounds )
			GetAudioClipByName( BATTLE_AND_WEAPON_SOUNDS_PATH, soundName, SoundType.Battle );

		foreach (string name in MiscBattleSounds)
			GetAudioClipByName(BATTLE_AND_WEAPON_SOUNDS_PATH, name, SoundType.Battle);
	}


	public void UnloadBattleSounds()
	{
		foreach(List<AudioClip> clips in _battleMap.Values)
		{
			if (clips == null)
				continue;
			foreach (AudioClip clip in clips )
				Resources.UnloadAsset( clip );
		}
		_battleMap.Clear();
		// GUISoundsNames keeps these names, so a later UnloadGUISound skips them because they are
		// no longer in the map.
		foreach (string misc in MiscGuiBattleSounds)
		{
			if (_guiMap.ContainsKey(misc))
			{
				AudioClip miscClip = _guiMap[misc];
				Resources.UnloadAsset(miscClip);
				_guiMap.Remove(misc);
			}
		}
	}

	/// <summary>
	/// -1 gives normal pitch; otherwise pitch scales with time scale: 0 gives 0.3, 0.5 gives 0.65,
	/// 1 gives 1.0, and 2 gives 1.7.
	/// </summary>
	float CalcPitch()
	{
		return	_timeScale == -1
				? 1
				: 0.3f + 0.7f * _timeScale;
	}

	public void PlayRunnerSound(GameObject owner, Vector3 pos, bool loop, string soundName)
	{
		if (DisableSound)
			return;
		AudioClip sound = GetAudioClipByName( RUNNER_SOUNDS_PATH, soundName, SoundType.Runner);
		if (sound != null)
		{
			AudioSource source = null;
			// Drops destroyed sources, which compare equal to null in Unity, before looking for an
			// idle one.
			_sourceBuffer.RemoveAll(src => src == null);
			foreach (AudioSource src in _sourceBuffer)
			{
				if (!src.isPlaying)
				{
					source = src;
					break;
				}
			}
			if ( source == null )
			{
				source = Utils.NewGameObj(transform, "audio").AddComponent<AudioSource>();
				_sourceBuffer.Add(source);
			}
			// With an owner, pos is a local offset turned into world space, and the source is
			// reparented so it follows the owner; it stays under the owner after playback.
			if (owner)
			{
				pos = owner.transform.localToWorldMatrix.MultiplyPoint(pos);
				source.transform.parent = owner.transform;
			}

			source.transform.position = pos;
			_activeSources.Add(source);
			source.volume = Volume;
			source.pitch = CalcPitch();
			// Linear falloff from full volume at 1 unit to silence at 50.
			source.minDistance = 1.0f;
			source.rolloffMode = AudioRolloffMode.Linear;
			source.maxDistance = 50.0f;
			source.clip = sound;
			source.loop = loop;
			source.Play();
		}
	}

	/// <summary>
	/// Stops and removes every active source whose clip name matches. For multi-variant keys this
	/// must be the asset name of the chosen variant, not the comma-separated key. Destroyed entries
	/// are dropped too.
	/// </summary>
	public void StopRunnerSound(string soundName)
	{
		_activeSources.RemoveAll(item =>{
			if (item == null)
				return true;
			if (item.clip.name == soundName)
			{
				item.Stop();
				return true;
			}
			return false;
		});
	}

	/// <summary>
	/// Unlike runner playback, the source is not reparented, and the owner only converts pos from
	/// local to world space.
	/// </summary>
	private void PlayBattleSound( GameObject owner, Vector3 pos, string soundName, string path )
	{
		if ( DisableSound ) return;

		if ( owner )
			pos = owner.transform.localToWorldMatrix.MultiplyPoint( pos );

		AudioClip sound = GetAudioClipByName( path, soundName, SoundType.Battle );
		if ( sound != null )
		{
			AudioSource source = null;
			_sourceBuffer.RemoveAll( src => src == null );
			foreach ( AudioSource src in _sourceBuffer )
			{
				if ( !src.isPlaying )
				{
					source = src;
					break;
				}
			}
			if ( source == null )
			{
				source = Utils.NewGameObj( transform, "audio" ).AddComponent<AudioSource>();
				_sourceBuffer.Add( source );
			}
			source.transform.position = pos;
			_activeSources.Add( source );
			source.volume = Volume;
			source.pitch = CalcPitch();
			// A huge minimum distance keeps battle sounds at full volume wherever they play.
			source.minDistance = 65536.0f;
			source.clip = sound;
			source.Play();
		}
	}

	public void PlayWeaponSound( GameObject owner, string soundName )
	{
		PlayBattleSound( owner, Vector3.zero, soundName, BATTLE_AND_WEAPON_SOUNDS_PATH );
	}

	/// <summary>
	/// Plays the weapon's SoundName skill value; items without that skill play nothing.
	/// </summary>
	public void PlayWeaponSound( GameObject owner, ServerData.Item item )
	{
		if ( !item.IsHasSkill( "SoundName" ) )
			return;
		string snd = Utils.Find( item.Skills, x => x.SkillCode == "SoundName" ).Value;
		PlayWeaponSound( owner, snd );
	}

	public void PlayWeaponSound( Vector3 pos, string soundName )
	{
		PlayBattleSound( null, pos, soundName, BATTLE_AND_WEAPON_SOUNDS_PATH );
	}

	public void PlayWeaponSound( Vector3 pos, ServerData.Item item )
	{
		if ( !item.IsHasSkill( "SoundName" ) )
			return;
		string snd = Utils.Find( item.Skills, x => x.SkillCode == "SoundName" ).Value;
		PlayWeaponSound( pos, snd );
	}


	public void PlayBattleSound( GameObject owner, string soundName )
	{
		PlayBattleSound( owner, Vector3.zero, soundName, BATTLE_AND_WEAPON_SOUNDS_PATH );
	}

	/// <summary>
	/// On a cache miss, the name is split on commas and each trimmed part is loaded from path. For
	/// example, "shot_a, shot_b" loads path+"shot_a" and path+"shot_b". If none load, an error is
	/// logged and null is returned.
	/// </summary>
	private AudioClip GetAudioClipByName(string path, string soundName, SoundType soundType)
	{
		if (String.IsNullOrEmpty(soundName))
		{
			Debug.LogError("[FUCKUP I] " + path + soundName + "::" + soundType);
			return null;
		}
		switch (soundType)
		{
			case SoundType.Battle:
				if (_battleMap.ContainsKey(soundName))
					return Utils.GetRandom(_battleMap[soundName]);
				break;
			case SoundType.GUI:
				if (_guiMap.ContainsKey(soundName))
					return _guiMap[soundName];
				break;
			case SoundType.Runner:
				if (_runnerMap.ContainsKey(soundName))
					return Utils.GetRandom(_runnerMap[soundName]);
				break;
		}
		var soundNames = soundName.Split( new[]{','}, StringSplitOptions.RemoveEmptyEntries );
		var clips = new List<AudioClip>();
		foreach ( string n in soundNames )
		{
			var filepath = path + n.Trim();
			AudioClip clip = (AudioClip)Utils.LoadResource(filepath);
			if ( clip != null )
				clips.Add(clip);
		}

		if ( clips.Count == 0 )
		{
			Debug.LogError( "[FUCKUP II] " + path + soundName + "::" + soundType );
			return null;
		}

		switch (soundType)
		{
			// Battle and runner names store every variant under the full requested string, and
			// each call returns a random variant.
			case SoundType.Battle:
				_battleMap[soundName] = clips;
				return Utils.GetRandom(clips);

			case SoundType.GUI:
				// GUI names keep only the first clip and are appended to GUISoundsNames so
				// UnloadGUISound also releases them.
				Array.Resize(ref GUISoundsNames, GUISoundsNames.Length + 1);
				GUISoundsNames[GUISoundsNames.Length - 1] = soundName;
				_guiMap[soundName] = clips[0];
				break;

			case SoundType.Runner:
				_runnerMap[soundName] = clips;
				return Utils.GetRandom(clips);
		}
		return clips[0];
	}

	private string[] GetButtonSounds( ButtonSound sound )
	{
		string[] names = null;
		switch (sound)
		{
			case ButtonSound.Default:
				names = ButtonSoundsDefault;
				break;
			case ButtonSound.ResourceSpent:
				names = ButtonSoundsResourceSpent;
				break;
			case ButtonSound.Production:
				names = ButtonSoundsProduction;
				break;
			case ButtonSound.ResourceNotEnough:
				names = ButtonSoundsResourceNotEnough;
				break;
			case ButtonSound.ButtonTapBot:
				names = ButtonSoundsTapBot;
				break;
		}
		return names;
	}

	private string GetButtonSound( ButtonSound sound )
	{
		var soundNames = GetButtonSounds( sound );
		// An unset or empty array yields an empty string, which PlayButtonSound reports as a
		// warning. The integer Random.Range excludes its upper bound, so any index is valid.
		return	soundNames == null || soundNames.Length <= 0
				? string.Empty
				: soundNames[UnityEngine.Random.Range(0,soundNames.Length)];
	}

	private SoundTraits GetButtonSoundTraits( ButtonSound sound )
	{
		SoundTraits traits;
		if ( cButtonSoundTraits.TryGetValue( sound, out traits ) )
			return traits;
		return SoundTraits.cButtonDefault;
	}

	/// <summary>
	/// Checks kinds in enum order, and the first kind whose array contains the name decides the
	/// priority.
	/// </summary>
	private SoundTraits GetSoundTraits( string soundName )
	{
		for ( int i = 0; i < (int)ButtonSound.End; ++i )
		{
			var sound = (ButtonSound)i;
			var soundNames = GetButtonSounds( sound );
			if (soundNames == null)
				continue;
			if ( Utils.IndexOf(soundNames, item => item == soundName) != -1 )
				return GetButtonSoundTraits( sound );
		}
		return SoundTraits.cDefault;
	}

	private void Update()
	{
		// Pitch is recalculated only when the time scale actually changes; destroyed sources are
		// pruned at the same time.
		if (_timeScale != Time.timeScale)
		{
			_timeScale = Time.timeScale;
			_activeSources.RemoveAll(item =>{
				if (item == null)
					return true;
				item.pitch = CalcPitch();
				return false;
			});
		}
	}
}
