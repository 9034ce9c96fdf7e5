/*
 * Tracks which encyclopedia pages the player has opened. Reset wraps each page of
 * ModelGame.I.ServerData in a StoryPage, so ServerData must be loaded before this is constructed.
 * Opening a page adds it once to the story or contents list in the order pages are opened, and
 * usually posts a GameStoryEvent on CommandsStreams.Main. Write saves the opened ids and the
 * last-read pages, using -1 for none. Read always resets first, then reopens the saved pages
 * without posting events.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using Evolution.Protocols.Game;

// The player's story book: the encyclopedia pages opened so far (puzzles and quests open them),
// in two parts, the story and the contents, and the page last read in each part.
public class GameStory
{
	// A page of the book: an encyclopedia page of the server data, opened or not yet.
	public class StoryPage
	{
		public readonly ServerData.EncyclopediaPage Data;
		private readonly GameStory _owner;

		internal StoryPage(GameStory owner, ServerData.EncyclopediaPage data)
		{
			_owner = owner;
			Data = data;
		}

		public string ImageName { get { return Data.ImageName; } }
		public string Text { get { return Data.Text; } }
		public bool StoryPart { get { return Data.StoryPart; } }
		public bool IsOpened { get; private set; }

		public void Open()
		{
			Open(true);
		}

		/// <summary>
		/// Repeat calls return early, so a page joins its list only once and posts at most one
		/// event; Read passes false so loading a save posts no events.
		/// </summary>
		internal void Open(bool notify)
		{
			if (IsOpened)
				return;
			IsOpened = true;
			_owner.OnOpened(this, notify);
		}
	}

	private readonly Dictionary<int, StoryPage> _pages = new Dictionary<int, StoryPage>();

	public readonly List<StoryPage> StoryPages = new List<StoryPage>();
	public readonly List<StoryPage> ContentPages = new List<StoryPage>();

	public StoryPage LastStoryPage { get; private set; }
	public StoryPage LastContentPage { get; private set; }
	// The part read last: the story (true) or the contents.
	public bool StoryMode { get; private set; }

	public GameStory()
	{
		Reset();
	}

	public void Reset()
	{
		_pages.Clear();
		StoryPages.Clear();
		ContentPages.Clear();
		LastStoryPage = null;
		LastContentPage = null;
		StoryMode = true;
		// Pages are keyed by server id, the same key that GetPage, Read and Find look up.
		foreach (var pair in ModelGame.I.ServerData.EncyclopediaPages)
			_pages[pair.Key] = new StoryPage(this, pair.Value);
	}

	public StoryPage GetPage(ServerData.EncyclopediaPage data)
	{
		if (data == null)
			return null;
		StoryPage page;
		_pages.TryGetValue(data.Id, out page);
		return page;
	}

	public void SetLastPage(StoryPage storyPage, StoryPage contentPage, bool storyMode)
	{
		LastStoryPage = storyPage;
		LastContentPage = contentPage;
		StoryMode = storyMode;
		// The event carries the page of the part now chosen: with storyMode false it sends
		// contentPage.
		CommandsStreams.Main.OnNext(new GameStoryEvent(this, GameStoryEvent.EventTypeE.LastPage, storyMode ? storyPage : contentPage));
	}

	private void OnOpened(StoryPage page, bool notify)
	{
		(page.StoryPart ? StoryPages : ContentPages).Add(page);
		if (notify)
			CommandsStreams.Main.OnNext(new GameStoryEvent(this, GameStoryEvent.EventTypeE.Opened, page));
	}

	public static void Write(JsonSaver save, GameStory story)
	{
		// Both parts go into one "opened" list; on reading, each page's StoryPart sorts it back
		// into its own list.
		var opened = save.AddList("opened");
		foreach (var page in story.StoryPages)
			opened.AddListElement("id", page.Data.Id);
		foreach (var page in story.ContentPages)
			opened.AddListElement("id", page.Data.Id);
		save.Add("lastStory", story.LastStoryPage == null ? -1 : story.LastStoryPage.Data.Id);
		save.Add("lastContent", story.LastContentPage == null ? -1 : story.LastContentPage.Data.Id);
		save.Add("storyMode", story.StoryMode);
	}

	public static void Read(Dictionary<string, object> json, GameStory story)
	{
		story.Reset();
		if (json == null)
			return;

		var opened = JsonUtils.GetList(json, "opened");
		if (opened != null)
		{
			foreach (Dictionary<string, object> item in opened)
			{
				StoryPage page;
				// Ids that are missing (read as -1) or unknown are skipped.
				if (story._pages.TryGetValue(JsonUtils.JsonGetInt("id", item, -1), out page))
					page.Open(false);
			}
		}
		// Find returns null for -1, unknown ids or pages not opened, so a saved last page that is
		// no longer open is dropped.
		story.LastStoryPage = story.Find(JsonUtils.JsonGetInt("lastStory", json, -1));
		story.LastContentPage = story.Find(JsonUtils.JsonGetInt("lastContent", json, -1));
		story.StoryMode = JsonUtils.JsonGetBool("storyMode", json, true);
	}

	private StoryPage Find(int id)
	{
		StoryPage page;
		return _pages.TryGetValue(id, out page) && page.IsOpened ? page : null;
	}
}
