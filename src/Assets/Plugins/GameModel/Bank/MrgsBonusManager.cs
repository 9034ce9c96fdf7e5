using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace Assets.Plugins.GameModel.Bank
{
	// The bonuses the publisher's service (MRGS) grants (e.g. for a promotion): the device sends them as JSON
	// (a list, or a "bonuses" list, of { "id", "item", "count" }); each is given once, in the normal game
	// state: the item goes to the warehouse, the service is told it was received, and its id is kept in the
	// save so that it is never given twice.
	internal class MrgsBonusManager
	{
		private const string NamedValueTaken = "MrgsBonusesTaken";
		private const char Separator = ';';

		private readonly List<string> _taken = new List<string>();
		private readonly List<Tuple<string, int, int>> _pending = new List<Tuple<string, int, int>>();

		internal void GetDataFromNamedValues()
		{
			_taken.Clear();
			var text = ModelGame.I.Values.Get(NamedValueTaken, string.Empty);
			_taken.AddRange(text.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries));
		}

		internal void ProcessJson(string jsonText)
		{
			var json = JsonUtils.Deserialize(jsonText);
			var list = json as List<object>;
			var dict = json as Dictionary<string, object>;
			if (list == null && dict != null)
				list = JsonUtils.GetList(dict, "bonuses");
			if (list == null)
				return;

			foreach (var entry in list)
			{
				var bonus = entry as Dictionary<string, object>;
				if (bonus == null)
					continue;
				var id = JsonUtils.JsonGetString("id", bonus, string.Empty);
				if (id.Length == 0 || _taken.Contains(id) || _pending.Exists(x => x.Item1 == id))
					continue;
				_pending.Add(Tuple.Create(id, JsonUtils.JsonGetInt("item", bonus, 0), JsonUtils.JsonGetInt("count", bonus, 0)));
			}
		}

		internal void Update()
		{
			if (_pending.Count == 0)
				return;

			foreach (var bonus in _pending.ToArray())
			{
				_pending.Remove(bonus);
				global::ServerData.Item item;
				if (ModelGame.I.ServerData.Items.TryGetValue(bonus.Item2, out item) && bonus.Item3 > 0)
				{
					ModelGame.I.Warehouse.AddItem(item, bonus.Item3);
					GUIController.I.ShowItemPopup(item, bonus.Item3, ModelGame.I.Warehouse.GetTotalCount(item), false);
				}
				_taken.Add(bonus.Item1);
				UnityApi.UnityBonusesFromMRGSReceived(bonus.Item1);
			}
			ModelGame.I.Values.Set(NamedValueTaken, string.Join(Separator.ToString(), _taken.ToArray()));
		}
	}
}
