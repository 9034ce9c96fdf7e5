/*
 * Act, called each frame, runs the bot: on the first call with graphics it places the bot, then
 * alternates a random idle wait with walks along the Pathfinder's path. _position is the only
 * position kept; the graphics are moved to match it through SetPosition, and are turned through
 * UpdateView only when the state or direction changes. Placement, the countdown and walking all
 * pause while EnableWalking is off or there are no graphics.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Plugins.TiledLocation
{
	/// <summary>
	/// A bot walking about its zone of the location map: it stands (Idle) a while, then walks the Pathfinder's path to a
	/// random tile of its mask at Speed viewport units a second, turning its graphics to the way it goes.
	/// Without walking it stays where it was put.
	/// </summary>
	public class BotModel
	{
		private const float MinIdleTime = 2f;
		private const float MaxIdleTime = 6f;

		private readonly MaskSpaceModel _space;
		/// <summary>
		/// Filled in place by Pathfinder.GetPath; _pathIndex is the next tile to reach.
		/// </summary>
		private readonly List<Tuple<int, int>> _path = new List<Tuple<int, int>>();
		private int _pathIndex;
		private Vector2 _position;
		/// <summary>
		/// The position is read from the graphics once, on the first Act that has graphics, since
		/// graphics are added after construction.
		/// </summary>
		private bool _placed;
		private float _idleTime;
		private HuntObjectGraphics.Direction _direction;

		public BotModel(MaskSpaceModel space, Pathfinder pathfinder, HuntObjectGraphics.Direction direction)
		{
			_space = space;
			PathfinderLink = pathfinder;
			GraphicsHolderLink = new List<HuntObjectGraphics>();
			_direction = direction;
			Speed = 24f;
			EnableWalking = true;
			EnableIdle = true;
			State = HuntObjectGraphics.State.Idle;
		}

		public Pathfinder PathfinderLink { get; private set; }
		public List<HuntObjectGraphics> GraphicsHolderLink { get; private set; }

		/// <summary>Viewport units a second.</summary>
		public float Speed { get; set; }
		public bool EnableWalking { get; set; }
		public bool EnableIdle { get; set; }
		public HuntObjectGraphics.State State { get; set; }
		public HuntObjectGraphics.Direction Direction { get { return _direction; } }

		/// <summary>The tile the bot stands on.</summary>
		public Tuple<int, int> Tile { get { return _space.ViewportToTile(_position); } }

		public void UpdateView()
		{
			foreach (var g in GraphicsHolderLink)
			{
				g.SetState(State, _direction);
			}
		}

		public void Act(float deltaTime)
		{
			if (!EnableWalking || GraphicsHolderLink.Count == 0)
			{
				return;
			}
			if (!_placed)
			{
				Place();
			}

			// With EnableIdle off, Place sets no wait, so _idleTime is still 0 and the bot starts
			// walking on its first frame.
			if (State == HuntObjectGraphics.State.Idle)
			{
				_idleTime -= deltaTime;
				if (_idleTime <= 0f)
				{
					StartWalk();
				}
				return;
			}

			// Example: Speed 24 and deltaTime 0.5 give a step of 12. If the next tile is 5 away,
			// the bot reaches it with 7 left and goes on toward the following tile in the same
			// frame.
			float step = Speed*deltaTime;
			while (step > 0f && _pathIndex < _path.Count)
			{
				Vector2 target = _space.TileToViewport(_path[_pathIndex]);
				Vector2 delta = target - _position;
				float dist = delta.magnitude;
				// A zero distance keeps the current direction.
				if (dist > 0f)
				{
					Turn(delta);
				}
				if (dist <= step)
				{
					_position = target;
					step -= dist;
					_pathIndex++;
				}
				else
				{
					_position += delta/dist*step;
					step = 0f;
				}
			}
			SetPosition();

			if (_pathIndex >= _path.Count)
			{
				if (EnableIdle)
				{
					GoIdle();
				}
				else
				{
					StartWalk();
				}
			}
		}

		private void Place()
		{
			_placed = true;
			_position = GraphicsHolderLink[0].GetSpriteCoordinates();
			var mask = PathfinderLink.MaskData;
			// A bot off its mask is moved to the mask's center; with an empty mask, where the
			// center is null, it stays where it is.
			if (!mask.GetTile(_space.ViewportToTile(_position)))
			{
				var center = mask.GetCenter();
				if (center != null)
				{
					_position = _space.TileToViewport(center);
					SetPosition();
				}
			}
			if (EnableIdle)
			{
				GoIdle();
			}
		}

		private void GoIdle()
		{
			_idleTime = UnityEngine.Random.Range(MinIdleTime, MaxIdleTime);
			if (State != HuntObjectGraphics.State.Idle)
			{
				State = HuntObjectGraphics.State.Idle;
				UpdateView();
			}
		}

		private void StartWalk()
		{
			var mask = PathfinderLink.MaskData;
			var from = _space.ViewportToTile(_position);
			var to = mask.GetRandomTile();
			_path.Clear();
			_pathIndex = 0;
			if (to != null && mask.GetTile(from))
			{
				PathfinderLink.GetPath(_path, from, to);
			}
			// No path, for example when the bot stands off the mask, means a new idle wait, even
			// with EnableIdle off.
			if (_path.Count == 0)
			{
				GoIdle();
				return;
			}
			State = HuntObjectGraphics.State.Walk;
			UpdateView();
		}

		private void Turn(Vector2 delta)
		{
			HuntObjectGraphics.Direction dir;
			// Zero counts as positive, so a move straight down, delta (0,-3), faces SE, and a move
			// straight up faces NE.
			if (delta.x >= 0f)
			{
				dir = delta.y >= 0f ? HuntObjectGraphics.Direction.NE : HuntObjectGraphics.Direction.SE;
			}
			else
			{
				dir = delta.y >= 0f ? HuntObjectGraphics.Direction.NW : HuntObjectGraphics.Direction.SW;
			}
			// Turning only on a change matters because UpdateView restarts the clip through
			// SetState.
			if (dir != _direction)
			{
				_direction = dir;
				UpdateView();
			}
		}

		private void SetPosition()
		{
			foreach (var g in GraphicsHolderLink)
			{
				g.SetSpriteCoordinates(_position);
			}
		}
	}
}
