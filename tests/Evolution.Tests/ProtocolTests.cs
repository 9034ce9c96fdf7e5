/*
 * Checks how CommandsStreams routes messages to a PauseButton built in code. A message reaches
 * only subscribers of its own type, and ResetChans discards the subscriptions made before it.
 */
using Assets.Plugins.Evolution.Protocols.Battle;
using Evolution.Protocols.BattleOut;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The game's message streams as the battle HUD subscribes to them.</summary>
	public class ProtocolTests
	{
		/// <summary>
		/// The engine and the channels are reset per test, so buttons subscribed in earlier tests
		/// cannot react here.
		/// </summary>
		public ProtocolTests() { Engine.Reset(); CommandsStreams.ResetChans(); }

		static PauseButton Button()
		{
			var go = new GameObject("Pause");
			var bg = new GameObject("Bg").AddComponent<UISlicedSprite>();
			bg.transform.parent = go.transform;
			var button = go.AddComponent<PauseButton>();
			button.PauseButtonBg = bg;
			return button;
		}

		[Fact]
		public void AMessageReachesTheSubscribersOfItsTypeOnly()
		{
			var button = Button();
			// PauseClicked is a different message type from PauseCommand, so the button ignores it
			// and its state stays at 0.
			CommandsStreams.Main.OnNext(new PauseClicked(true));
			Assert.Equal(0, button.ButtonState);
			CommandsStreams.Main.OnNext(new PauseCommand(true));
			Assert.Equal(1, button.ButtonState);
			Assert.Equal("play_fg", button.PauseButtonBg.spriteName);
		}

		[Fact]
		public void ResetChansDropsTheOldSubscriptions()
		{
			var button = Button();
			// The button subscribed when it was built; after the reset the command no longer
			// reaches it, so its state stays at 0.
			CommandsStreams.ResetChans();
			CommandsStreams.Main.OnNext(new PauseCommand(true));
			Assert.Equal(0, button.ButtonState);
		}
	}
}
