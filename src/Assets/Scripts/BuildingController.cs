using System;
using Assets.Plugins;
using Assets.Plugins.GameModel;
using Evolution;
using Evolution.GameModel;
using Evolution.Protocols.Locations;
using Evolution.Util;
using Yarx;
using Yarx.Collections;
using Yarx.Subjects;

public class BuildingController : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Created in OnEnable and disposed in OnDisable, so it only lives while the panel is enabled.
	/// </summary>
	private CompositeDisposable _subscriptions;
	
	/// <summary>
	/// Holds the build state seen by the last UpdateLevel, so Update can spot the frame where the
	/// build ends and redraw once instead of every frame.
	/// </summary>
	private bool _isBuildProcess;
	
	private UILabel _captionLabel;
	private UnityEngine.Transform _improvePanel;
	private UIGrid _improveRes;
	private UIButton _improveBut;
	private UILabel _improveLabel;
	private UISlider _improveTimer;
	private UILabel _improveTimeLabel;
	private UIButton _dontWaitBut;
	
	private UnityEngine.Transform _incomePanel;
	private UnityEngine.Transform _income;
	private UnityEngine.Transform _capacity;
	
	private UILabel _maxLevelLabel;
	
	public UISprite DontWaitButtonBackSprite;
	public PhraseLabel DontWaitButtonLabel;
	
	public UISprite ImproveButtonBackSprite;
	public PhraseLabel ImproveButtonLabel;
	
	public UnityEngine.GameObject LevelReqGroup;
	
	#region Properties
	internal BuilderController Builder { get; private set; }
	internal ModelBuilding Model { get; set; }
	#endregion
	
	#region Events

	/// <summary>
	/// Disposes the subscription set and clears the field; OnEnable builds a fresh one, so each
	/// enable/disable cycle starts empty.
	/// </summary>
	private void OnDisable()
	{
		Utils.DisposeAndSetNull(ref _subscriptions);
	}
    
    /// <summary>
    /// Rebinds to the building the game is currently showing each time the panel is enabled, finds
    /// the child widgets by name, and routes both buttons' click messages to OnButtonClick on this
    /// object. OnInit runs after the lookups, so an override can already call SetIncome and
    /// SetCapacity, and then UpdateLevel draws the first state.
    /// </summary>
    private void OnEnable()
    {
        Builder = ModelGame.I.CurrentLocation.Builder;
        Model = ModelGame.I.CurrentShownBuilding;
        
        _subscriptions = new CompositeDisposable();
        
        _captionLabel = transform.FindChild("captionLabel").GetComponent<UILabel>();
        
        _improvePanel = transform.FindChild("improvePanel");
	    _improveRes = _improvePanel.FindChild("improveRes").GetComponent<UIGrid>();
	    _improveLabel = _improvePanel.FindChild("improveLabel").GetComponent<UILabel>();
        _improveTimer = _improvePanel.FindChild("improveTimer").GetComponent<UISlider>();
        _improveTimeLabel = _improveTimer.transform.FindChild("timeLabel").GetComponent<UILabel>();
        _dontWaitBut = _improvePanel.transform.FindChild("dontWaitBut").GetComponent<UIButton>();
	    var dwbUBM = _dontWaitBut.GetComponent<UIButtonMessage>();
	    dwbUBM.functionName = "OnButtonClick";
	    dwbUBM.target = gameObject;
        _improveBut = _improvePanel.FindChild("improveBut").GetComponent<UIButton>();
	    var ibUBM = _improveBut.GetComponent<UIButtonMessage>();
	    ibUBM.functionName = "OnButtonClick";
	    ibUBM.target = gameObject;
        
        // The income panel is optional; when it is absent, _income and _capacity stay unassigned,
        // and UpdateLevel checks the same condition before touching the panel.
        _incomePanel = transform.FindChild("incomePanel");
	    if (_incomePanel)
	    {
		    _income = _incomePanel.FindChild("income");
		    _capacity = _incomePanel.FindChild("capacity");
	    }

	    _maxLevelLabel = transform.FindChild("maxLevelLabel").GetComponent<UILabel>();
        
        OnInit();
        UpdateLevel();
    }

	/// <summary>
	/// Rebuilds the panel from the model's current state. It first hides the timer, the skip button
	/// and the level requirement, and stops the button colour tweens, so every branch below starts
	/// from the same neutral look.
	/// </summary>
	private void UpdateLevel()
	{
		LevelReqGroup.ShowWidgetsRecursively(false);
		_improveTimer.gameObject.ShowWidgetsRecursively(false);
		_dontWaitBut.gameObject.ShowWidgetsRecursively(false);
		
		var colorTweener = ImproveButtonBackSprite.gameObject.GetComponent<TweenColor>();
		if (colorTweener != null)
		{
			colorTweener.Reset();
			colorTweener.enabled = false;
			ImproveButtonBackSprite.color = UnityEngine.Color.white;
		}
		colorTweener = ImproveButtonLabel.gameObject.GetComponent<TweenColor>();
		if (colorTweener != null)
		{
			colorTweener.Reset();
			colorTweener.enabled = false;
		}
		
		colorTweener = DontWaitButtonBackSprite.gameObject.GetComponent<TweenColor>();
		if (colorTweener != null)
		{
			colorTweener.enabled = false;
			DontWaitButtonBackSprite.color = UnityEngine.Color.white;
		}
		colorTweener = DontWaitButtonLabel.gameObject.GetComponent<TweenColor>();
		if (colorTweener != null)
		{
			colorTweener.enabled = false;
		}

		if (Model.IsBuildProcess == true)
		{
			_isBuildProcess = true;
			
			_improveLabel.text = ModelGame.I.ServerData.GetPhrase("BuildProcess");
			
			if (_incomePanel)
	            _incomePanel.gameObject.ShowWidgetsRecursively(false);
		}
		else
		{
			_isBuildProcess = false;
			
			_improveLabel.text = ModelGame.I.ServerData.GetPhrase("MainBaseNextLevelCost");
			
			if (_incomePanel)
	            _incomePanel.gameObject.ShowWidgetsRecursively(true);
		}
		
		if (Model.NextLevel != null)
	    {
			// Showing the improve panel recursively also re-shows its children, including the
			// timer and the skip button hidden above. The non-building branch hides them again
			// further down.
			_improvePanel.gameObject.ShowWidgetsRecursively(true);
			LevelReqGroup.ShowWidgetsRecursively(false);
			
			// While building, the improve button and resource grid are hidden. The skip button is
			// enabled only if the warehouse holds the complete-build price, whose first item
			// supplies the resource type and second the amount displayed.
			if (Model.IsBuildProcess == true)
			{
                var price = Model.GetCompleteBuildPrice();
                _dontWaitBut.isEnabled = ModelGame.I.Warehouse.Has(price);
                if (_dontWaitBut.isEnabled)
                {
	                Utils.SetSprite(DontWaitButtonBackSprite, "button_green", true);
	                DontWaitButtonLabel.color = new UnityEngine.Color32(170, 208, 42, 255);
                }
                else
                {
	                Utils.SetSprite(DontWaitButtonBackSprite, "button_gray", true);
	                DontWaitButtonLabel.color = new UnityEngine.Color32(106, 104, 63, 255);
                }
                BuildingItemController.SetResCellData(_dontWaitBut.transform.FindChild("price").gameObject, price.Item1.Type, price.Item2.ToString(), string.Empty);
                
			    _improveRes.gameObject.ShowWidgetsRecursively(false);
	            _improveBut.gameObject.ShowWidgetsRecursively(false);
			}
			else
			{
				// Player-level gate: if the next level needs player level 5 and the player is at
				// 4, the requirement group shows "5" and the button turns gray. OnButtonClick
				// repeats this comparison, so a gray button does nothing.
				if (Model.NextLevel.Building.PlayerLevel > ModelGame.I.Player.Level.CurrentValue)
				{
					LevelReqGroup.ShowWidgetsRecursively(true);
					Utils.FindChildByName(LevelReqGroup.transform, "LevelLabel").GetComponent<UILabel>().text = Model.NextLevel.Building.PlayerLevel.ToString();
					
			        _improveRes.gameObject.ShowWidgetsRecursively(false);
					_improveLabel.enabled = false;
					_improveRes.enabled = false;
					
					Utils.SetSprite(ImproveButtonBackSprite, "button_gray", true);
					ImproveButtonBackSprite.color = UnityEngine.Color.white;
					ImproveButtonLabel.color = Constants.ColorsValues[Constants.ColorsNames.ButtonGrayText];
				}
				else
				{
					_improveLabel.enabled = true;

					Utils.SetSprite(ImproveButtonBackSprite, "button_green", true);
					ImproveButtonBackSprite.color = UnityEngine.Color.white;
					ImproveButtonLabel.color = Constants.ColorsValues[Constants.ColorsNames.ButtonGreenText];
					_improveRes.enabled = true;
					
					LevelReqGroup.ShowWidgetsRecursively(false);
			        _improveRes.gameObject.ShowWidgetsRecursively(true);
			        BuildingItemController.FillResourcesGrid(Model, _improveRes, false, false);
				}
			    _improveTimer.gameObject.ShowWidgetsRecursively(false);
	            _dontWaitBut.gameObject.ShowWidgetsRecursively(false);
			}
	    	_maxLevelLabel.gameObject.ShowWidgetsRecursively(false);
	    }
	    else
	    {
			// With no next level, only the max-level label remains visible in place of the improve
			// panel.
			_improvePanel.gameObject.ShowWidgetsRecursively(false);
	        _maxLevelLabel.gameObject.ShowWidgetsRecursively(true);
	    }
		
		_captionLabel.text = Model.Title;
	}

    /// <summary>
    /// Both buttons reach this method through the UIButtonMessage targets set in OnEnable; the
    /// sender is matched against each button's GameObject.
    /// </summary>
    private void OnButtonClick(UnityEngine.GameObject sender)
    {
	    if (sender == _improveBut.gameObject)
	    {
		    var show = true;
		    if (Model.NextLevel.Building.PlayerLevel > ModelGame.I.Player.Level.CurrentValue)
		    {
			    show = false;
		    }

		    // StartBuild is only called when the level requirement is met, and the panel is
		    // redrawn only when it reports success.
		    if (show && Model.StartBuild(sender))
		    {
			    UpdateLevel();
		    }
	    }
		
		if (sender == _dontWaitBut.gameObject)
	    {
            // After a successful instant completion, the changed building is published on the main
            // command stream before the redraw, and then the subclass refreshes its level-specific
            // data.
            if (Model.CompleteBuild(_dontWaitBut.transform))
            {
				CommandsStreams.Main.OnNext(new LocationCurrentBuildingChange { Building = Model });

				UpdateLevel();
				OnUpdateLevel();
            }
	    }
    }
    
	/// <summary>
	/// Both setters write into the optional income panel's cells, so they depend on that panel
	/// having been found in OnEnable.
	/// </summary>
	protected void SetIncome(ServerData.Item.TypeE typeItem, string income, string bonus)
	{
		BuildingItemController.SetResCellData(_income.gameObject, typeItem, income, bonus);
	}

	protected void SetCapacity(ServerData.Item.TypeE typeItem, string income, string bonus)
	{
		BuildingItemController.SetResCellData(_capacity.gameObject, typeItem, income, bonus);
	}

    /// <summary>
    /// Each frame while building, this drives the slider from the timer's 0–1 progress and formats
    /// the hours, minutes and seconds left into the BuildTime phrase. Once the model is out of the
    /// build state and normal, _isBuildProcess is still true from the last redraw, so the else
    /// branch fires once; UpdateLevel then clears the flag.
    /// </summary>
    protected void Update()
    {
        if (Model.IsBuildProcess)
        {
	        _improveTimer.sliderValue = Model.BuildTimer.Progress01;

            int h, m, s;
			TimeEvents.Main.GetTimeToEnd(Model.BuildTimer, out h, out m, out s);
            _improveTimeLabel.text = string.Format(ModelGame.I.ServerData.GetPhrase("BuildTime"), h, m, s);
        }
	    else if (_isBuildProcess && Model.IsNormal)
        {
    		UpdateLevel();
    		OnUpdateLevel();
        }
		
		// Setting _isAnimated and _startAnimTime schedules a single redraw 2.5 seconds after the
		// start time.
		if (_isAnimated && UnityEngine.Time.time - _startAnimTime >= 2.5f)
		{
			_isAnimated = false;
			UpdateLevel();
		}
    }

    private void OnLevelReqClick()
    {
        // Anchors the LevelRequired message box at the requirement group's screen position.
        GUIController.I.ShowMessageBox("LevelRequired", "Close", null, false, GUIController.CalculateScreenPoint(LevelReqGroup.gameObject));
    }
    
    #endregion

	protected bool _isAnimated;
	protected float _startAnimTime;

    /// <summary>
    /// Hook that runs once per enable, after the widget lookups and before the first UpdateLevel.
    /// </summary>
    protected virtual void OnInit()
    {
    }

    /// <summary>
    /// Hook that runs after a build finishes, either when Update detects the end or after a
    /// successful skip. The redraws in OnEnable, after StartBuild and after the animation delay do
    /// not call it.
    /// </summary>
    protected virtual void OnUpdateLevel()
    {
    }
}
