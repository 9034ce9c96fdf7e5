/*
 * Stores animation resource paths for each runner action and builds a list of the non-empty ones
 * on first request. The list is cached, so later edits to the fields do not change it.
 */
using System.Collections.Generic;
using UnityEngine;

public class RunnerAnimationSet : MonoBehaviour
{
	private List<string> _set;

	public string Idle;

	public string Run;

	public string Damage;

	public string MoveLeft;

	public string MoveRight;

	public string Jump;

	public string Win;

	public string Death;

	private void InitList()
	{
		_set = new List<string>();
		AddNotEmptyString(Idle);
		AddNotEmptyString(Run);
		AddNotEmptyString(Damage);
		AddNotEmptyString(MoveLeft);
		AddNotEmptyString(MoveRight);
		AddNotEmptyString(Jump);
		AddNotEmptyString(Win);
		AddNotEmptyString(Death);
	}

	private void AddNotEmptyString(string s)
	{
		if (!string.IsNullOrEmpty(s))
		{
			_set.Add(s);
		}
	}

	/// <summary>
	/// Builds the list lazily on the first call and returns the same list instance afterwards.
	/// </summary>
	public List<string> GetAnimationList()
	{
		if (_set == null)
		{
			InitList();
		}
		return _set;
	}
}
