/*
 * Runs a jigsaw-style minigame in which generated polygon pieces are dragged from a side desk onto
 * a grid board. Init reads the static PuzzleGame, generates the figures and the board outline for
 * a randomly chosen left or right layout, and builds three objects per figure: a draggable piece,
 * a dark backing at its desk slot and a hidden green hint at its solution cell. Press events
 * routed to this object reach PressHandler, which lifts a piece on press and, on release, either
 * sends it back to its desk slot or snaps it to the board after containment and overlap tests.
 * Each valid drop runs CheckWin; a win starts a two-stage animation driven by Update, which ends
 * by showing the reward items. The static fields PuzzleGame and ExpContext must be assigned before
 * Init runs, and Awake must fill the desk table first.
 */
using System;
using System.Collections.Generic;
using static Assets.Plugins.GameModel.Constants;
using Constants = Assets.Plugins.GameModel.Constants;
using Evolution.GameModel;
using Evolution.GameModel.LocationExplorer;
using Evolution.Util;
using Poly2Tri;
using ServerData;
using UnityEngine;
using Yarx;

public class PuzzleGameController : MonoBehaviour
{
  /// <summary>
  /// Grid layout of the desk that holds unplaced pieces: Width columns by Height rows of cells
  /// sized CellWidth by CellHeight in local units, separated by divider gaps; one entry per
  /// possible figure count.
  /// </summary>
  public struct DeskDescription
  {
    public int Width;
    public int Height;
    public int CellWidth;
    public int CellHeight;
    public int DividerWidth;
    public int DividerHeight;
  }

  /// <summary>
  /// Context passed to LocationExplorer.StartGame and WinGame; its GamePoint supplies HintUseCount
  /// for replaying paid hints in Init and BuyHint for paid help, and a null context or GamePoint
  /// makes help free.
  /// </summary>
  public static MinigameContext ExpContext;
  private CompositeDisposable _subscriptions;
  /// <summary>
  /// Set in Awake and cleared in OnDestroy.
  /// </summary>
  public static PuzzleGameController I { get; private set; }

  /// <summary>
  /// Static guard so Init runs at most once per enable cycle; OnDisable resets it.
  /// </summary>
  private static bool _isStarted = false;
  /// <summary>
  /// Overwritten from PuzzleGame.FigureCount in Init; it sizes every piece array and is the key
  /// into _deskSize, so it must be between 1 and 12, and Colors needs at least this many entries.
  /// </summary>
  private static int FigureCount = 12;//количество фигурок, опытная константа?
  private List<PuzzleGameGenerator.Figure> _figures = new List<PuzzleGameGenerator.Figure>();//фигурки
  public Transform Desk;
  public UISprite GameField;

  public Color[] Colors;
  public GameObject PuzzlePrefab;
  public GameObject[] Puzzles;
  public GameObject[] PuzzlesBack;
  public GameObject[] PuzzlesHelp;

  public PuzzleController[] PuzzleControllers;
  public PuzzleController[] PuzzleBackControllers;
  public PuzzleController[] PuzzlesHelpControllers;

  public UIButton HelpButton;
  public UILabel HelpButtonText;
  public UISprite HelpButtonSprite;
  public GameObject WinGroup;
  public UIGrid ResGrid;
  public GameObject ResourceItemPrefab;

  /// <summary>
  /// Board cell (x, y) maps to local position (left + x*step, top - y*step), so grid rows grow
  /// downward; for example, cell (2, 3) is (-234, 72).
  /// </summary>
  private float left = -378;
  private float step = 72;
  private float top = 288;//границы поля (левый верхний край и размер стороны одного квадратика)
  private bool isleft = true;//правая или левая версия поля
  private bool _isInit = false;
  /// <summary>
  /// Board outline from the generator's corner figure, with y negated; PolygonInBox tests pieces
  /// against it.
  /// </summary>
  private Polygon _box;
  /// <summary>
  /// Ids of correctly placed pieces in the order they were dropped; an id is removed when its piece
  /// is lifted and appended on a valid drop, so at a win it holds every id exactly once, and Update
  /// walks it backward.
  /// </summary>
  private List<int> _putOrder = new List<int>();
  /// <summary>
  /// Per-piece scale and desk position caches, cleared in Init; after the first call, later calls
  /// return the cached value whatever desk bounds they pass.
  /// </summary>
  private Dictionary<int, float> _scaleCache = new Dictionary<int, float>();
  private Dictionary<int, Vector3> _posCache = new Dictionary<int, Vector3>();
  /// <summary>
  /// Keyed by figure count; filled in Awake by InitDeskSizes.
  /// </summary>
  private Dictionary<int, DeskDescription> _deskSize = new Dictionary<int, DeskDescription>();//1=1x1,2=1x2,3=1x3,4=2x2,5=2x3,6=2x3,7=3x3
  /// <summary>
  /// Source of the figure count, the story picture and the reward Drop; static, so it must be set
  /// before the component is enabled.
  /// </summary>
  public static PuzzleGame PuzzleGame;
  /// <summary>
  /// Set on every GUISwitch to true only when the next GUI is the bank, so coming back from the
  /// bank skips Init and keeps the board as it was.
  /// </summary>
  private static bool _doNotRestart;

