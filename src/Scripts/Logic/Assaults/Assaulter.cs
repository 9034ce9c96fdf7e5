/*
 * Moves one assault unit along a track of integer tile points and keeps track of its life. The
 * owning LocationAssault calls Update every frame. While Moving, the unit advances segment by
 * segment at the bot's speed. On passing the last point it stops and hands itself to the
 * OnCompleteTarget handler reached through its track's owners, and that handler's result tells the
 * caller to kill it. Damage and TapDamage lower Life and, at zero, ask the owner to kill the unit,
 * while SetTrack unregisters the unit from its previous track before registering it with the new
 * one.
 */
using System;
using System.Linq;

using UnityEngine;

using Yarx;
using Yarx.Collections;

using Evolution;
using Evolution.GameModel;
using Evolution.GameModel.Assaults;
using Assets.Plugins.TiledLocation;



namespace Evolution.GameModel.Assaults
{
    public class Assaulter : IDisposable
    {
        // constructor

		public Assaulter(LocationAssault owner, ServerData.AssaultBot bot, Track track)
		{
            Owner = owner;
			Bot = new UnitBot(bot);
			
            // SetTrack also puts the unit at the track's first point and registers it with that
            // track.
            SetTrack(track);

            State = StateE.Idle;
            Life = bot.Life;

			SetPos(0);
		}

        /// <summary>
        /// Detaches the unit by unregistering it from its current track; nothing else is released.
        /// </summary>
        public void Dispose()
        {
            SetTrack(null);
        }

        // update

        public bool Update(float deltaTime)
		{
            // Returns true only on the frame the unit passes the end of its track and the
            // completion handler returns true; idle units never move. Example: Pos 0.8 on a
            // segment of length 1, speed 2, delta 0.2 gives Pos 1.2, so the loop moves to the next
            // segment with Pos 0.2.
            if (State == Assaulter.StateE.Moving)
			{
				Pos += deltaTime * Bot.Speed;

				// Looping lets one large step cross several segments. The Distance == 0 test also
				// steps over zero-length segments when Pos has not grown, for example on a zero
				// delta.
				while (Pos > Distance || Distance == 0f)
				{
					float overflow = Pos - Distance;

                    if (NextPos())
                    {
                        Pos = overflow;
                    }
					else
					{
						// No further segment: clamp to the final point and stop, so later updates
						// leave the unit where it is.
						Pos = Distance;
						Stop();
                        return Track.Owner.Owner.OnCompleteTarget(this);
					}
				}
			}

            return false;
		}

        // internal coud

        private void SetPos(int index)
        {
            // Places the unit at the start of the segment from point index to index + 1 and resets
            // progress to zero; coordinates stay zero where those points do not exist.
            CoordIndex = index;

            Coord = Vector2.zero;
            Coord2 = new Tuple<int, int>(0, 0);

            Target = Vector2.zero;
            Target2 = new Tuple<int, int>(0, 0);

            Pos = 0f;

            if (CoordIndex < Track.Points.Count)
            {
                Coord = GetCoord(CoordIndex);
                Coord2 = Track.Points[CoordIndex];
            }

            if (CoordIndex + 1 < Track.Points.Count)
            {
                Target = GetCoord(CoordIndex + 1);
                Target2 = Track.Points[CoordIndex + 1];
            }

            // Direction is normalised so that Coord + Direction * Pos lies Pos units along the
            // segment.
            Vector3 d = Target - Coord;
            Distance = d.magnitude;
            d.Normalize();
            Direction = d;
        }

        private bool NextPos()
        {
            // Advances only while the following segment has an end point: with four points,
            // indices 0 and 1 advance, and index 2 is the last segment.
            if (CoordIndex + 2 < Track.Points.Count)
            {
                SetPos(CoordIndex + 1);
                return true;
            }

            return false;
        }

        public Vector2 GetCoord(int index)
        {
            return new Vector2(Track.Points[index].Item1, Track.Points[index].Item2);
        }

        public Vector2 GetCoordPos()
        {
            // Interpolated position on the current segment, from Coord at Pos 0 to Target at Pos
            // == Distance.
            return Coord + Direction * Pos;
        }

        public Tuple<int, int> GetCoordPos2()
        {
            Vector2 v = GetCoordPos();
            // Nearest whole tile to the interpolated position.
            return new Tuple<int, int>(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));
        }

        public void SetTrack(Track value)
        {
            // Unregistering first keeps the old track from still listing a unit that now follows
            // another track.
            if (Track != null)
            {
                Track.UnregUnit(this);
            }

            Track = value;

            if (Track != null)
            {
                // Switching tracks restarts the unit at the new track's first point.
                SetPos(0);
            }

            if (Track != null)
            {
                Track.RegUnit(this);
            }
        }

        // properties

        public Track Track { get; private set; }

        public int CoordIndex { get; private set; }
        public Vector2 Coord { get; private set; }
        public Tuple<int, int> Coord2 { get; private set; }

