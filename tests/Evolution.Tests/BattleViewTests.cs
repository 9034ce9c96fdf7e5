using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The battle view's unit animations (UnitAnimationController); the battle HUD under the host, from a new game's start.</summary>
	public class BattleViewTests
	{
		public BattleViewTests() { Engine.Reset(); }

		/// <summary>A new game, its first dialog, then the mutant patrol tapped on the map and attacked.</summary>
		const string ToBattle = "frames 60\ntap UI Root/Camera/MainMenu(Clone)/StartGame\nframes 30\ntype UI Root/Camera/UsernameScreen(Clone)/Input Ann\n" +
			"tap UI Root/Camera/UsernameScreen(Clone)/Continue\nframes 60\ntap UI Root/Camera/DialogBubbleLeft(Clone)/BgRoot\nframes 30\n" +
			"tap UI Root/Camera/DialogBubbleRight(Clone)/BgRoot\nframes 30\ntap " + Group + "CrossHairRoot/CrossHair\nframes 30\ntap " + Group + "CrossHairFrameRoot/CrossHairFrame\nframes 100\n";
		/// <summary>
		/// The mutant patrol on the map. It is a const, so ToBattle above may use it.
		/// </summary>
		const string Group = "UI Root/Camera/LocationMap(Clone)/Panel/Map/Mobs/_1_0/";
		const string Hud = "UI Root/Camera/BattleHUD(Clone)/";

		string[] Play(string lines)
		{
			// A new temp folder for each run, so no other run's save is read. It is deleted
			// afterwards, and an IOException is ignored.
			var data = Path.Combine(Path.GetTempPath(), "evolution-battleview-" + Guid.NewGuid().ToString("N"));
			try { return HostProcess.Play(data, ToBattle + lines); }
			finally { try { Directory.Delete(data, true); } catch (IOException) { } }
		}

		/// <summary>The weapon button shows the pistol; the start bonus's two grenades are on the abilities panel; a tap throws one
		/// (the player's view enters its throw state, whose grenade flies to the mutant and is gone), its damage shows over the mutant.</summary>
		[Fact]
		public void TheGrenadeButtonThrowsAGrenadeWhoseDamageShowsOnTheTarget()
		{
			const string button = Hud + "Abilities/Panel/Buttons/Grid/AbilityButton(Clone)";
			var screens = Play("screens\ntap " + button + "\nframes 5\ntree\nscreens\nframes 40\ntree\nscreens\n");
			Assert.Contains(button + "/Count  \"2\"", screens[1]);
			Assert.Contains(Hud + "Weapons/First/Icon  sprite pistol", screens[1]); // the weapon button: the pistol in hand, its ammo without end
			Assert.Contains(Hud + "Weapons/First/TotalAmmo  \"\u221e\"", screens[1]);
			Assert.DoesNotContain("Label  \"-40\"", screens[1]);
			Assert.Contains(button + "/Count  \"1\"", screens[2]);
			Assert.Contains("Grenade(Clone) [GrenadeController, PlayMakerFSM]", screens[1]); // in flight (the tree after the tap), thrown by the view's throw state
			Assert.DoesNotContain("Grenade(Clone)", screens[2]); // landed: gone (the tree 40 frames later)
			Assert.Contains("/Tween/Label  \"-40\"", screens[3]); // the grenade's damage (the item's 40) on the mutant's HUD
		}

		[Fact]
		public void AdditiveAnimationFadesOutOverItsTime()
		{
			var unit = new GameObject("unit");
			var animation = unit.AddComponent<Animation>();
			// A 2 s clip, long enough that it does not end while the 1 s fade runs.
			animation.AddClip(new AnimationClip { name = "hit", length = 2f }, "hit");
			var controller = unit.AddComponent<UnitAnimationController>();
			// One step first, so the controller has been through a frame before it is used.
			Engine.Steps(1);

			controller.PlayMixedAnimationLoop("hit", null, 0f);
			Assert.Equal((int)UnitAnimationLayerE.AdditiveAnimationLayer, animation["hit"].layer);
			animation["hit"].weight = 1f;
			// Fades the weight from 1 to 0 over 1 s.
			controller.FadeOutAnimation("hit", 1f);
			// Half the fade is gone after 15 steps, so a step is about 1/30 s.
			Engine.Steps(15);
			// Compared to one decimal place.
			Assert.Equal(0.5f, animation["hit"].weight, 1);
			// 31 steps in all, past the 30 that make up the second.
			Engine.Steps(16);
			Assert.True(animation["hit"].weight <= 0f);
		}
	}
}