  //анимация для победного действия
  private int _winAnimation = 0;
  /// <summary>
  /// Index into _putOrder of the piece currently being whitened in stage 1.
  /// </summary>
  private int _curAnimPuzzle = 0;

  /// <summary>
  /// Runs before OnEnable, so the singleton and the desk table exist before Init reads _deskSize.
  /// </summary>
  void Awake()
  {
    I = this;
    InitDeskSizes();
  }

  void OnDestroy()
  {
    I = null;
  }

  void OnEnable()
  {
    // Recreated on every enable and disposed in OnDisable, so GUISwitch messages are only handled
    // while the game is visible.
    _subscriptions = new CompositeDisposable();
    _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
    // A new round starts only when this is a fresh start and the last GUI switch was not to the
    // bank.
    if (!_isStarted)
    {
      _isStarted = true;
      if (!_doNotRestart)
      {
        Init();
      }
    }
  }

  private void OnGUISwitch(GUISwitch msg)
  {
    _doNotRestart = msg.Next == GUIType.Bank;
  }

  void OnDisable()
  {
    // Atlases stay loaded while a StoryWindow is among the open GUIs, which ViewButtonOnClick can
    // open.
    if (GUIController.I != null)
    {
      if (!GUIController.I.Contains(GUIType.StoryWindow))
      {
        GameController.I.UnloadAtlases();
      }
    }
    Utils.DisposeAndSetNull(ref _subscriptions);
    // Clearing the flag lets the next OnEnable start a new round unless _doNotRestart is set.
    if (_isStarted)
    {
      _isStarted = false;
    }
  }

  /// <summary>
  /// Example: 12 figures use 3 columns by 4 rows of 115x115 cells, with 20-unit gaps between
  /// columns and 10-unit gaps between rows.
  /// </summary>
  private void InitDeskSizes()
  {
    _deskSize.Clear();
    _deskSize.Add(1, new DeskDescription() { Width = 1, Height = 1, CellWidth = 345, CellHeight = 460 });
    _deskSize.Add(2, new DeskDescription() { Width = 1, Height = 2, CellWidth = 345, CellHeight = 220, DividerHeight = 20 });
    _deskSize.Add(3, new DeskDescription() { Width = 1, Height = 3, CellWidth = 345, CellHeight = 140, DividerHeight = 10 });
    _deskSize.Add(4, new DeskDescription() { Width = 2, Height = 2, CellWidth = 160, CellHeight = 220, DividerWidth = 20, DividerHeight = 20 });
    _deskSize.Add(5, new DeskDescription() { Width = 2, Height = 3, CellWidth = 160, CellHeight = 140, DividerWidth = 20, DividerHeight = 10 });
    _deskSize.Add(6, new DeskDescription() { Width = 2, Height = 3, CellWidth = 180, CellHeight = 160, DividerWidth = 20, DividerHeight = 10 });
    _deskSize.Add(7, new DeskDescription() { Width = 3, Height = 3, CellWidth = 115, CellHeight = 140, DividerWidth = 20, DividerHeight = 10 });
    _deskSize.Add(8, new DeskDescription() { Width = 2, Height = 4, CellWidth = 160, CellHeight = 115, DividerWidth = 20, DividerHeight = 10 });
    _deskSize.Add(9, new DeskDescription() { Width = 3, Height = 3, CellWidth = 115, CellHeight = 140, DividerWidth = 20, DividerHeight = 10 });
    _deskSize.Add(10, new DeskDescription() { Width = 3, Height = 4, CellWidth = 115, CellHeight = 115, DividerWidth = 20, DividerHeight = 10 });
    _deskSize.Add(11, new DeskDescription() { Width = 3, Height = 4, CellWidth = 115, CellHeight = 115, DividerWidth = 20, DividerHeight = 10 });
    _deskSize.Add(12, new DeskDescription() { Width = 3, Height = 4, CellWidth = 115, CellHeight = 115, DividerWidth = 20, DividerHeight = 10 });
  }

  /// <summary>
  /// Copies the corner figure's vertices into a Poly2Tri polygon with y negated, then drops
  /// repeated neighbours and simplifies it before it is used in containment tests.
  /// </summary>
  private void GenerateBoxPolygon(PuzzleGameGenerator.Figure box)
  {
    var points = new List<PolygonPoint>();
    for (int i = 0; i < box.Polygon.Count; i++)
    {
      PuzzleGameGenerator.VertexF v = new PuzzleGameGenerator.VertexF(box.Polygon[i].x, box.Polygon[i].y);
      v.y = v.y * -1;
      PolygonPoint vp = new PolygonPoint(v.x, v.y);
      points.Add(vp);
    }

    _box = new Polygon(points);
    _box.RemoveDuplicateNeighborPoints();
    _box.Simplify();
  }

