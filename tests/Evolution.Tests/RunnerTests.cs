using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The runner minigame's route (CRSpline): units run it at constant speed.</summary>
	public class RunnerTests
	{
		/// <summary>
		/// Starts each test from a reset engine, since GameObjects are created here.
		/// </summary>
		public RunnerTests() { Engine.Reset(); }

		[Fact]
		public void RouteThroughUnevenPointsIsRunAtConstantSpeed()
		{
			var points = new Transform[3];
			// Gaps of 1 and 9: a raw spline parameter would cover the first span far faster than
			// the second.
			var xs = new[] { 0f, 1f, 10f };
			for (var i = 0; i < 3; i++)
			{
				points[i] = new GameObject("p" + i).transform;
				points[i].position = new Vector3(xs[i], 0f, 0f);
			}
			var route = new CRSpline(points);

			// a tenth of the run covers a tenth of the route, where the points are close and where they are far
			Assert.Equal(route.PathLength * 0.1f, Travelled(route, 0.1f, 0.2f), 1);
			Assert.Equal(route.PathLength * 0.1f, Travelled(route, 0.7f, 0.8f), 1);
			// The end of the run lands on the last point, x = 10.
			Assert.Equal(10f, route.InterpConstantSpeed(1f).x, 2);
		}

		static float Travelled(CRSpline route, float from, float to)
		{
			var length = 0f;
			var prev = route.InterpConstantSpeed(from);
			// The arc length is summed over 100 chords; the asserts allow one decimal digit of
			// error.
			for (var i = 1; i <= 100; i++)
			{
				var p = route.InterpConstantSpeed(from + (to - from) * i / 100f);
				length += Vector3.Distance(prev, p);
				prev = p;
			}
			return length;
		}
	}
}
