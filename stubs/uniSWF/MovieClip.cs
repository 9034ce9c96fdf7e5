// Stand-in for uniSWF's pumpkin.swf.MovieClipPlayer and pumpkin.display.MovieClip (the uniSWF Flash
// renderer, not rebuilt): a clip of a symbol in a swf file ("path.swf:symbol"). It keeps the frame the
// code goes to and whether it plays, and plays nothing: no swf is read, so a clip has one frame until
// the code goes further, and a clip played once (looping off) is over at once, on its last frame.
// The named children that the code looks up in a symbol come from the swf's description under
// Resources/uniSWF/ (e.g. "uniSWF/_Z/_swf/fonts/drop_digits.swf.json": {"Symbol": {"clip": {"field": "TextField"}}}).
using System.Text.Json;
using pumpkin.display;

namespace pumpkin.swf
{
	public class MovieClipPlayer : DisplayObjectContainer
	{
		public bool looping { get; set; } = true;
		public bool isPlaying { get; private set; }
		public int currentFrame { get; private set; }
		public int totalFrames { get; private set; } = 1;

		public int getTotalFrames()
		{
			return totalFrames;
		}

		public void gotoAndStop(int frame)
		{
			GoTo(frame);
			isPlaying = false;
		}

		public void gotoAndPlay(int frame)
		{
			GoTo(frame);
			play();
		}

		public void play()
		{
			if (looping)
			{
				isPlaying = true;
			}
			else
			{
				currentFrame = totalFrames;
				isPlaying = false;
			}
		}

		/// <summary>Stops this clip and every clip under it.</summary>
		public void stopAll()
		{
			isPlaying = false;
			for (var i = 0; i < numChildren; i++)
			{
				var child = getChildAt<MovieClipPlayer>(i);
				if (child != null)
					child.stopAll();
			}
		}

		void GoTo(int frame)
		{
			currentFrame = frame;
			if (frame > totalFrames)
				totalFrames = frame;
		}

		/// <summary>Drops the swf files kept in memory (there are none here).</summary>
		public static void clearContextCache()
		{
		}
	}
}

namespace pumpkin.display
{
	using pumpkin.swf;

	public class MovieClip : MovieClipPlayer
	{
		public MovieClip(string uri)
		{
			SetUri(uri);
		}

		/// <summary>The swf file that holds the clip's symbol.</summary>
		internal string swfUri { get; private set; }
		internal string symbolName { get; private set; }

		public void setSymbolName(string symbolName)
		{
			this.symbolName = symbolName;
		}

		void SetUri(string uri)
		{
			var colon = uri == null ? -1 : uri.LastIndexOf(':');
			swfUri = colon < 0 ? uri : uri.Substring(0, colon);
			symbolName = colon < 0 ? null : uri.Substring(colon + 1);
			name = symbolName;
			var desc = swfUri == null || symbolName == null ? null : UnityEngine.Resources.Load("uniSWF/" + swfUri, typeof(UnityEngine.TextAsset)) as UnityEngine.TextAsset;
			JsonElement symbol;
			if (desc != null && JsonDocument.Parse(desc.text).RootElement.TryGetProperty(symbolName, out symbol))
				AddChildren(this, symbol);
		}

		static void AddChildren(DisplayObjectContainer parent, JsonElement children)
		{
			foreach (var c in children.EnumerateObject())
			{
				if (c.Value.ValueKind == JsonValueKind.Object)
				{
					var clip = new MovieClip(null) { name = c.Name };
					AddChildren(clip, c.Value);
					parent.addChild(clip);
				}
				else
					parent.addChild(new pumpkin.text.TextField { name = c.Name });
			}
		}
	}
}