  /// <summary>
  /// Default picture name, replaced in Init; it serves both as the atlas to load and as the texture
  /// name for the pieces.
  /// </summary>
  private static string StoryPic = "encyclopedia_01";

  /// <summary>
  /// Resets per-round state, rebuilds every piece and the help button, notifies LocationExplorer
  /// and replays hints already used; each call destroys the previous round's objects first.
  /// </summary>
  public void Init()
  {
    WinGroup.SetActive(false);
    _isInit = true;
    _winAnimation = 0;
    _scaleCache.Clear();
    _posCache.Clear();
    _putOrder.Clear();
    FigureCount = PuzzleGame.FigureCount;
    StoryPic = PuzzleGame.StoryPic.ImageName;

    // Detaching each child lowers childCount right away, so the loop ends even if destruction
    // happens later.
    while (ResGrid.transform.childCount > 0)
    {
      Transform t = ResGrid.transform.GetChild(0);
      t.parent = null;
      UnityUtil.Eliminate(t.gameObject);
    }

    // Range over ints returns 0 to 9, so values 5 to 9 pick the left layout, an even chance.
    isleft = UnityEngine.Random.Range(0, 10) >= 5;
    // Figure i from the generator drives index i in every piece array, in the win check and in the
    // hints.
    _figures = PuzzleGameGenerator.Generate(isleft, FigureCount);

    PuzzleGameGenerator.Figure box;
    if (isleft)
    {
      box = PuzzleGameGenerator.GetLeftCornerFigure();
    }
    else
    {
      box = PuzzleGameGenerator.GetRightCornerFigure();
    }
    GenerateBoxPolygon(box);

    box = null;

    GameField.spriteName = isleft ? "GameBack" : "GameBackRight";
    // Removes the previous round's objects; it uses Puzzles.Length for all three arrays, so they
    // must be the same length.
    if (Puzzles != null)
    {
      for (int i = 0; i < Puzzles.Length; i++)
      {
        Destroy(Puzzles[i]);
        Destroy(PuzzlesBack[i]);
        Destroy(PuzzlesHelp[i]);
      }
    }
    Puzzles = new GameObject[FigureCount];
    PuzzleControllers = new PuzzleController[FigureCount];
    PuzzlesBack = new GameObject[FigureCount];
    PuzzleBackControllers = new PuzzleController[FigureCount];
    PuzzlesHelp = new GameObject[FigureCount];
    PuzzlesHelpControllers = new PuzzleController[FigureCount];
    // Desk area in local units, using the Desk transform's scale as its size, moved 30 units right
    // and shrunk by 50 in width and 30 in height.
    Rect deskBounds = new Rect(Desk.localPosition.x + 30, Desk.localPosition.y, Desk.localScale.x - 50, Desk.localScale.y - 30);//round up for good scale

    // Loaded once and shared by every piece and backing.
    UIAtlas currentAtlas = GameController.I.LoadAtlas(StoryPic);

    for (int i = 0; i < FigureCount; i++)
    {
      Puzzles[i] = (GameObject)Instantiate(PuzzlePrefab);
      Puzzles[i].transform.parent = transform;
      Puzzles[i].transform.localScale = Vector3.one;
      Puzzles[i].transform.localPosition = Vector3.zero;
      PuzzleControllers[i] = Puzzles[i].GetComponentInChildren<PuzzleController>();
      // The polygon has to be set before GetScaleForDesk is called, because that method reads this
      // controller's polygon.
      PuzzleControllers[i].Desk = _deskSize[FigureCount];
      PuzzleControllers[i].TexturedImageWidget.SetTexture(currentAtlas, StoryPic);
      PuzzleControllers[i].SetPolygon(_figures[i].Polygon);
      PuzzleControllers[i].SetColor(Colors[i]);
      //calc pos
      var pos = GetDefPosForFigure(i, deskBounds);
      //calc scale
      float scale = GetScaleForDesk(i);

      PuzzleControllers[i].MoveTo(pos, scale, true, 1f);//на поле все величины=1
      //
      Puzzles[i].name = "Puzzle_00_" + i;
      ClickReroute click = PuzzleControllers[i].Click;
      // Presses and clicks on the piece are sent to this object, where PressHandler handles them.
      click.PressReceiver = new Transform[] { transform };
      click.ClickReceiver = new Transform[] { transform };

      // Dark, non-interactive silhouette at the piece's desk slot, placed at z -9 against the
      // piece's -10, to show where each piece returns.
      PuzzlesBack[i] = (GameObject)Instantiate(PuzzlePrefab);
      PuzzlesBack[i].transform.parent = transform;
      PuzzlesBack[i].transform.localScale = Vector3.one;
      PuzzlesBack[i].transform.localPosition = Vector3.zero;
      PuzzleBackControllers[i] = PuzzlesBack[i].GetComponentInChildren<PuzzleController>();
      PuzzleBackControllers[i].TexturedImageWidget.SetTexture(currentAtlas, StoryPic);
      PuzzleBackControllers[i].SetPolygon(_figures[i].Polygon);
      PuzzleBackControllers[i].BorderWidget.color = Color.black;
      PuzzleBackControllers[i].SolidWidget.color = new Color32(62, 62, 62, 255);
      PuzzleBackControllers[i].TexturedImageWidget.color = new Color32(62, 62, 62, 127);
      //calc pos
      pos.z = -9;
      PuzzleBackControllers[i].MoveTo(pos, scale, true, 1f);
      //
      PuzzlesBack[i].name = "PuzzleBack_00_" + i;
      PuzzleBackControllers[i].Click.enabled = false;
      PuzzleBackControllers[i].GetComponentInChildren<UIDragObject>().enabled = false;

      // Green hint shape with no texture and no collider, hidden until Help places it on the
      // piece's solution cell.
      PuzzlesHelp[i] = (GameObject)Instantiate(PuzzlePrefab);
      PuzzlesHelp[i].transform.parent = transform;
      PuzzlesHelp[i].transform.localScale = Vector3.one;
      PuzzlesHelp[i].transform.localPosition = Vector3.zero;
      PuzzlesHelpControllers[i] = PuzzlesHelp[i].GetComponentInChildren<PuzzleController>();
      PuzzlesHelpControllers[i].TexturedImageWidget.SetTexture(null, string.Empty);
      PuzzlesHelpControllers[i].UseCollider = false;
      PuzzlesHelpControllers[i].SetPolygon(_figures[i].Polygon);
      PuzzlesHelpControllers[i].BorderWidget.color = new Color32(0, 0, 0, 0);
      PuzzlesHelpControllers[i].SolidWidget.color = new Color32(184, 220, 44, 255);
      PuzzlesHelpControllers[i].TexturedImageWidget.color = new Color32(0, 0, 0, 0);
      //calc pos
      pos.z = -11;
      PuzzlesHelpControllers[i].MoveTo(pos, scale, true, 1f);
      //
      PuzzlesHelp[i].name = "PuzzleHelp_00_" + i;
      PuzzlesHelpControllers[i].Click.enabled = false;
      PuzzlesHelpControllers[i].GetComponentInChildren<UIDragObject>().enabled = false;
      PuzzlesHelp[i].SetActive(false);

    }

    // Puts the help button back into its enabled green state with the localized label followed by
    // the diamond price.
    HelpButton.isEnabled = true;
    HelpButtonText.SetNamedColor(ColorsNames.ButtonGreenText);
    HelpButtonText.RefreshColor();
    HelpButtonSprite.SetSprite("button_green", true);
    int cost = ModelGame.I.ServerData.Settings.PuzzleHelpPrice;
    HelpButtonText.text = ModelGame.I.ServerData.GetPhrase("PuzzleHelp") + Constants.DiamondSymbol + cost;


    LocationExplorer.StartGame(ExpContext);

    // Replays hints already bought in this context at no cost, one random hint per use and at most
    // FigureCount, since there is only one hint per piece.
    if (ExpContext != null && ExpContext.GamePoint != null)
    {
      for (int i = 0; i < ExpContext.GamePoint.HintUseCount; i++)
      {
        if (i < FigureCount)
        {
          Help(false);
        }
        else
        {
          break;
        }
      }
    }
  }

