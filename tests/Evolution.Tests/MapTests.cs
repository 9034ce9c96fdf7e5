using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>First-commit map behaviours that run on their own.</summary>
	public class MapTests
	{
		[Fact]
		public void MapIconsKeepTheirScreenSizeWhenTheMapZooms()
		{
			// This test has no constructor, so it resets the engine itself.
			Engine.Reset();
			var map = new GameObject("map");
			var icon = new GameObject("icon");
			icon.transform.parent = map.transform;
			var unzoom = icon.AddComponent<UnzoomClient>();
			unzoom.UnzoomRoots = new[] { icon.transform };
			try
			{
				// As MapZoomClient does: the zoom is kept, then told to the map's objects.
				UnzoomClient.CurrentZoom = 2f;
				map.BroadcastMessage("Zoom", 2f, SendMessageOptions.DontRequireReceiver);
				// A zoom of 2 scales x and y by 1/2 = 0.5; z stays 1.
				Assert.Equal(new Vector3(0.5f, 0.5f, 1f), icon.transform.localScale);

				// An icon shown later takes the kept zoom.
				var late = new GameObject("late");
				// Activating the inactive icon is what applies the kept zoom, with no Zoom message
				// sent.
				late.SetActive(false);
				late.AddComponent<UnzoomClient>().UnzoomRoots = new[] { late.transform };
				late.SetActive(true);
				Assert.Equal(new Vector3(0.5f, 0.5f, 1f), late.transform.localScale);
			}
			finally
			{
				// CurrentZoom is static, so it is restored to keep other tests at a zoom of 1.
				UnzoomClient.CurrentZoom = 1f;
			}
		}
	}
}
