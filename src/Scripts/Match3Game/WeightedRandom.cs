using System.Collections.Generic;
using UnityEngine;

namespace Assets.Plugins.Evolution.ClientServerCommon
{
	public static class WeightedRandom
	{
		/// <summary>
		/// Случайный индекс с вероятностью, пропорциональной весу; -1, если выбрать не из чего (сумма весов 0)
		/// </summary>
		public static int WeightedSelection(this IEnumerable<int> weights)
		{
			List<int> list = new List<int>(weights);
			int sum = 0;
			foreach (int w in list)
			{
				sum += Mathf.Max(w, 0);
			}
			if (sum <= 0)
			{
				return -1;
			}
			int roll = Random.Range(0, sum);
			for (int i = 0; i < list.Count; i++)
			{
				roll -= Mathf.Max(list[i], 0);
				if (roll < 0)
				{
					return i;
				}
			}
			return list.Count - 1;
		}
	}
}