  /// <summary>
  /// Scales a piece to fit its desk cell and never enlarges it. Example: a figure bounds of 3x2
  /// grid units becomes 216x144; with 12 figures the smaller cell side is 115, so the scale is
  /// 115/216, about 0.53. The result is cached per id.
  /// </summary>
  private float GetScaleForDesk(int id)
  {
    if (_scaleCache.ContainsKey(id))
    {
      return _scaleCache[id];
    }

    DeskDescription deskDescription = _deskSize[FigureCount];
    Polygon cellPolygon = PuzzleControllers[id].GetNormalPolygon();
    Rect2D cellRect = cellPolygon.Bounds;
    //convert figure in game coords (step=72)
    float fcw = cellRect.Width * step;
    float fch = cellRect.Height * step;
    float mxf = Mathf.Max(fcw, fch);
    float mxd = Mathf.Min(deskDescription.CellWidth, deskDescription.CellHeight);

    float d = mxd / mxf;
    d = (d >= 1f ? 1f : d);

    _scaleCache.Add(id, d);
    return d;
  }

  /// <summary>
  /// Desk slots are filled row by row, and each row is centered on the desk by the number of pieces
  /// it holds. Example with 5 figures (2 columns, slot pitch 180): ids 0 and 1 sit at center-180
  /// and center, while id 4, alone in row 2, sits at center-90. The result is cached per id.
  /// </summary>
  private Vector3 GetDefPosForFigure(int id, Rect deskBounds)
  {
    if (_posCache.ContainsKey(id))
    {
      return _posCache[id];
    }

    DeskDescription deskDescription = _deskSize[FigureCount];
    // The y of row 0: the desk's lower edge plus half of the whole grid height; each later row
    // moves down by CellHeight + DividerHeight.
    float lastRowHeight = deskBounds.y - deskBounds.height / 2 + deskDescription.Height * deskDescription.CellHeight / 2;
    Vector3 p = new Vector3(0, lastRowHeight, -10);

    int curRow = id / deskDescription.Width;//где мы вообще находимся в сетке
    float xInRow = id - curRow * deskDescription.Width;//нормализованное(без учета количества фигур) положение нашей фишки в ряду
    int emptInRow = FigureCount - curRow * deskDescription.Width;
    emptInRow = (emptInRow >= deskDescription.Width ? deskDescription.Width : emptInRow);
    // Keeps the row count at least 1 for ids past the last row.
    emptInRow = (emptInRow <= 0 ? 1 : emptInRow);

    p.x = deskBounds.x + deskBounds.width / 2 - emptInRow * (deskDescription.CellWidth + deskDescription.DividerWidth) / 2 + xInRow * (deskDescription.CellWidth + deskDescription.DividerWidth);
    p.y = p.y - curRow * (deskDescription.CellHeight + deskDescription.DividerHeight);//+У начала координат,-У стола
    _posCache.Add(id, p);
    return p;
  }

