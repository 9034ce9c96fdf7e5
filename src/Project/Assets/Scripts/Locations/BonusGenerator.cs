/*
 * Places collectible bonuses on location tiles, tracks them and expires them. BonusGenItem counts
 * time for one generation point and asks BonusGenerator to spread a randomly drawn bonus over
 * named zones. BonusGenerator picks free tiles in one of three ways: a square around a center,
 * zone mask targets, or one fixed drop position. It creates ModelBonus objects, registered in a
 * list and in a coordinate map that marks tiles as taken, and splits a total amount across them.
 * Its Update ticks lifetimes, then collects expired auto-take bonuses and removes the rest,
 * publishing LocationBonusEvent for removals, collections and spawned drops.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Plugins.TiledLocation;
using Evolution.Protocols.Locations;
using System;
using Evolution.Protocols.Game;

namespace Evolution.GameModel
{
	/// <summary>
	/// Serves one generation point: _cooldown adds up frame time, and once it passes the point's
	/// Cooldown one bonus entry is spread over the point's zones.
	/// </summary>
	internal class BonusGenItem
	{
		readonly BonusGenerator _generator;
		readonly ServerData.ResourceGenPoint _data;
		float _cooldown;
		
		public BonusGenItem(BonusGenerator generator, ServerData.ResourceGenPoint data)
		{
			_generator = generator;
			_data = data;
			_cooldown = 0;
		}
		
		public void GenerateBonuses()
		{
			// Draws a single entry from the point's bonus list; an empty result skips this round
			// entirely.
			var chances = ServerDataExtensions.GetRandomElements(_data.Bonus, 1, null);
			if (chances.Count == 0) return;
            var bonus = chances[0];
			var options = new BonusGenerator.Options();
            options.TotalAmount = bonus.Count;
			// The integer Random.Range excludes its upper bound, so the +1 makes Max inclusive:
			// Min 2 and Max 4 yield 2, 3 or 4 bonuses.
			options.Count = UnityEngine.Random.Range(_data.Min, _data.Max + 1);
			options.LifeTime = _data.LifeTime;
			_generator.GenerateZone(bonus.Item, options, _data.Zones);
		}
		
		public void Update(float deltaTime)
		{
			_cooldown += deltaTime;
			
			// The first generation happens only after a full cooldown. Resetting to zero drops
			// leftover time: with Cooldown 5 and steps of 0.4, it fires at 5.2 and then counts
			// again from 0.
			if(_cooldown > _data.Cooldown)
			{
				GenerateBonuses();
				_cooldown = 0;
			}
		}
	}
	
	internal class BonusGenerator
	{
		/// <summary>
		/// _bonuses and _bonusMap must change together (NewBonus, DeleteBonus, Restart). The map's
		/// presence of a key is what CheckZone treats as an occupied tile, and Tuple keys compare
		/// by value.
		/// </summary>
		readonly List<ModelBonus> _bonuses = new List<ModelBonus>();
		
		readonly Dictionary<Tuple<int, int>, ModelBonus> _bonusMap = new Dictionary<Tuple<int, int>, ModelBonus>(); 
		
		internal readonly ModelLocation Location;
		
		public BonusGenerator(ModelLocation location)
		{
			Location = location;
		}
		
		bool ContainsBonus(ModelBonus bonus, List<MaskData> zones)
		{
			foreach(var zone in zones)
			{
				if(bonus.ZoneName == zone.Name)
				{
					return true;
				}
			}
			return false;
		}
		
		ModelBonus GetBonus(Tuple<int, int> coord)
		{
			ModelBonus bonus;
			if (_bonusMap.TryGetValue(coord, out bonus))
			{
				return bonus;
			}
			return null;
		}
		
		bool CheckZone(Tuple<int, int> coord)
		{
			return GetBonus(coord) == null;
		}
		
		bool IsValidTileIndex(MaskData zone, string zoneName, int index)
		{
			return index < zone.targets.Count && index > 0 && CheckZone(zone.targets[index]);
		}
		
		/// <summary>
		/// Scans the (2r+1)² square row by row, starting at tileIndex and wrapping to 0, and
		/// returns the first coordinate with no bonus, or null. With radius 1, index 0 is (-1,-1),
		/// index 4 is the center and index 5 is (0,+1) relative to center. CheckZone is the only
		/// test applied to each cell.
		/// </summary>
		Tuple<int, int> DetectTileRadial(Tuple<int, int> center, int radius, int tileIndex)
		{
			int side = radius * 2 + 1;
			for (int i = tileIndex; i < side * side; ++i)
			{
				int tileX = (i / (side)) - radius;
				int tileY = (i % (side)) - radius;
				var temp = new Tuple<int, int>(tileX + center.Item1, tileY + center.Item2);
				if (CheckZone(temp))
				{
					return temp;
				}
			}
			for (int i = 0; i < tileIndex; ++i)
			{
				int tileX = (i / (side)) - radius;
				int tileY = (i % (side)) - radius;
				var temp = new Tuple<int, int>(tileX + center.Item1, tileY + center.Item2);
				if (CheckZone(temp))
				{
					return temp;
				}
			}
			return null;
		} 

		Tuple<int, int> DetectTileRadialRandom(Tuple<int, int> center, int radius)
		{
			int side = radius * 2 + 1;
			return DetectTileRadial(center, radius, UnityEngine.Random.Range(0, side * side));
		}
		
		/// <summary>
		/// Searches outward from the clamped start, alternating sides. With 5 targets and start 3,
		/// the loop bound is max(3,2)=3 and the order is 3, 2, 4, 1, then 0 (index 5 is skipped).
		/// It returns -1 when every target is taken.
		/// </summary>
		int DetectTileZone(MaskData zone, int tileIndex)
		{
			tileIndex = Mathf.Clamp(tileIndex, 0, zone.targets.Count - 1);
			for (int i = 0; i < Mathf.Max(tileIndex, zone.targets.Count - tileIndex); ++i)
			{
				int indexLeft = tileIndex + i;
				if (indexLeft < zone.targets.Count && CheckZone(zone.targets[indexLeft]))
				{
					return indexLeft;
				}
				int indexRight = tileIndex - i - 1;
				if (indexRight >= 0 && CheckZone(zone.targets[indexRight]))
				{
					return indexRight;
				}
			}
			return -1;
		}

		int DetectTileZoneRandom(MaskData zone)
		{
			return DetectTileZone(zone, UnityEngine.Random.Range(0, zone.targets.Count));
		}
		
		MaskData FindZoneMaskByName(string zoneName)
		{
			var masks = Location.ZonesMasks;
			string maskName = zoneName.Trim();
			return masks.Find(delegate(MaskData mask) {
				return mask.Name == maskName;
			});
		}

		/// <summary>
		/// The indexer assignment replaces any bonus already mapped at the same coordinate, while
		/// the list keeps both.
		/// </summary>
		ModelBonus NewBonus(ServerData.Item item, float lifeTime, int amount, bool autoTake, ZonePoint zonePoint)
		{
			var bonus = new ModelBonus(this, item, lifeTime, amount, autoTake, zonePoint);
			_bonuses.Add(bonus);
			_bonusMap[zonePoint.Coord] = bonus;
			return bonus;
		}
		
		internal ModelBonus NewBonus(ServerData.Item item, float lifeTime, int amount, bool autoTake, string zoneName, int tileIndex, Tuple<int, int> coord)
		{
			var zonePoint = new ZonePoint();
			zonePoint.ZoneName = zoneName;
			zonePoint.TileIndex = tileIndex;
			zonePoint.Coord = coord;
			return NewBonus(item, lifeTime, amount, autoTake, zonePoint);
		}

		void DeleteBonus(ModelBonus bonus)
		{
			_bonuses.Remove(bonus);
			_bonusMap.Remove(bonus.Coord);
		}
		
		internal void Restart()
		{
			_bonuses.Clear();
			_bonusMap.Clear();
		}
		
		/// <summary>
		/// Radial and drop points keep the default ZoneName, TileIndex -1 and coordinate (-1,-1)
		/// markers for zone fields; only they set DropCenter.
		/// </summary>
		public class ZonePoint
		{
			public Tuple<int, int> DropCenter;
			
			public string ZoneName = string.Empty;
			public int TileIndex = -1;
			public Tuple<int, int> Coord = new Tuple<int, int>(-1, -1);
		}
		
		public class Options
		{
			public float ChunkAmountRandom;
			public int Count = 1;
			
			public float LifeTime;
			public float LifeTimeIndexK;
			
			public bool AutoTake;
			public int TotalAmount = 1;
		}
		
		/// <summary>
		/// Each bonus except the last gets totalLeft/stepsLeft, scaled by a random factor within
		/// ±randomRange and clamped to [1, max(totalLeft-stepsLeft, 1)]; the last takes the
		/// remainder. For total 10, three bonuses and no randomness, the shares are 3, 4 and 3. For
		/// total 2, they are 1, 1 and 0, because the loop returns once nothing is left.
		/// </summary>
		public void DistributeAmount(List<ModelBonus> bonuses, int totalAmount, float randomRange)
		{
			if (totalAmount == 0)
			{
				return;
			}
			int totalLeft = totalAmount;
			for (int i = 0; i < bonuses.Count; ++i)
			{
				if (totalLeft <= 0)
				{
					return;
				}
				int amount = totalLeft;
				int stepsLeft = bonuses.Count - i;
				if (stepsLeft > 1)
				{
					float randomMul = (randomRange <= 0) ? 1 : UnityEngine.Random.Range(1.0f - randomRange, 1.0f + randomRange);
					amount = Mathf.Clamp(Mathf.RoundToInt(randomMul * totalLeft / stepsLeft), 1, Mathf.Max(totalLeft - stepsLeft, 1));
				}
				totalLeft -= amount;
				bonuses[i].AddAmount(amount);
			}
		} 
		
		/// <summary>
		/// Each bonus is registered as soon as it is made, so later getZonePoint calls see its tile
		/// as taken. The first null point ends the loop with a warning, so fewer than Count bonuses
		/// may be returned. Amounts start at 0 until DistributeAmount runs.
		/// </summary>
		public List<ModelBonus> Generate(ServerData.Item item, Options options, Func<int, ZonePoint> getZonePoint)
		{
			var generatedBonuses = new List<ModelBonus>();
			
			for (int i = 0; i < options.Count; ++i)
			{
				ZonePoint zonePoint = getZonePoint(i);
				if (zonePoint == null)
				{
					Debug.LogWarning("free bonus zone not found");
					break;
				}
				
				var bonus = NewBonus(item, options.LifeTime + i * options.LifeTimeIndexK, 0, options.AutoTake, zonePoint);
				
				generatedBonuses.Add(bonus);
			}
			
			DistributeAmount(generatedBonuses, options.TotalAmount, options.ChunkAmountRandom);
			
			return generatedBonuses;
		}
		
		public List<ModelBonus> GenerateRadial(ServerData.Item item, Options options, Tuple<int, int> center, int radius)
		{			
			return Generate(item, options, delegate(int index){ 
				ZonePoint zonePoint = new ZonePoint();
				zonePoint.Coord = DetectTileRadialRandom(center, radius); 
				zonePoint.DropCenter = center;
				if(zonePoint.Coord == null)
				{
					zonePoint = null;
				}
				return zonePoint;
			});
		}
		
		public List<ModelBonus> GenerateZone(ServerData.Item item, Options options, string[] zoneNames)
		{
			var zones = new List<MaskData>();
			foreach(var zone in zoneNames)
			{
				var mask = FindZoneMaskByName(zone);
				if(mask != null) zones.Add(mask);
			}
			if (zones.Count == 0)
			{
				return new List<ModelBonus>();
			}
			
			return Generate(item, options, delegate(int index){ 
				                 
				int zoneIndex = -1; 
				int tileIndex = -1;
				do {
					zoneIndex = UnityEngine.Random.Range(0, zones.Count);
					tileIndex = DetectTileZoneRandom(zones[zoneIndex]);
					if (tileIndex == -1)
					{
						// The list is local to this call but shared by every delegate invocation,
						// so a zone found full is never tried again for later bonuses.
						zones.RemoveAt(zoneIndex);
					}
				} while (tileIndex == -1 && zones.Count > 0);
				
				if (tileIndex == -1)
				{
					return null;
				}
				
				var zonePoint = new ZonePoint();
				zonePoint.ZoneName = zones[zoneIndex].Name;
				zonePoint.TileIndex = tileIndex;
				zonePoint.Coord = zones[zoneIndex].targets[tileIndex];
				
				return zonePoint;
			});
		}
		
		public List<ModelBonus> GenerateZone(ServerData.Item item, Options options, string zoneNames)
		{			
			string[] zoneNameList = zoneNames.Split(new Char[] {','}, StringSplitOptions.RemoveEmptyEntries); 
			return GenerateZone(item, options, zoneNameList);
		}

		/// <summary>
		/// Only the first invocation can succeed, because afterwards pos holds the new bonus. With
		/// Count above 1, the loop stops with a warning after the first bonus.
		/// </summary>
		public ModelBonus Drop(ServerData.Item item, Options options, Tuple<int, int> pos, Tuple<int, int> center)
		{
			var gen = Generate(item, options, delegate(int index){ 
				if (!CheckZone(pos))
				{
					return null;
				}
				var zonePoint = new ZonePoint();
				zonePoint.Coord = pos;
				zonePoint.DropCenter = center;
				return zonePoint;
			});		

			return gen.Count > 0 ? gen[0] : null;
		}
		
		public enum DropTypeE:int
		{
			AutoTake = 0,
			LifeLimited
		}
		
		/// <summary>
		/// For each item and amount pair: with no coordinate, the item goes straight to the player;
		/// already owned technologies and documents are skipped; reputation goes to AddBonus. Any
		/// other item is dropped one radius away in one of eight directions, then anywhere in the
		/// square around coord. If neither works, it is handed to the player. All placed bonuses go
		/// out in a single Added event.
		/// </summary>
		public void SpawnDrop(Tuple<ServerData.Item, int>[] drop, Tuple<int, int> coord, DropTypeE type)
		{
            if (drop == null)
                return;

            var bonuses = new List<ModelBonus>();
			var dirs = new Tuple<int, int>[] { Tuple.Create(1, 0), Tuple.Create(1, 1), Tuple.Create(0, 1), Tuple.Create(-1, 0),
                Tuple.Create(-1, -1), Tuple.Create(0, -1), Tuple.Create(-1, 1), Tuple.Create(1, -1) };
            var random = UnityEngine.Random.Range(0, 8);
			int iterationCounter = 0;
			
			int radius = ModelGame.I.ServerData.SettingsBattle.DropRadius;
			
            foreach (var d in drop)
            {
                if (coord == null)
                {
                    ModelGame.I.Player.AddDrop(d.Item1, d.Item2, UnitExpChanged.ReasonE.Unknown);
                    continue;
                }
                
                if ((d.Item1.Type == ServerData.Item.TypeE.Technology || d.Item1.Type == ServerData.Item.TypeE.Document)
                    && ModelGame.I.Warehouse.GetUniqueItemById(d.Item1.Id) != null)
                    continue;

                if (d.Item1.Type == ServerData.Item.TypeE.Reputation)
                {
                    ModelGame.I.Player.AddBonus(d.Item1, d.Item2);
                    continue;
                }
                
                var options = new Options() { TotalAmount = d.Item2, Count = 1 };

                switch (type)
                {
                    case DropTypeE.AutoTake:
                        options.AutoTake = true;
                        options.LifeTime = ModelGame.I.ServerData.SettingsBattle.DropAutotakeTime * 0.001f;
                        break;
                    case DropTypeE.LifeLimited:
                        options.AutoTake = false;
                        options.LifeTime = ModelGame.I.ServerData.Settings.DropLifeTime + ModelGame.I.ServerData.Settings.DropLifeCritTime;
                        break;
                }

				ModelBonus b = null;
				// iterationCounter is never reset between items, so eight direction tries are
				// shared by the whole call. If the first item uses three, the next item starts
				// from the fourth direction, and once all eight are spent, later items skip
				// straight to GenerateRadial.
				while(iterationCounter < dirs.Length)
				{
					int dirIndex = (random + iterationCounter) % dirs.Length;
					iterationCounter ++;
					var dir = Tuple.Create(dirs[dirIndex].Item1 * radius + coord.Item1, dirs[dirIndex].Item2 * radius + coord.Item2);
	                b = Drop(d.Item1, options, dir, coord);   
                    if (b != null)
                    {
                        bonuses.Add(b);
                        break;
                    }
				}
                if (b == null)
                {
                    var rnds = GenerateRadial(d.Item1, options, coord, radius);
                    if (rnds.Count == 0)
                        ModelGame.I.Player.AddDrop(d.Item1, d.Item2, UnitExpChanged.ReasonE.ExpAddedFromFight);
                    else
                        bonuses.AddRange(rnds);
                }
            }

            CommandsStreams.Main.OnNext(
                new LocationBonusEvent(Location, bonuses.ToArray(), LocationBonusEvent.EventTypeE.Added));
		}
		
		/// <summary>
		/// Lifetimes tick only when a GUI exists, no modal or dialog is open, the game is in Normal
		/// state and the puzzle screen is not shown. Expired bonuses are handled in a second pass
		/// because CollectBonus and RemoveBonus change _bonuses, which the foreach is enumerating.
		/// </summary>
		public void Update(float deltaTime)
		{
			GUIController gui = GUIController.I;
			bool checkLifeTime = gui != null && !gui.IsModalVisible && !gui.IsDialogVisible
			                     && ModelGame.I.State == ModelGame.StateE.Normal
			                     && gui.CurrentGUI != GUIType.PuzzleGame;
			
			List<ModelBonus> notAlive = null;
			foreach(var b in _bonuses)
			{
				if (checkLifeTime && !b.SpendLifeTime(deltaTime))
				{
					if (notAlive == null)
					{
						notAlive = new List<ModelBonus>();
					}
					notAlive.Add(b);
				}
			}
			if (notAlive != null)
			{
				foreach(var b in notAlive)
				{
					if (b.AutoTake)
					{
						CollectBonus(b);
					}
					else
					{
						RemoveBonus(b);
					}
				}
			}
		}
		
		public List<ModelBonus> Bonuses { get { return _bonuses; } }
		
		public void RemoveBonus(ModelBonus bonus)
		{
			DeleteBonus(bonus);
			CommandsStreams.Main.OnNext(new LocationBonusEvent(Location, bonus, LocationBonusEvent.EventTypeE.Removed));
		}

		/// <summary>
		/// Link is tested with Unity's object truth check, which also fails for a destroyed
		/// transform. With a live link and an active top panel, the item is passed to CollectItem
		/// with the link's position instead of being added to the player here.
		/// </summary>
		public void CollectBonus(ModelBonus bonus)
		{
			if (bonus.Link && TopPanelController.I && TopPanelController.I.gameObject.activeInHierarchy)
			{
				var resItem = new TopPanelController.ResData();
				resItem.Item = bonus.Item;
				resItem.Amount = bonus.Amount;
				TopPanelController.I.CollectItem(resItem, bonus.Link.position);
				
			}
			else 
			{
                ModelGame.I.Player.AddDrop(bonus.Item, bonus.Amount, UnitExpChanged.ReasonE.ExpAddedFromDrop);
			}
			DeleteBonus(bonus);
			CommandsStreams.Main.OnNext(new LocationBonusEvent(Location, bonus, LocationBonusEvent.EventTypeE.Collected));
			
		}
	}
	
	internal class ModelBonus
	{
		float _lifeTime;
		int _amount;
		bool _autoTake;
		public readonly BonusGenerator.ZonePoint ZonePoint;
		public readonly BonusGenerator Generator;
		public readonly ServerData.Item Item;

		public ModelBonus(BonusGenerator generator, ServerData.Item item, float lifeTime, int amount, bool autoTake, BonusGenerator.ZonePoint zonePoint)
		{
			Generator = generator;
			Item = item;
			_lifeTime = lifeTime;
			_amount = amount;
			_autoTake = autoTake;
			ZonePoint = zonePoint;
			Link = null;
		}
		
		public bool AutoTake
		{
			get
			{
				return _autoTake;
			}
			set
			{
				_autoTake = value;
			}
		}
		
		public string ZoneName { get { return ZonePoint.ZoneName; } }
		public int TileIndex { get { return ZonePoint.TileIndex; } }
		public Tuple<int, int> Coord { get { return ZonePoint.Coord; } }
		
		/// <summary>
		/// A lifetime of exactly -1 means it never expires and is not decremented. A countdown that
		/// lands exactly on -1 is moved to -1.001 so it is not mistaken for that marker: 0.5 minus
		/// 1.5 gives -1.001 and returns false.
		/// </summary>
		public bool SpendLifeTime(float deltaTime)
		{
			if (_lifeTime == -1f)
			{
				return true;
			}
			_lifeTime -= deltaTime;
			if (_lifeTime == -1f)
			{
				_lifeTime = -1.001f;
			}
			return _lifeTime > 0f;
		}
		
		public float LifeTime
		{
			get
			{
				return _lifeTime;
			}
			set
			{
				_lifeTime = value;
			}
		}
		
		public void AddAmount(int plus)
		{
			_amount += plus;
		}
		
		public int Amount { get { return _amount; } }
		
		public Transform Link { get; set; }
	}
}
