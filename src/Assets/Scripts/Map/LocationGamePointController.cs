/*
 * Drives one map marker for a game point: Init picks icon, label, arrow, border and optional
 * picture sprites from whether the point is available and whether it carries a hack minigame or a
 * puzzle. HideAnim and ShowAnim reset scale and collider and arm a timer that Update advances to
 * scale the marker through AnimationCurve over half a second. OnFrameClick shows a not-available
 * message or hands the point's game to LocationExplorer.
 */
using System;
using Evolution.GameModel.LocationExplorer;
using Evolution.Protocols.Game;
using Evolution.Util;
using UnityEngine;

 public class LocationGamePointController : MonoBehaviour
 {
   public UISprite Icon;
   public PhraseLabel IconLabel;
   public AnimationCurve AnimationCurve;
   public AnimationCurve AnimationCurve2;
   public GameObject DefaultArrow;
   public UISprite DefaultArrowSprite;
   public UISprite Border;
   private float _animTime;

   public GamePoint GamePoint { get; private set; }

   /// <summary>
   /// Seconds elapsed in the hide animation, with -1 meaning idle; _showAnim works the same way.
   /// </summary>
   private float _hideAnim = -1f;
   private float _showAnim = -1f;
   public GameObject BottomPicture;
   public UISprite Picture;
   public UISprite CrosshairImage;
   public UISprite CrosshairArrow;
   public Collider BottomCollider;

   public void Init(GamePoint gamePoint)
   {
     GamePoint = gamePoint;

     this.transform.localScale = Vector3.one;
     // Cancels a running hide so Update does not keep shrinking a reused marker.
     _hideAnim = -1f;
     this.BottomCollider.enabled = true;


     this.DefaultArrowSprite.SetSprite(!gamePoint.Available ? "arrow_gray" : "arrow_orange");
     this.Border.SetSprite(!gamePoint.Available ? "OliveBack" : "cross_hair_frame_boss");

     // A hack game wins over a puzzle; with neither, the icon, label, picture and arrow keep
     // whatever an earlier Init left.
     if (gamePoint.HackGame != null)
     {
       this.Icon.SetSprite(!gamePoint.Available ? "break_game_icon_disabled" : "break_game_icon");
       this.IconLabel.SetPhrase("BreakLabel");
       this.DefaultArrow.SetActive(true);

       if (gamePoint.HackGame.Minigame.Image != String.Empty)
       {
         BottomPicture.SetActive(true);
         this.Picture.SetSprite(gamePoint.HackGame.Minigame.Image.GetIconNameFromGarbage());
         DefaultArrow.SetActive(false);
       }
       else
       {
         BottomPicture.SetActive(false);
         DefaultArrow.SetActive(true);
       }
     }
     else if (gamePoint.Puzzle != null)
     {
       this.Icon.SetSprite(!gamePoint.Available ? "SearchIconGray" : "SearchIcon");
       this.IconLabel.SetPhrase("PuzzleLabel");

       if (gamePoint.Puzzle.PuzzleGame.Image != String.Empty)
       {
         BottomPicture.SetActive(true);
         this.Picture.SetSprite(gamePoint.Puzzle.PuzzleGame.Image.GetIconNameFromGarbage());
         DefaultArrow.SetActive(false);
       }
       else
       {
         BottomPicture.SetActive(false);
         DefaultArrow.SetActive(true);
       }
     }

     // Crosshair sprites are only set when the picture is showing.
     if (BottomPicture.activeSelf)
     {
       CrosshairArrow.SetSprite(!gamePoint.Available ? "arrow_gray" : "arrow_orange");
       CrosshairImage.SetSprite(!gamePoint.Available ? "cross_hair_gray" : "cross_hair_boss");
     }
   }

   private void AnimateShow(float alpha)
   {
     this.transform.localScale = Vector3.one * alpha;
   }

   private void Update()
   {
     if (_hideAnim >= 0f)
     {
       // Normalises elapsed time to half a second: after 0.25 s x is 0.5, and once x reaches 1
       // this frame is applied and the timer returns to -1.
       var x = Mathf.Clamp(_hideAnim/0.5f, 0f, 1f);
       AnimateShow(this.AnimationCurve.Evaluate(x));
       if (x < 1f)
         _hideAnim += Time.deltaTime;
       else
         _hideAnim = -1f;
     }

     if (_showAnim >= 0f)
     {
       var x = Mathf.Clamp(_showAnim/0.5f, 0f, 1f);
       // Show plays the same curve backwards, at 1 - x.
       AnimateShow(this.AnimationCurve.Evaluate(1f - x));
       if (x < 1f)
         _showAnim += Time.deltaTime;
       else
         _showAnim = -1f;
     }
   }

   private void OnFrameClick(GameObject sender)
   {
     if(!GamePoint.Available)
     {
       GUIController.I.ShowMessageBox("TrashGamePointNotAvailable", "OK",
         () =>
       {
       }
       , false,
         GUIController.CalculateScreenPoint(this.gameObject));

       return;
     }

     if (GamePoint.HackGame != null)
     {
       var minigameContext = new MinigameContext(GamePoint);
       LocationExplorer.RunGame(GamePoint.HackGame.Minigame, minigameContext);
     }
     else if (GamePoint.Puzzle != null)
     {
       var minigameContext = new MinigameContext(GamePoint);
       LocationExplorer.RunGame(GamePoint.Puzzle.PuzzleGame, minigameContext);
     }
   }

   public void HideAnim(bool start = true)
   {
     // Cancels a running show and starts from full scale, with the collider off at once. With
     // start false the marker simply stays at full scale.
     _showAnim = -1f;
     AnimateShow(1f);
     BottomCollider.enabled = false; 
     if (start)
   _hideAnim = 0f;
   }

   public void ShowAnim(bool start = true)
   {
     _hideAnim = -1f;
     // Starts from zero scale with the collider on; with start false it stays at zero scale.
     AnimateShow(0f);
     BottomCollider.enabled = true; 
     if (start)
       _showAnim = 0f;
   }
 }