  private void ClickHandler(GameObject sender)
  {
  }

  /// <summary>
  /// Handles press and release on a piece; after a win _isInit is false and every press is ignored.
  /// </summary>
  private void PressHandler(ClickReroute.PressResult msg)
  {
    if (!_isInit)
    {
      return;
    }
    GameObject target = msg.GameObject;
    // The collider object is named "Puzzle", and its parent carries the indexed name, which is
    // parsed for the id.
    if (target.name == "Puzzle")
    {
      target = target.transform.parent.gameObject;
      if (target != null && target.name.Contains("Puzzle_"))
      {
        string idS = target.name.Substring("Puzzle_XX_".Length);
        int id = Convert.ToInt32(idS);
        if (msg.IsPressed)
        {
          //перемещаем новую поверх старых
          _putOrder.Remove(id);

          float zOffset = 0;
          Vector3 worldPos = transform.InverseTransformPoint(UICamera.lastHit.point);//хитпоинт хранится в мировых координатах, преобразуем его в локальные координаты контроллера
          Rect2D bounds = PuzzleControllers[id].GetPolygonOnBoard(new Vector2(left, top), step).Bounds;
          zOffset = worldPos.x - (bounds.Width + 1) * step;//в будущий квадрат смещаем влево на квадрат, чтобы в фигуре взялись за 1 клетку от вершины
          PuzzleControllers[id].OnBoard = false;
          PuzzleControllers[id].OnDesk = false;
          //пересчитываем z для фигуры, чтобы была видна относительно других фигур. z-фигуры меняется относительно последней верхней отталкиваясь от z остальных фигур, после чего вычисляются z других фигур
          float zPuz = Int32.MaxValue;
          for (int i = 0; i < Puzzles.Length; i++)
          {
            if (Puzzles[i].transform.localPosition.z < zPuz)//vector3 is mutable
            {
              zPuz = (Puzzles[i]).transform.localPosition.z;
            }
          }
          Vector3 pos = Puzzles[id].transform.localPosition;
          pos.z = zPuz - 0.01f;
          pos.x = zOffset;//новый квадратик смещаем немного влево, чтобы курсор был в середине фигуры, а не в краю
          pos.y = worldPos.y + (bounds.Height * step) / 2;
          // OnBoard was just set to false, so this passes false.
          PuzzleControllers[id].MoveTo(pos, 1f, (PuzzleControllers[id].OnBoard ? 1 : 0) == 1);

          SoundController.I.PlayGUISound("game_take_puzzle");
        }
        else
        {
          //создаем границы для меток
          Rect deskBounds = new Rect(Desk.localPosition.x + 25, Desk.localPosition.y - 25, Desk.localScale.x - 25, Desk.localScale.y - 25);

          Vector3 curFigureLocal = PuzzleControllers[id].transform.localPosition;
          Vector3 deskPos = Desk.transform.localPosition;
          Vector3 deskSize = Desk.transform.localScale;

          // Any release at or right of the Desk's x counts as a drop on the desk, and the piece
          // returns to its cached slot.
          if (curFigureLocal.x >= deskPos.x)//квадрат вышел на стол
          {
            if (curFigureLocal.y > deskPos.y)
            {
              curFigureLocal.y = deskPos.y - 20;
            }
            //нужно выровнять по краям
            if (curFigureLocal.x > deskPos.x + deskSize.x)
            {
              curFigureLocal.x = deskPos.x + deskSize.x / 2;
            }

            //возвращаем фигурку в состояние "на столе"
            PuzzleControllers[id].MoveTo(GetDefPosForFigure(id, deskBounds), GetScaleForDesk(id), false);
            PuzzleControllers[id].OnBoard = false;
            PuzzleControllers[id].OnDesk = true;
            SoundController.I.PlayGUISound("game_put_back");
          }
          else//квадрат на поле
          {
            // With left -378, top 288 and step 72, pXmax is -18 and pYmin is -216, so snapped
            // positions run over cells 0 to 5 horizontally and 0 to 7 vertically.
            float pXmax = left + step * 5;
            float pYmin = top - step * (10 - 3);

            //приклеиваем к полю
            if (curFigureLocal.x >= pXmax)
            {
              curFigureLocal.x = pXmax;
            }
            else if (curFigureLocal.x <= left)
            {
              curFigureLocal.x = left;
            }
            else
            {
              // Rounds to the nearest cell; for example, x -300 gives round(78/72) = 1, which
              // snaps to -306.
              curFigureLocal.x = Mathf.Round((curFigureLocal.x - left) / step) * step + left;
            }

            if (curFigureLocal.y >= top)
            {
              curFigureLocal.y = top;
            }
            else if (curFigureLocal.y <= pYmin)
            {
              curFigureLocal.y = pYmin;
            }
            else
            {
              // Rounding is measured from pYmin, which lies exactly 7 steps below top, so the
              // result matches top - y*step; for example, y 100 gives round(316/72) = 4, which
              // snaps to 72.
              curFigureLocal.y = Mathf.Round((curFigureLocal.y - pYmin) / step) * step + pYmin;
            }
            bool inbox = PolygonInBox(id);//в прямоугольнике поля?
            // When the piece is outside the board the overlap test is skipped; otherwise it runs
            // at the snapped position and makes every overlapped piece tremble.
            bool intersect = (!inbox || IsPolygonIntersect(id, true, curFigureLocal));//пересекает ли другие фигурки?
            if (!inbox || intersect)//на поле неправильно, отпустили за пределами, пересекаем другие фигурки
            {
              SoundController.I.PlayGUISound("game_put_wrong");

              PuzzleControllers[id].OnBoard = false;
              PuzzleControllers[id].OnDesk = true;
              // A failed drop returns the piece to its desk slot at desk scale.
              PuzzleControllers[id].MoveTo(GetDefPosForFigure(id, deskBounds), GetScaleForDesk(id), false);
            }
            else//правильное размещение
            {
              PuzzleControllers[id].MoveTo(curFigureLocal, 1f, true);//размещаем фигурку в окончательное положение (кладем на поле)
              PuzzleControllers[id].OnBoard = true;//помечаем, что все правильно и можно считать победу
              PuzzleControllers[id].OnDesk = false;
              _putOrder.Add(id);

              SoundController.I.PlayGUISound("game_put_right");

              // Checked after every valid drop; a failed check makes misplaced pieces tremble.
              if (CheckWin())
              {
                OnWin();
              }
            }
          }

        }
      }
    }
  }

