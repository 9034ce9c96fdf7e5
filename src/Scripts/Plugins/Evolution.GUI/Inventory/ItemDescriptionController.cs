/*
 * Fills a fixed set of ItemDescriptionLine rows with an item's skill titles and values.
 * ShowDescription lists the visible skills other than bonus damage and immunities in Order, packs
 * filled rows to the top, and prefixes immunity symbols to armor skills. SetInfo instead shows the
 * three GetSkills entries, damage, bullets and crit, with current and maximum upgrade values. Rows
 * without a skill are hidden.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Assets.Plugins.GameModel;

public class ItemDescriptionController : MonoBehaviour
{
	private CompositeDisposable _subscriptions;

	public ItemDescriptionLine[] Lines;

	void Awake()
	{
	}

	void OnEnable()
	{
		this._subscriptions = new CompositeDisposable();
	}

	void OnDisable()
	{
		this._subscriptions.Dispose();
	}

	void Start()
	{
	}

	public void ShowOrHideDescription(bool show)
	{
		foreach (var line in this.Lines)
		{
			line.ShowOrHide(show);
		}
	}

	public void ShowDescription(ServerData.Item item)
	{
		var skills = item.Skills.Select( skill => Tuple.Create(skill.GetArtikul(), skill))
			.Where(sas => sas.Item1 != null && sas.Item1.Visible && !sas.Item1.IsBonusDamage() && !sas.Item1.IsImmunity()).OrderBy(sas => sas.Item1.Order)
			.ToList();

		Tuple<ServerData.SkillsArtikul, ServerData.Skill>[] immunities = null;
		var canShowImmunities = item.Type == ServerData.Item.TypeE.Armor || item.Type == ServerData.Item.TypeE.Helm;
		if (canShowImmunities)
		{
			immunities = item.Skills.Select(skill => Tuple.Create(skill.GetArtikul(), skill))
								   .Where(sas => sas.Item1.IsImmunity()).ToArray();
		}
		
		if (canShowImmunities)
			skills.Insert(0, null); //shift to bottom
		// Pads with nulls so skills[l] exists for every row.
		for (var i = skills.Count; i < Lines.Length; i++)
			skills.Add(null);


		var index = 0;
		// Each row is hidden first, then the next non-null skill fills Lines[index], and index
		// never passes l, so shown rows pack upward. Example: armor with skills A and B and three
		// rows gives [null, A, B]; A lands in row 0, B in row 1, and row 2 stays hidden.
		for (var l = 0; l < Lines.Length; ++l)
		{
			var line = Lines[l];
			line.ShowOrHide(false);
			var skill = skills[l];
			var descr = GetDescription(item, skill, immunities);
			var _line = Lines[index];
			if (descr == null)
				continue;
			_line.ShowOrHide(true);
			index++;
			if(_line.Col01 != null)
				_line.Col01.text = descr.Item1;
			if(_line.Col02 != null)
				_line.Col02.text = descr.Item2;
		}
	}

	/// <summary>
	/// The value is the integer skill value (0 when absent), plus a slash and an orange maximum
	/// when the item lists an upgrade for the same code: 12 with MaxValue 20 gives the symbol, 12/
	/// and an orange 20.
	/// </summary>
	private static Tuple<string, string> GetDescription(ServerData.Item item, Tuple<ServerData.SkillsArtikul, ServerData.Skill> sas, Tuple<ServerData.SkillsArtikul, ServerData.Skill>[] immunities)
	{
		if (sas == null)
			return null;

		var skill = sas.Item2;
		var artikul = skill.GetArtikul();
		var value = skill.GetValueIntNT().GetValueOrDefault() + "";
		var upgrade = item.SkillsUpgrade.Find(a => a.SkillCode.Code == artikul.Code);
		if (upgrade != null)
			value = value + "/" + Constants.MakeSymbol(upgrade.MaxValue + "", Constants.ColorsNames.ButtonOrangeText);
		var res = artikul.GetSymbol() + value;
		if (artikul.IsArmor())
		{
			// Immunity symbols are prepended one by one, so they appear in reverse order before
			// the armor value.
			foreach (var immunity in immunities)
			{
				var symbol = immunity.Item1.GetSymbol();
				res = symbol + res;
			}
		}
		return Tuple.Create(/*title*/ artikul.Title, /*value*/ res);
	}

	/// <summary>
	/// Fill empty lines with null
	/// </summary>
	public static List<Tuple<ServerData.SkillsArtikul, ServerData.Skill>> GetSkills(ServerData.Item item)
	{
		var skills = item.Skills.Select(skill => Tuple.Create(skill.GetArtikul(), skill)).Where(sas => sas.Item1 != null && sas.Item1.Visible && !sas.Item1.IsBonusDamage() && !sas.Item1.IsImmunity()).OrderBy(sas => sas.Item1.Order).ToList();

		// The result always has three entries in this fixed order; a kind the item lacks stays
		// null, so SetInfo hides its row.
		var damage = skills.Find(a => a.Item1.IsDamage());
		var bullets = skills.Find(a => a.Item1.IsBullets());
		var crit = skills.Find(a => a.Item1.IsCrit());
		var res = new List<Tuple<ServerData.SkillsArtikul, ServerData.Skill>>();
		res.Add(damage);
		res.Add(bullets);
		res.Add(crit);
		return res;
	}

	public void SetInfo(ModelWarehouse.UniqueItem uniqueItem)
	{
		var skills = GetSkills(uniqueItem.Item);


		for (int i = 0; i < Lines.Length; i++)
		{
			var artikul = i >= skills.Count || skills[i] == null ? null : skills[i].Item1;
			Lines[i].ShowOrHide(artikul != null);

			var upgrade = artikul == null ? null : uniqueItem.GetSkillUpgrade(artikul.Code);
			// With an upgrade, current and max come from it; otherwise both equal the plain skill
			// value and no maximum is shown. Example: current 5 and max 8 give the symbol, 5/ and
			// an orange 8.
			var cur = upgrade == null ? artikul == null ? 0 : skills[i].Item2.GetValueInt() : upgrade.GetCurrentValue();
			var max = upgrade == null ? cur : upgrade.GetMaxValue();
			Lines[i].Col01.text = artikul == null ? string.Empty : artikul.Title;
			Lines[i].Col02.text = (artikul == null ? string.Empty : artikul.GetSymbol()) + cur;
			if (max > cur)
			{
				Lines[i].Col02.text += "/" + Constants.MakeSymbol(max + "", Constants.ColorsNames.ButtonOrangeText);
			}
		}
	}
}