        public Vector2 Target { get; private set; }
        public Tuple<int, int> Target2 { get; private set; }

        public Vector2 Direction { get; private set; }
        public float Distance { get; private set; }

        public float Pos { get; set; }
        /// <summary>
        /// Fraction of the current segment covered, from 0 to 1 while Pos stays within Distance;
        /// zero-length segments report 0 instead of dividing by zero.
        /// </summary>
        public float PosAlpha
        {
            get
            {
                return Distance == 0f ? 0f : Pos / Distance;
            }
        }

        public Tuple<int, int> CurrentCoord2
        {
            get
            {
                // Interpolates the integer tile coordinates and truncates toward zero: from (2,5)
                // to (4,5) at alpha 0.75 gives 2 + 2 * 0.75 = 3.5, so (3,5).
                return Tuple.Create<int, int>
				(
					(int)(Coord2.Item1 + (Target2.Item1 - Coord2.Item1) * PosAlpha),
					(int)(Coord2.Item2 + (Target2.Item2 - Coord2.Item2) * PosAlpha)
				);
            }
        }

		public void Go(int coord = 0)
		{
			// A call while already moving is ignored; otherwise the unit restarts from the first
			// point, whatever coord is passed.
			if (State == StateE.Moving) return;

			SetPos(0);
			State = StateE.Moving;
		}

		public void Stop()
		{
			State = StateE.Idle;
		}

        //-------------------------------------------------------------------------------------------------------------
        public bool Damage(float value, bool isManual)
        {
            // Only a living unit takes damage. The result is true only for the hit that brings
            // Life to zero, so later hits on a dead unit return false and trigger no second kill.
            if (Life > 0f)
            {
                Life -= value;
                if (Life <= 0f)
                {
                    Life = 0f;
                    // Tap hits report KillUnitsTap and all other damage reports DeadUnits;
                    // KillUnit also removes the unit from the owner's Units list.
                    Owner.KillUnit(this, isManual ? Protocols.Locations.LocationAssaultEvent.EventTypeE.KillUnitsTap : Protocols.Locations.LocationAssaultEvent.EventTypeE.DeadUnits);
                    return true;
                }
            }

            return false;
        }

        public int TapDamage()
        {
            // Random.Range with int arguments excludes the maximum, so MinTapDamage 5 and
            // MaxTapDamage 10 yield 5 to 9.
            int dmg = UnityEngine.Random.Range(Owner.Settings.MinTapDamage, Owner.Settings.MaxTapDamage);
            if (dmg > 0)
            {
                if (Life > 0f)
                {
                    int dm = ModelGame.I.Baffs.TapDamagePercentAdd;
                    if (dm > 0)
                    {
                        dmg = Utils.AddPercent(dmg, dm);
                    }
                    Damage(dmg, true);
                    // Returns the full rolled amount even when it exceeds the remaining life; 0
                    // means the roll was not above zero or the unit was already dead.
                    return dmg;
                }
            }

            return 0;
        }
        
        public LocationAssault Owner { get; private set; }
        public UnitBot Bot { get; private set; }
        public StateE State { get; private set; }

        public void SetLife(float value)
        {
            Life = value;
        }

        public float Life { get; private set; }
        public float Life01
        {
            get
            {
                // Current life as a fraction of the bot's starting life, which is 1 at spawn.
                return Life / Bot.Life;
            }
        }


        //-------------------------------------------------------------------------------------------------------------

        public class UnitBot
        {
            /// <summary>
            /// Read-only view over the server bot data. Without Bot details, the animation list is
            /// empty, AnimSpeed is 100 and the monster and dominator flags are false.
            /// </summary>
            public UnitBot(ServerData.AssaultBot data)
            {
                _data = data;

                // Animation names are comma separated and then trimmed, so "a, b" becomes "a" and
                // "b".
                _swfList = data.Bot != null ? data.Bot.LocAnimName.Split(',') : new string[] { };
                for (int a = 0; a < _swfList.Length; ++a)
                {
                    _swfList[a] = _swfList[a].Trim();
                }
            }

            public int Level { get { return _data.Level; } }
            public int Life { get { return _data.Life; } }
            public int Weight { get { return _data.Weight; } }
            public float Speed { get { return _data.Speed; } }
            public ServerData.Bonus Drop { get { return _data.Drop; } }

            public int AnimSpeed { get { return _data.Bot != null ? _data.Bot.LocAnimSpeed : 100; } }
            public string[] SwfList { get { return _swfList; } }

            public bool IsMonster { get { return _data.Bot == null ? false : _data.Bot.IsMonster; } }
            public bool IsDominator { get { return _data.Bot == null ? false : _data.Bot.IsDominator; } }
            public bool IsBoss { get { return false; } }

            private ServerData.AssaultBot _data;
            private string[] _swfList;
        }

        public enum StateE
        {
			Idle,
            Moving
        }

        public enum KillReasonE
        {
			Death,
            Tap,
            Turret
        }
    }
}
