using UnityEngine;

namespace Assets.Plugins.Evolution.Util
{
	public static class UnityExtensions
	{
		/// <summary>
		/// WorldToViewportPoint, также для точек позади камеры: их x и y отражены, чтобы метка над ними
		/// уходила за край экрана, а не появлялась зеркально посреди него
		/// </summary>
		public static Vector3 WorldToViewportPointEx(this Camera camera, Vector3 position)
		{
			Vector3 p = camera.WorldToViewportPoint(position);
			if (p.z < 0f)
			{
				p.x = 1f - p.x;
				p.y = 1f - p.y;
			}
			return p;
		}

		/// <summary>
		/// Тот же цвет с другой прозрачностью
		/// </summary>
		public static Color SetAlpha(this Color color, float alpha)
		{
			color.a = alpha;
			return color;
		}
	}
}
