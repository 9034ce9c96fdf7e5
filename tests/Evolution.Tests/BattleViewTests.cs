using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The battle view's unit animations (UnitAnimationController).</summary>
	public class BattleViewTests
	{
		public BattleViewTests() { Engine.Reset(); }

		[Fact]
		public void AdditiveAnimationFadesOutOverItsTime()
		{
			var unit = new GameObject("unit");
			var animation = unit.AddComponent<Animation>();
			animation.AddClip(new AnimationClip { name = "hit", length = 2f }, "hit");
			var controller = unit.AddComponent<UnitAnimationController>();
			Engine.Steps(1);

			controller.PlayMixedAnimationLoop("hit", null, 0f);
			Assert.Equal((int)UnitAnimationLayerE.AdditiveAnimationLayer, animation["hit"].layer);
			animation["hit"].weight = 1f;
			controller.FadeOutAnimation("hit", 1f);
			Engine.Steps(15);
			Assert.Equal(0.5f, animation["hit"].weight, 1);
			Engine.Steps(16);
			Assert.True(animation["hit"].weight <= 0f);
		}
	}
}
