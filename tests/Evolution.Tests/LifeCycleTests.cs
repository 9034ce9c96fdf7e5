using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>First-commit behaviours that rest on Unity's frame rules.</summary>
	public class LifeCycleTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so this reset runs before every test and each
		/// one starts with no objects left over.
		/// </summary>
		public LifeCycleTests() { Engine.Reset(); }

		[Fact]
		public void SuicidalCountsFromStartAndIsGoneAtTheEndOfItsFrame()
		{
			var go = new GameObject("fx");
			var s = go.AddComponent<Suicidal>();
			s.SuicideTime = 0.1f;
			Engine.Steps(3);
			// Unity-style equality: a destroyed object compares equal to null.
			Assert.True(go != null);
			Engine.Steps(2);
			Assert.True(go == null);
		}

		[Fact]
		public void StopEmitStopsItsSystemsAfterItsSeconds()
		{
			var go = new GameObject("fx");
			var system = go.AddComponent<ParticleSystem>();
			system.Play();
			var stop = go.AddComponent<StopEmit>();
			stop.Seconds = 0.5f;
			stop.Emitters = new ParticleEmitter[0];
			stop.Systems = new[] { system };
			Engine.Steps(10);
			Assert.True(system.isPlaying);
			Engine.Steps(10);
			Assert.False(system.isPlaying);
		}
	}
}