  /// <summary>
  /// Freezes the board, disables every piece's drag and click, hides the hints, greys out help,
  /// reports the win and starts animation stage 1 from the last placed piece.
  /// </summary>
  private void OnWin()
  {
    _isInit = false;//запретить верстать
    //отключить все ненажатые фигуры
    for (int i = 0; i < PuzzleControllers.Length; i++)
    {
      PuzzleControllers[i].GetComponentInChildren<UIDragObject>().enabled = false;
      PuzzleControllers[i].Click.enabled = false;
      PuzzlesHelp[i].SetActive(false);
    }
    HelpButtonText.color = Constants.GetColor(ColorsNames.ButtonGrayText);
    HelpButtonSprite.SetSprite("button_gray", true);
    HelpButton.isEnabled = false;

    // Every piece is on the board at a win, so _putOrder has PuzzleControllers.Length entries and
    // this index is valid.
    _curAnimPuzzle = PuzzleControllers.Length - 1;
    _winAnimation = 1;
    LocationExplorer.WinGame(ExpContext, false);
    SoundController.I.PlayGUISound("game_take_complete");
  }

  /// <summary>
  /// Stage 1 lerps one piece's texture toward white each frame, moving from the last placed piece
  /// to the first, and then zeroes every texture's MainScale. Stage 2 fades solid and border alpha
  /// and finishes the win screen.
  /// </summary>
  void Update()
  {
    //победная анимация
    if (_winAnimation == 1)
    {
      //заливаем цветом фигурки, которые потом снимаем. на последней фигурке пауза
      Color c = Color.Lerp(PuzzleControllers[_putOrder[_curAnimPuzzle]].TexturedImageWidget.color, Color.white, Time.deltaTime * 15);
      // Color.Lerp clamps t, so a frame of about 0.067 s or longer reaches white at once; shorter
      // frames get closer each time until Unity's approximate Color equality reports white.
      PuzzleControllers[_putOrder[_curAnimPuzzle]].TexturedImageWidget.color = c;

      if (c == Color.white)
      {
        _curAnimPuzzle--;

        if (_curAnimPuzzle == -1)
        {
          _winAnimation++;
          _curAnimPuzzle = 0;
          //изменение масштаба фигурок, уходящих вглубь
          for (int i = 0; i < PuzzleControllers.Length; i++)
          {
            PuzzleControllers[i].TexturedImageWidget.MainScale = 0f;
            PuzzleControllers[i].TexturedImageWidget.MarkAsChanged();
          }
        }
      }
    }

    //снятие фигурок, уходят в фон и пропадают. Затем проявляется книжная страница
    if (_winAnimation == 2)
    {
      // v ends as the alpha of the last piece in the loop, which decides when the fade ends; at 2
      // units per second, going from 1 to 0.1 takes about 0.45 s.
      float v = 1;
      for (int i = 0; i < PuzzleControllers.Length; i++)
      {
        //уменьшаем яркость всех фигурок, пока не сравняться с фоном
        float alpha = Mathf.MoveTowards(PuzzleControllers[i].SolidWidget.alpha, 0f, Time.deltaTime * 2);
        PuzzleControllers[i].SolidWidget.alpha = alpha;
        v = alpha;
        PuzzleControllers[i].BorderWidget.alpha = Mathf.MoveTowards(PuzzleControllers[i].BorderWidget.alpha, 0f, Time.deltaTime * 2);
      }

      if (v <= 0.1)
      {
        for (int i = 0; i < PuzzleControllers.Length; i++)
        {
          PuzzleControllers[i].FullShow();
        }
        _winAnimation = 0;
        for (int i = 0; i < PuzzlesBack.Length; i++)
        {
          Destroy(PuzzlesBack[i]);
        }
        WinGroup.SetActive(true);
        // Counts reward items plus one, for centering the grid below.
        int ii = 1;
        foreach (BonusElement b in PuzzleGame.Drop.Items)
        {
          GameObject go = Utils.MakeGameObj(ResourceItemPrefab, null, string.Empty, true);
          go.transform.parent = ResGrid.transform;
          go.transform.localPosition = Vector3.zero;
          go.transform.localScale = Vector3.one;
          // The Time.time suffix gives each spawned reward object a distinct name.
          go.name = go.name + "[" + Time.time + "]";
          SwfResourceCounter src = go.GetComponent<SwfResourceCounter>();
          src.SetItemCount(b.Item, b.Count);
          ii++;
        }
        ResGrid.Reposition();
        ResGrid.repositionNow = true;
        // Moves the grid left by half a cell per item to center it; for example, 3 items with a
        // cell width of 100 give x -150.
        ResGrid.transform.localPosition = new Vector3(-ResGrid.cellWidth * 0.5f * (ii - 1),
            ResGrid.transform.localPosition.y, ResGrid.transform.localPosition.z);
        SoundController.I.PlayGUISound("LevelUp");
      }
    }
  }

