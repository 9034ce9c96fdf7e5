/*
 * A turret building that, during an assault on its location, picks an attacking unit within its
 * radius each update, turns toward it and fires on a timer. SetExtData runs on init and on
 * construction and loads the level data: it arms the reload timer, builds the displayed unit, sets
 * the initial direction and parses the shot sounds. A TurelEvent is sent whenever the turret gains
 * or loses a target.
 */
using Assets.Plugins.Common;
using Assets.Plugins.GameModel;
using Assets.Plugins.TimeEvents;
using Evolution.GameModel.Assaults;
using Evolution.Protocols.Locations;
using ServerData;
using static ServerData.Building;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using Random = UnityEngine.Random;

namespace Evolution.GameModel {
	class ModelBuildingTurel : ModelBuilding {
		public ModelBuildingTurel(BuilderController builder, System.Collections.Generic.IEnumerable<BuildingOnLocation> data) : base(BuildingType.Turel, builder, data) {}

		protected override void OnInit() {
			SetExtData();
		}

		void SetExtData() {
			ExtCurrentLevel = CurrentLevel == null ? null : CurrentLevel.Building.Meta as Turel;
			ExtNextLevel = NextLevel == null ? null : NextLevel.Building.Meta as Turel;
			if (ExtCurrentLevel != null) {
				ReloadShot();
				if (ExtCurrentLevel.Unit != null) {
					Unit = new ModelUnit(1, 1, new UnitInGroup(ModelGame.I.ServerData, ExtCurrentLevel.Unit.Id, 1, 1, UnitInGroup.TypeE.Ordinary, false, 1, false), ArenaSideE.Right, false);
				}
				else {
					Unit = null;
				}

				SetInitAngle();
				// Comma-separated sound names with empty entries dropped and each name trimmed.
				// For example, "a, b,," becomes ["a","b"].
				SoundShot = ExtCurrentLevel.SoundShot.Split(new []{','}, System.StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < SoundShot.Length; ++i) {
					SoundShot[i] = SoundShot[i].Trim();
				}
			}
		}

		/// <summary>
		/// Keeps the current target while it is inside Radius and still alive. Otherwise it picks,
		/// among the living units in range, the one whose track owner's spawn point is nearest to
		/// the turret, keeping the first on ties. Direction always points at the chosen unit.
		/// </summary>
		void CheckTarget() {
			Vector2 pos = new Vector2(ZoneCoord.Item1, ZoneCoord.Item2);
			bool shotStateBuffer = Target != null;
			if (Target != null) {
				Vector2 targetCoord = Target.GetCoordPos() - pos;
				float distance = targetCoord.magnitude;
				targetCoord.Normalize();
				Direction = targetCoord;
				if (distance > Radius || Target.Life == 0) {
					Target = null;
				}
			}
			if (Target == null) {
				float resDist = -1f;
				foreach (var unit in Assault.Units) {
					var unitCoord = unit.GetCoordPos() - pos;
					var unitDistance = unitCoord.magnitude;
					if (unitDistance <= Radius && unit.Life > 0) {
						var len = new Vector2(unit.Track.Owner.Spawn.Item1, unit.Track.Owner.Spawn.Item2);
						float newResDist = Vector2.Distance(pos, len);
						if (resDist > newResDist || resDist == -1) {
							resDist = newResDist;
							unitCoord.Normalize();
							Direction = unitCoord;
							Target = unit;
						}
					}
				}
			}

			if (shotStateBuffer != (Target != null)) {
				CommandsStreams.Main.OnNext(new TurelEvent(this, Protocols.Locations.TurelEvent.EventTypeE.ShotState, null));
			}
		}

		/// <summary>
		/// Converts the interval from milliseconds to seconds. For example, 1500 gives 1.5.
		/// </summary>
		void ReloadShot() {
			_shotTime = ShotInterval/1000f;
		}

		void SetInitAngle() {
			if (ExtCurrentLevel != null) {
				// InitAngle is in degrees around the z axis. For example, 90 turns (1,0) into
				// (0,1).
				Quaternion rot = Quaternion.AngleAxis(InitAngle, Vector3.forward);
				Vector2 res = rot*new Vector2(1, 0);
				res.Normalize();
				Direction = res;
			}
		}

		LocationAssault Assault { get {
				return Location.Assault;
			} }
		protected override void OnConstructed() {
			SetExtData();
		}

		/// <summary>
		/// Starts at -1 so the turret never fires until ReloadShot arms it with level data.
		/// </summary>
		float _shotTime = -1;
		protected override void OnUpdate(float deltaTime) {
			// Outside an assault, or when the building is not Normal, the target is cleared and
			// the timer is frozen.
			if (Assault == null || State != ModelBuilding.StateE.Normal) {
				Target = null;
				return;
			}
			CheckTarget();
			if (_shotTime > 0) {
				_shotTime -= Time.deltaTime;
				// After a shot the timer is reset to the full interval, and any overshoot past
				// zero is discarded.
				if(_shotTime <= 0) {
					Shot();
					ReloadShot();
				}
			}
		}

		public override void OnSetFocus(bool value) {
			SetInitAngle();
		}

		public Turel ExtCurrentLevel { get; private set; }
		public Turel ExtNextLevel { get; private set; }

		public int DPS { get { return ExtCurrentLevel.Dps; } }
		public int Radius { get { return ExtCurrentLevel.Radius; } }
		public int ShotInterval { get { return ExtCurrentLevel.ShotInterval; } }
		public int UiReloadChance { get { return ExtCurrentLevel.UiReloadChance;} }
		public string[] SoundShot { get; private set; }

		/// <summary>
		/// At the highest level, where there is no next level, this falls back to the current DPS.
		/// </summary>
		public int NextDPS { get { return ExtNextLevel == null ? DPS : ExtNextLevel.Dps; } }
		
		public void Shot() {
			if (Target != null) {
				// Damage per shot is DPS multiplied by the interval in seconds. For example, a DPS
				// of 20 with 1500 ms deals 30. When Damage returns true, a new target is chosen at
				// once.
				if (Target.Damage(DPS*ShotInterval/1000f, false)) {
					CheckTarget();
				}
			}
		}

		public bool ShotState { get { return Target != null; } }
		public Assaulter Target { get; private set; }
		public Vector2 Direction { get; private set; }
		public ModelUnit Unit { get; private set; }
	}
}
