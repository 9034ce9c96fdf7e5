/*
 * Shows a horizontally swiped book of story pages through a fixed pool of cell objects that are
 * recycled as the current page moves. Show pushes or switches the GUI and calls Init, but until
 * the first Update Init only remembers the requested page; Update then sizes the layout and runs
 * Init again. Setting CurrentPage rebuilds the cell window through InvalidatePages, which keeps or
 * swaps cells that already hold the right data and initializes only the rest. Two page lists
 * exist, story and content. The mode button saves the last page of each to GameStory before
 * jumping to the other list. Loaded textures are cached by name and released on disable.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.GameModel;
using UnityEngine;
using Yarx.Collections;

public class StoryWindow: MonoBehaviour {
    /// <summary>
    /// The pool has 2 * 2 + 1 = 5 cells: the current page plus up to two pages on each side.
    /// </summary>
    public const int cPageCacheSize = 2;

    /// <summary>
    /// Static, so the flag set in Show is still there when the static Hide runs, where it chooses
    /// between the username screen and Back.
    /// </summary>
    private static bool _showStartVideo;

    /// <summary>
    /// Stays false until the first Update has run AdjustSize, and Init only stores the page before
    /// that.
    /// </summary>
    private bool _started;

    /// <summary>
    /// Cell components, ordered by their grid slot relative to the first page of the current
    /// window; InvalidatePages reorders this list by swapping entries.
    /// </summary>
    private readonly List<StoryPage> _pages = new List<StoryPage>();
    private GameStory.StoryPage _curPage;

    public UIGrid PageGrid;
    public UIDraggablePanel HorPanel;

    public ProfilePanelsController Panels;

    public UISprite LeftArrow;
    public UISprite RightArrow;
    public PhraseLabel ModeLabel;
    public UISprite ModeFront;
    public UISprite ModeBg;

    public GameObject StoryPage;

    /// <summary>
    /// Texture cache keyed by image name, filled by LoadImage and emptied by UnloadImages.
    /// </summary>
    private readonly Dictionary<string, Texture> _images = new Dictionary<string, Texture>();

    public static StoryWindow I { get; private set; }

    private void Awake() {
        I = this;

        CurrentPage = null;
        // Builds the cell pool before the tab event is subscribed, so destroying old grid children
        // raises no page changes.
        CachePages();
        Panels.OnTabChanged += OnPageChanged;
    }

    private void OnDestroy() {
        I = null;
    }

    private void OnEnable() {
        BackgroundController.I.SetColor(Color.black);
    }

    private void OnDisable() {
        BackgroundController.I.ResetColor();

        // Clears the field directly rather than through CurrentPage, so no rebuild runs while the
        // cells are being freed.
        _curPage = null;
        foreach (var page in _pages) {
            page.Free();
        }
        UnloadImages();
        GameController.I.UnloadAtlases();
    }

    /// <summary>
    /// A null page resumes the page saved for the active mode. Before the first Update the page is
    /// only stored; afterwards the cells are rebuilt and the tab is switched instantly.
    /// </summary>
    private void Init(GameStory.StoryPage page) {
        if (page == null) {
            page = GameStory.StoryMode ? GameStory.LastStoryPage : GameStory.LastContentPage;
        }
        if (!_started) {
            _curPage = page;
            return;
        }

        Invalidate(page);

        // Null here only when no page was given or saved and the chosen list is empty, because
        // InvalidatePages otherwise falls back to the first page.
        if (_curPage != null) {
            SelectPage(_curPage, true);
        }
    }

    private void Update() {
        if (!_started) {
            _started = true;

            AdjustSize();

            // Replays the page stored by an Init call made before the layout was ready.
            var page = _curPage;
            _curPage = null;
            Init(page);
        }
    }

    private void CachePages() {
        // Removes every existing child of the grid so it holds exactly the freshly made cells.
        foreach (Transform tr in PageGrid.transform) {
            Destroy(tr.gameObject);
        }
        _pages.Clear();
        for (int i = 0; i < cPageCacheSize * 2 + 1; ++i) {
            var newPage = Utils.MakeGameObj(StoryPage, PageGrid.transform, "page" + i).GetComponent<StoryPage>();
            newPage.SetHorPanel(HorPanel);
            _pages.Add(newPage);
        }
    }

    /// <summary>
    /// NGUI clipRange is (center x, center y, width, height). The clip centre sits one screen width
    /// to the right and the panel is moved one screen width to the left, so the visible area lines
    /// up with the screen. With a width of 1024, the centre is at 1024 and the panel is at -1024.
    /// </summary>
    private void ResetPosition() {
        var screenSize = UICamera.ScreenSize2D;
        HorPanel.GetComponent<UIPanel>().clipRange = new Vector4(screenSize.x, 0, screenSize.x, screenSize.y);
        HorPanel.transform.localPosition = new Vector3(-screenSize.x, 0, 0);
    }

    private void AdjustSize() {
        var viewSize = UICamera.ScreenSize2D;
        ResetPosition();

        // One cell per screen width, so each page fills the view.
        PageGrid.cellWidth = viewSize.x;

        var pos = LeftArrow.transform.localPosition;
        // The arrows sit 10 units inside the screen edges: with a width of 1024 they are placed at
        // -502 and 502.
        pos.x = -viewSize.x / 2 + 10;
        LeftArrow.transform.localPosition = pos;
        pos = RightArrow.transform.localPosition;
        pos.x = viewSize.x / 2 - 10;
        RightArrow.transform.localPosition = pos;

        foreach (var page in _pages) {
            page.AdjustSize();
        }

        PageGrid.Reposition();
    }

    /// <summary>
    /// Picks a window of up to five consecutive list entries around the current page. With 10 pages
    /// and index 7: first = Clamp(5, 0, 5) = 5 and last = Min(9, 9) = 9. With index 1 the window is
    /// 0..4. With 3 pages and index 2 the window is 0..2.
    /// </summary>
    private void InvalidatePages() {
        var pages = GetPages(CurrentPage);
        // When the chosen list is empty the cells and the current page are left untouched.
        if (pages.Count == 0) {
            return;
        }

        var page = CurrentPage;
        if (page == null) {
            page = pages[0];
        }

        int storyCount = pages.Count;
        int curCellIndex = pages.IndexOf(page);
        int firstStoryPos = Mathf.Clamp(curCellIndex - cPageCacheSize, 0, Mathf.Max(storyCount - cPageCacheSize * 2 - 1, 0));
        int lastStoryPos = Mathf.Min(firstStoryPos + cPageCacheSize * 2, storyCount - 1);

        var newPages = new List<MutableTuple<int, StoryPage>>();
        for (int i = firstStoryPos; i <= lastStoryPos; ++i) {
            var data = pages[i];
            int cellIndex = i - firstStoryPos;
            StoryPage cell = _pages[cellIndex];
            // The cell in this slot already shows this page, so only its text position is reset.
            if (cell.Data == data) {
                cell.ResetTextPos();
                continue;
            }
            int index = GetPageIndex(data);
            if (cellIndex == index) {
                continue;
            }

            // Another cell already holds this page, so the two cells swap slots. If the moved cell
            // was queued for Init in its old slot, the queue entry is redirected to the cell that
            // now sits there.
            if (index != -1) {
                var newIcon = _pages[index];
                int idx = newPages.FindIndex(item => item.Item2 == newIcon);
                if (idx != -1) {
                    newPages[idx].Item2 = cell;
                }
                _pages[cellIndex] = newIcon;
                _pages[index] = cell;
            } else {
                // No cell holds this page. The cell is queued, and Init runs after the loop so
                // each cell is initialized once, in its final slot.
                newPages.Add(MutableTuple.Create(i, cell));
            }
        }

        // Renames every cell and deactivates slots past the list length; with 3 pages, cells 3 and
        // 4 are hidden.
        for (int i = 0; i < cPageCacheSize * 2 + 1; ++i) {
            _pages[i].name = "page" + (i + 1);
            _pages[i].gameObject.SetActive(i < pages.Count);
        }

        foreach (var tuple in newPages) {
            tuple.Item2.Init(this, pages[tuple.Item1], tuple.Item1, pages.Count);
        }
        PageGrid.Reposition();
        // Shifts the grid so slot 0 sits at its list position; with firstStoryPos 5 and a cell
        // width of 1024 the grid is placed at x = 5120.
        PageGrid.transform.localPosition = new Vector3(firstStoryPos * PageGrid.cellWidth, 0, 0);

        _curPage = page;
        // Each arrow is hidden at its end of the list.
        LeftArrow.enabled = curCellIndex > 0;
        RightArrow.enabled = curCellIndex + 1 < storyCount;

        // Relabels the mode button for the list being shown, then resizes it to fit the new text.
        ModeLabel.SetPhrase(page.StoryPart ? "ContentPagesLabel" : "StoryPagesLabel");
        UpdateModeSize();
    }

    /// <summary>
    /// Sets the field directly so the rebuild runs even when the page is unchanged. AdjustSize runs
    /// afterwards to lay out the cells that were just activated.
    /// </summary>
    private void Invalidate(GameStory.StoryPage page) {
        _curPage = page;
        InvalidatePages();
        AdjustSize();
    }

    /// <summary>
    /// A swipe to another tab makes that cell's page current, which rebuilds the window around it.
    /// </summary>
    private void OnPageChanged(Transform tab) {
        CurrentPage = tab == null ? null : tab.GetComponent<StoryPage>().Data;
    }

    /// <summary>
    /// Setting CurrentPage first rebuilds the cells, so GetPage can find the cell showing the
    /// value. If no cell is found, the scroll position is reset instead.
    /// </summary>
    public void SelectPage(GameStory.StoryPage value, bool instant) {
        StoryPage page = null;
        if (value != null) {
            CurrentPage = value;
            page = GetPage(value);
        }

        if (page != null) {
            Panels.SwitchTab(page.transform, instant);
        } else {
            ResetPosition();
        }
        
    }

    // store current indices
    public void StoreCurrentPages() {
        // The current page goes into the slot for its own mode and the other mode keeps its saved
        // page; with no current page both slots are cleared.
        if (I.CurrentPage != null) {
            if (I.CurrentPage.StoryPart) {
                I.GameStory.SetLastPage(I.CurrentPage, I.GameStory.LastContentPage, true);
            } else {
                I.GameStory.SetLastPage(I.GameStory.LastStoryPage, I.CurrentPage, false);
            }
        } else {
            I.GameStory.SetLastPage(null, null, true);
        }
    }

    public GameStory.StoryPage CurrentPage {
        get { return _curPage; }
        private set {
            // Rebuilds the cells only when the page actually changes.
            if (_curPage != value) {
                _curPage = value;
                InvalidatePages();
            }
        }
    }

    /// <summary>
    /// Searches only the five pooled cells and returns -1 for a page that is not cached.
    /// </summary>
    public int GetPageIndex(GameStory.StoryPage page) {
        return _pages.FindIndex(item => item.Data == page);
    }

    public StoryPage GetPage(GameStory.StoryPage page) {
        return _pages.Find(item => item.Data == page);
    }

    /// <summary>
    /// With no current page, the story list is used unless it is empty, in which case the content
    /// list is used.
    /// </summary>
    public List<GameStory.StoryPage> GetPages(GameStory.StoryPage page) {
        if (page == null) {
            return GameStory.StoryPages.Count > 0 ? GameStory.StoryPages : GameStory.ContentPages;
        }
        return page.StoryPart ? GameStory.StoryPages : GameStory.ContentPages;
    }

    public Texture LoadImage(string imgName) {
        Texture img;
        if (_images.TryGetValue(imgName, out img)) {
            return img;
        }
        // The result is cached even when it is null, so a missing image is not looked up again.
        img = Utils.LoadResource("_Z/_story_pic_ex_2/" + imgName) as Texture;
        _images[imgName] = img;
        return img;
    }

    public void UnloadImages() {
        foreach (var pair in _images) {
            Resources.UnloadAsset(pair.Value);
        }
        _images.Clear();
    }

    public GameStory GameStory {
        get { return ModelGame.I.GameStory; }
    }

    private void OnLeftClick(GameObject sender) {
        var pages = GetPages(CurrentPage);
        // With no current page IndexOf gives -1, so nothing happens on a left click.
        int page = pages.IndexOf(CurrentPage);
        if (page > 0) {
            SelectPage(pages[page - 1], false);
        }
    }

    private void OnRightClick(GameObject sender) {
        var pages = GetPages(CurrentPage);
        // With no current page IndexOf gives -1, so a right click selects the first page of a
        // non-empty list.
        int page = pages.IndexOf(CurrentPage);
        if (page + 1 < pages.Count) {
            SelectPage(pages[page + 1], false);
        }
    }

    private void OnModeChangeClick(GameObject sender) {
        // Saves before switching so that the next switch back resumes the page left here.
        StoreCurrentPages();

        if (CurrentPage.StoryPart) {
            if (GameStory.ContentPages.Count > 0) {
                SelectPage(GameStory.LastContentPage ?? GameStory.ContentPages[0], true);
            } else {
                GUIController.I.ShowMessageBox("ContentPagesEmpty", "Continue", () => { }, false,
                                  GUIController.CalculateScreenPoint(sender));
            }
        } else if (GameStory.StoryPages.Count > 0) {
            // In content mode, an empty story list makes the click do nothing.
            SelectPage(GameStory.LastStoryPage ?? GameStory.StoryPages[0], true);
        }
    }

    private void UpdateModeSize() {
        var scale = ModeFront.transform.localScale;
        // Front width is the text width plus the label's x offset on both sides. For a text width
        // of 200 and an offset of 10, the width is 220.
        scale.x = ModeLabel.TextWidth + ModeLabel.transform.localPosition.x * 2;
        ModeFront.transform.localScale = scale;

        scale = ModeBg.transform.localScale;
        // Continuing the example, with a parent x of 20 the background y scale becomes (220 + 20 +
        // 50) * 2 = 580.
        scale.y = (ModeFront.transform.localScale.x + ModeFront.transform.parent.localPosition.x + 50) * 2;
        ModeBg.transform.localScale = scale;
    }

    /// <summary>
    /// switchUI replaces the current GUI instead of pushing it. A null page resumes the saved page.
    /// </summary>
    public static void Show(GameStory.StoryPage page = null, bool switchUI = false, bool showStartVideo = false) {
        _showStartVideo = showStartVideo;
        if (switchUI) {
            GUIController.I.Switch(GUIType.StoryWindow);
        } else {
            GUIController.I.Push(GUIType.StoryWindow);
        }
        I.Init(page);
    }

    public static void Hide() {
        // If the current cell is in image view mode, the first call only leaves that mode; a later
        // call closes the window.
        var page = I.GetPage(I._curPage);
        if (page && page.ImageViewMode) {
            page.SetImageViewMode(false, false);
            return;
        }

        I.StoreCurrentPages();
        if (_showStartVideo) {
            GUIController.I.Switch(GUIType.UsernameScreen);
        } else {
            GUIController.I.Back();
        }
    }
}