  /// <summary>
  /// Builds the piece outline in board coordinates at its current transform, removes repeated
  /// neighbours, simplifies and scales it, then tests whether _box contains it.
  /// </summary>
  private bool PolygonInBox(int id)
  {
    Polygon pl = PuzzleControllers[id].GetPolygonOnBoard(new Vector2(left, top), step);
    pl.RemoveDuplicateNeighborPoints();
    pl.Simplify();
    //делаем небольшую поправку в сторону coord=-0,1
    pl.Scale(0.1f);
    return PolygonUtil.PolygonContainsPolygon(_box, _box.Bounds, pl, pl.Bounds, true);
  }

  /// <summary>
  /// Help only works while a round is running.
  /// </summary>
  private void HelpButtonClick()
  {
    if (_isInit)
    {
      Help();
    }
  }

  private void Help(bool IsReal = true)
  {
    // Short-circuiting charges through BuyHint only for a real request with a context and
    // GamePoint present; replays and context-less games get the hint free.
    bool free = !IsReal || ExpContext == null || ExpContext.GamePoint == null || ExpContext.GamePoint.BuyHint(HelpButton.transform);
    if (free)
    {
      List<int> hidden = new List<int>();

      for (int i = 0; i < PuzzleControllers.Length; i++)
      {
        if (!PuzzlesHelp[i].activeSelf)
        {
          hidden.Add(i);
        }
      }

      if (hidden.Count > 0)
      {
        // A random piece whose hint is not yet shown is picked.
        int r = hidden[UnityEngine.Random.Range(0, hidden.Count)];
        //программно кладем фигурку с ключом в искомое место
        PuzzlesHelp[r].SetActive(true);
        //нам нужно найти ячейку, где лежит точка левая верхняя
        PuzzleGameGenerator.Vertex vertex = _figures[r].GetLeftTop();
        // Places the hint at the figure's top-left cell; for example, vertex (2, 3) goes to (-234,
        // 72, -11).
        PuzzlesHelpControllers[r].MoveTo(new Vector3(left + vertex.x * step, top - vertex.y * step, -11), 1f, false, 0.2f);
      }

      // If only one hint was hidden before this call, every hint is now shown, so the button is
      // greyed out; with none hidden, nothing changes.
      if (hidden.Count == 1)
      {
        HelpButtonText.color = Constants.GetColor(ColorsNames.ButtonGrayText);
        HelpButtonSprite.SetSprite("button_gray", true);
        HelpButton.isEnabled = false;
      }
    }
  }


