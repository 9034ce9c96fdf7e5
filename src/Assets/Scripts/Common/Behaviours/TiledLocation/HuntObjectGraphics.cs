using System;
using System.Collections.Generic;
using pumpkin.display;
using UnityEngine;
using Yarx.Subjects;

namespace Assets.Plugins.TiledLocation
{
	/// <summary>
	/// The look of a walking location bot: a swf clip (MovieClipBehaviour) showing the symbol of its state and direction
	/// ("idle_ne", "walk_sw", ...), on the holder transform that it moves over the location map.
	/// TurnOnChan switches the renderers of all bots (off while the globe is shown over the location).
	/// </summary>
	public class HuntObjectGraphics
	{
		public enum Direction
		{
			NE,
			NW,
			SE,
			SW,
		}

		public enum State
		{
			Idle,
			Walk,
		}

		/// <summary>Whether the bots' renderers are on.</summary>
		public static readonly UnityBehavior<bool> TurnOnChan = new UnityBehavior<bool>(true);

		public static void LoadTextures()
		{
			TurnOnChan.OnNext(true);
		}

		public static void UnloadTextures()
		{
			TurnOnChan.OnNext(false);
		}

		/// <summary>How many bot graphics use each swf file.</summary>
		private static readonly Dictionary<string, int> _swfUsers = new Dictionary<string, int>();

		public static int GetSwfUsers(string swfPath)
		{
			int count;
			return swfPath != null && _swfUsers.TryGetValue(swfPath, out count) ? count : 0;
		}

		/// <summary>Forgets the swf use counts (the swf cache is dropped with them).</summary>
		public static void ClearCounters()
		{
			_swfUsers.Clear();
		}

		private static void CountUser(string swfPath, int delta)
		{
			if (string.IsNullOrEmpty(swfPath))
			{
				return;
			}
			int count = GetSwfUsers(swfPath) + delta;
			if (count > 0)
			{
				_swfUsers[swfPath] = count;
			}
			else
			{
				_swfUsers.Remove(swfPath);
			}
		}

		private MovieClipBehaviour _swf;
		private Transform _holder;
		private State _state;
		private Direction _direction;

		public HuntObjectGraphics(MovieClipBehaviour swf, Transform holder, Direction direction)
		{
			_swf = swf;
			_holder = holder;
			SetDefaults(direction);
		}

		private string _swfPath;

		/// <summary>The swf file of the bot.</summary>
		public string SwfPath
		{
			get { return _swfPath; }
			set
			{
				if (_swfPath == value)
				{
					return;
				}
				CountUser(_swfPath, -1);
				_swfPath = value;
				CountUser(_swfPath, 1);
			}
		}

		/// <summary>Where in its animation (0..1) the clip starts, so that a group does not step in time.</summary>
		public float AnimFrameOffset { get; set; }

		public State CurrentState { get { return _state; } }
		public Direction CurrentDirection { get { return _direction; } }

		public void SetDefaults(Direction direction)
		{
			_state = State.Idle;
			_direction = direction;
			AnimFrameOffset = 0f;
		}

		public static string SymbolName(State state, Direction direction)
		{
			return (state == State.Walk ? "walk_" : "idle_") + direction.ToString().ToLowerInvariant();
		}

		public void SetState(State state, Direction direction)
		{
			_state = state;
			_direction = direction;
			var clip = Show(SymbolName(state, direction));
			if (clip != null)
			{
				clip.gotoAndPlay(1 + Mathf.FloorToInt(AnimFrameOffset*clip.getTotalFrames()));
			}
		}

		/// <summary>The bot has no walking animation (its walk clip has no frames to play).</summary>
		public bool IsEmptyWalking()
		{
			return IsEmpty(SymbolName(State.Walk, _direction));
		}

		public bool IsEmptyIdle()
		{
			return IsEmpty(SymbolName(State.Idle, _direction));
		}

		private bool IsEmpty(string symbol)
		{
			if (string.IsNullOrEmpty(SwfPath))
			{
				return true;
			}
			var clip = new MovieClip(SwfPath + ":" + symbol);
			return clip.getTotalFrames() < 1;
		}

		private MovieClip Show(string symbol)
		{
			if (_swf == null || string.IsNullOrEmpty(SwfPath))
			{
				return null;
			}
			_swf.swf = SwfPath;
			_swf.symbolName = symbol;
			_swf.Awake();
			return _swf.movieClip;
		}

		/// <summary>The bot's place on the location map (viewport units).</summary>
		public Vector2 GetSpriteCoordinates()
		{
			return _holder == null ? Vector2.zero : (Vector2)_holder.localPosition;
		}

		public void SetSpriteCoordinates(Vector2 pos)
		{
			if (_holder == null)
			{
				return;
			}
			_holder.localPosition = new Vector3(pos.x, pos.y, _holder.localPosition.z);
		}

		public void Destroy()
		{
			if (_swf != null && _swf.movieClip != null)
			{
				_swf.movieClip.stopAll();
			}
			SwfPath = null;
			_swf = null;
			_holder = null;
		}
	}
}
