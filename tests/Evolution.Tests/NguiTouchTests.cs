/*
 * Builds NGUI switches under a UIRoot with an orthographic UICamera through Engine.Build, advances
 * them with Engine.Steps, then sends them GameHost text commands (tap, drag, screens) and checks
 * the scroll value, the switch side or the printed screen listing.
 */
using System.IO;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The host's touch reaching the game's NGUI switches through UICamera.</summary>
	public class NguiTouchTests
	{
		/// <summary>
		/// Output goes to a StringWriter so that the listing printed by a "screens" command can be
		/// read back with Out.ToString().
		/// </summary>
		readonly GameHost _host = new GameHost { Out = new StringWriter() };

		/// <summary>
		/// Engine, the UICamera input lock and disableInput are static, so each test resets them
		/// first; otherwise an earlier test's scene or lock would carry into this one.
		/// </summary>
		public NguiTouchTests() { Engine.Reset(); UICamera.ResetInputLock(); UICamera.disableInput = false; }

		/// <summary>An options-menu switch as NGUI builds one (UI camera: orthographic, size 1, clipping -10..10): a scroll bar with a 200 x 40 track and a half-width thumb.</summary>
		static UIScrollBar Switch(float value)
		{
			var root = new GameObject("UIRoot");
			root.AddComponent<UIRoot>();
			var cam = new GameObject("Camera");
			cam.transform.parent = root.transform;
			var camera = cam.AddComponent<Camera>();
			camera.orthographic = true;
			camera.orthographicSize = 1f;
			camera.nearClipPlane = -10f;
			camera.farClipPlane = 10f;
			cam.AddComponent<UICamera>();
			var sw = new GameObject("Switch");
			sw.transform.parent = cam.transform;
			var track = new GameObject("Background");
			track.transform.parent = sw.transform;
			track.transform.localScale = new Vector3(200f, 40f, 1f);
			var thumb = new GameObject("Thumb");
			thumb.transform.parent = sw.transform;
			thumb.AddComponent<BoxCollider>().center = new Vector3(0.5f, 0f, 0f);
			var bar = sw.AddComponent<UIScrollBar>();
			bar.background = track.AddComponent<UISlicedSprite>();
			bar.foreground = thumb.AddComponent<UISlicedSprite>();
			// A barSize of 0.5 makes the thumb half the track, leaving it the other half to
			// travel; a value of 1 sets it at the far end, 0 at the start.
			bar.barSize = 0.5f;
			bar.scrollValue = value;
			return bar;
		}

		[Fact]
		public void TappingTheThumbOfAToggleThatIsOnSlidesItOff()
		{
			UIScrollBar bar = null;
			Engine.Build(() =>
			{
				bar = Switch(1f);
				bar.gameObject.AddComponent<BoxCollider>();
				bar.gameObject.AddComponent<UIScrollBarToggle>();
			});
			Engine.Steps(2);

			_host.Execute("tap UIRoot/Camera/Switch/Thumb");
			Engine.Steps(10);

			// Starting at 1, the tap alone brings the value to 0 and the thumb back to local x 0.
			Assert.Equal(0f, bar.scrollValue);
			Assert.Equal(0f, bar.foreground.transform.localPosition.x);
		}

		[Fact]
		public void DraggingABinarySwitchPastHalfWaySwapsItsLabels()
		{
			SwitchBinaryButton button = null;
			Engine.Build(() =>
			{
				var bar = Switch(0f);
				button = bar.gameObject.AddComponent<SwitchBinaryButton>();
				button.LeftLabel = Label(bar.transform, "Left", "Off");
				button.RightLabel = Label(bar.transform, "Right", "On");
			});
			Engine.Steps(2);
			Assert.True(button.IsCurrentLeft);

			// The 150-pixel drag to the right must carry the switch from its left side past
			// halfway, so IsCurrentLeft turns false.
			_host.Execute("drag UIRoot/Camera/Switch/Thumb 150 0");
			_host.Execute("screens");

			Assert.False(button.IsCurrentLeft);
			var screen = _host.Out.ToString();
			Assert.Contains("UIRoot/Camera/Switch/Left  \"Off\"", screen);
			Assert.DoesNotContain("\"On\"", screen);
		}

		static UILabel Label(Transform parent, string name, string text)
		{
			var go = new GameObject(name);
			go.transform.parent = parent;
			var label = go.AddComponent<UILabel>();
			label.text = text;
			return label;
		}
	}
}