  /// <summary>
  /// Fails at once, without feedback, if any piece is off the board. Otherwise it compares each
  /// piece's exact local x and y with its figure's top-left cell, for example (1, 0) → (-306, 288).
  /// Snapping yields those exact values, and every mismatched piece trembles.
  /// </summary>
  public bool CheckWin()
  {//все фигурки можно передвинуть, а можно пересчитать в целочисленные координаты, проверить всех детей и оценить общее положение
    bool win = true;

    for (int i = 0; i < PuzzleControllers.Length; i++)
    {
      if (!PuzzleControllers[i].OnBoard)
      {
        return false;
      }
    }

    for (int i = 0; i < PuzzleControllers.Length; i++)
    {//проверка по верхней левой точке (0,0)
      PuzzleGameGenerator.Vertex leftTop = _figures[i].GetLeftTop();
      Vector2 v = new Vector2(left + leftTop.x * step, top - leftTop.y * step);
      if ((v.x != PuzzleControllers[i].transform.localPosition.x) || (v.y != PuzzleControllers[i].transform.localPosition.y))
      {
        win = false;
        PuzzleControllers[i].StartTremble();
      }
    }
    return win;
  }

  /// <summary>
  /// Builds every piece's outline in board coordinates, using calcFor in place of the current
  /// position for piece id, and scales each by 0.2. It then tests piece id against every other
  /// piece through edge crossing or containment, a vertex inside, or a shared vertex. When
  /// startAnimIfIntersect is true it keeps going so that more pieces can tremble; otherwise it
  /// returns at the first hit.
  /// </summary>
  private bool IsPolygonIntersect(int id, bool startAnimIfIntersect, Vector3? calcFor = null)
  {
    List<Polygon> ppools = new List<Polygon>();

    for (int k = 0; k < PuzzleControllers.Length; k++)
    {
      PuzzleController contr = PuzzleControllers[k];
      Polygon p = contr.GetPolygonOnBoard(new Vector2(left, top), step, (k == id ? calcFor : null));
      p.Scale(0.2f);
      ppools.Add(p);
    }

    bool intersect = false;

    for (int i = 0; i < ppools.Count; i++)
    {
      if (id != i)
      {
        if (IsPolygonsIntersect(ppools[id], ppools[i]))
        {
          intersect = true;
          if (startAnimIfIntersect)
          {
            PuzzleControllers[i].StartTremble();
          }
          else
          {
            return true;
          }
        }
        else
        {
          //нас могут насквозь проткнуть всякие штуки
          for (int j = 0; j < ppools[id].Points.Count; j++)
          {
            TriangulationPoint point = ppools[id].Points[j];
            bool a = ppools[i].IsPointInside(point);//это не пройдет проверка на IsPolygonsIntersect, т.к. треугольник vs тругольник одной вершиной пересекает
            if (a)
            {
              intersect = true;
            }
            else
            {
              for (int k = 0; k < ppools[i].Points.Count; k++)
              {
                TriangulationPoint compare = ppools[i].Points[k];
                //проверим, не идентичны ли точки
                if ((point.Xf == compare.Xf) && (point.Yf == compare.Yf))
                {
                  intersect = true;
                  if (startAnimIfIntersect)
                  {
                    PuzzleControllers[i].StartTremble();
                  }
                  // One shared vertex is enough, so the scan of the other piece's points stops
                  // here.
                  break;
                }
              }
            }
            if (intersect)
            {
              break;
            }
          }
          if (intersect && !startAnimIfIntersect)
          {
            return true;
          }
        }
      }
    }
    return intersect;
  }

  /// <summary>
  /// Crossing edges count, and so does one outline lying wholly inside the other, checked in both
  /// directions.
  /// </summary>
  private bool IsPolygonsIntersect(Polygon a, Polygon b)
  {
    bool isIntersect = PolygonUtil.PolygonsIntersect2D(a, a.Bounds, b, b.Bounds);
    if (!isIntersect)
    {
      isIntersect = PolygonUtil.PolygonContainsPolygon(a, a.Bounds, b, b.Bounds, false) ||
                    PolygonUtil.PolygonContainsPolygon(b, b.Bounds, a, a.Bounds, false);
    }
    return isIntersect;
  }

  /// <summary>
  /// Builds a debug string such as "Count: 2: [0,0] [1,0]", writing an index placeholder for null
  /// points.
  /// </summary>
  public static string PrintPolygon(Polygon p)
  {
    string o = "Count: " + p.Count + ":";
    for (int i = 0; i < p.Count; i++)
    {
      if (p[i] != null)
      {
        o = o + " [" + p[i].X + "," + p[i].Y + "]";
      }
      else
      {
        o = o + " [{" + i + "} is NULL]";
      }
    }
    return o;
  }

  /// <summary>
  /// Opens the story page for the current game's picture; OnDisable keeps the atlases loaded while
  /// that window is open.
  /// </summary>
  public void ViewButtonOnClick()
  {
    GameStory.StoryPage sp = ModelGame.I.GameStory.GetPage(PuzzleGame.StoryPic);
    StoryWindow.Show(sp, true, false);
  }
}
