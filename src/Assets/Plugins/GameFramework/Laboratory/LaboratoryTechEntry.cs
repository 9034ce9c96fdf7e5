/*
 * Shows one laboratory technology as a list entry. Init stores the Tech, then Invalidate fills in
 * the icon, the title and a status badge chosen from the tech's completion, acceptance and
 * conditions. Pressing the entry highlights it, and releasing clears the highlight. A click
 * accepts the tech and opens the tech window for it. Other code can call the static Select to
 * apply the same highlight to its own sprites.
 */
using System.Linq;

using UnityEngine;

using Evolution.GameModel.Technologies;

using static Assets.Plugins.GameModel.Constants;

using ServerData;

public class LaboratoryTechEntry: MonoBehaviour
{
	#region Properties

	private Vector3 _iconSize;

	public UISprite Icon;

	public UISprite IconFrame;

	public UISprite SelSprite;

	public UILabel TitleLabel;

	public Transform StateRoot;

	public UILabel StateLabel;

	public UISprite StateSprite;

	public UILabel StateLabel2;

	internal Tech Tech { get; private set; }

	#endregion

	#region MonoBehaviour overrides

	void Awake()
	{
		// Stores the icon's scale shrunk by 10 on x and y, so 80x80 becomes 70x70. Invalidate
		// stretches every icon to this size, so Awake must run before Init.
		_iconSize = Icon.transform.localScale - new Vector3(1, 1, 0) * 10;
	}

	#endregion

	#region Methods

	// Use this for initialization
	internal void Init(Tech tech)
	{
		Tech = tech;

		Invalidate();
	}

	public static void Select(bool select, UISprite SelSprite, UISprite IconFrame, UILabel TitleLabel)
	{
		SelSprite.enabled = select;

		IconFrame.enabled = select;

		Utils.SetSprite(IconFrame, select ? "cross_hair_frame_boss" : "GrayClass", true);

		TitleLabel.SetNamedColor(select ? ColorsNames.MenuItemActiveNameColor : ColorsNames.ButtonOrangeText);
	}
	private void Select(bool select)
	{
		Select(select, SelSprite, IconFrame, TitleLabel);
	}

	private void OnItemDown(GameObject sender)
	{
		Select(true);
	}

	private void OnItemUp(GameObject sender)
	{
		Select(false);
	}

	private void OnItemClick(GameObject sender)
	{
		Tech.Accept();

		// Show puts the tech into the window's static CurTech and switches the GUI; the window
		// reads CurTech when it is enabled.
		LaboratoryTechWindow.Show(Tech);
	}

	#endregion

	#region Interface

	public void Invalidate()
	{
		GameController.SetItemSprite(Icon, Tech.Picture.GetIconNameFromGarbage());
		Utils.StretchSprite(Icon, _iconSize);

		TitleLabel.text = Tech.Title;

		// Badge order is: researched text, then a "NEW" badge for an unaccepted tech, then the
		// blocking-parent text, then progress of the first incomplete explicit condition, then
		// progress of the first explicit condition, else nothing.
		if (Tech.Completed)
		{
			StateRoot.gameObject.SetActive(false);
			StateLabel2.enabled = true;

			StateLabel2.text = ModelGame.I.ServerData.GetPhrase("TechResearched");
			StateLabel2.SetNamedColor(ColorsNames.Bisque4);
		}
		else if (!Tech.IsAccepted)
		{
			StateRoot.gameObject.SetActive(true);
			StateLabel2.enabled = false;

			Utils.SetSprite(StateSprite, "QuestButton", true);
			StateLabel.text = "NEW";
		}
		else
		{
			var explicitConds = Tech.GetExplicitConditions(SelectionType.All);
			// Null when every explicit condition is completed or there are none.
			var condQuest = explicitConds.Find(a => !a.Completed);

			var parentTechCond = Tech.GetTechConditions(-1, SelectionType.OnlyIncompleted).FirstOrDefault();
			if (parentTechCond != null)
			{
				StateRoot.gameObject.SetActive(false);
				StateLabel2.enabled = true;

				StateLabel2.text = ModelGame.I.ServerData.GetPhrase("TechParentBound");
				StateLabel2.SetNamedColor(ColorsNames.ButtonOrangeText);
			}
			else if (condQuest != null)
			{
				StateRoot.gameObject.SetActive(true);
				StateLabel2.enabled = false;

				Utils.SetSprite(StateSprite, "questCountBack", true);
				StateLabel.text = Utils.F("{0}/{1}", condQuest.IterNum, condQuest.IterCount);
			}
			else if (explicitConds.Count > 0) // остались необработанные условия научиться
			{
				StateRoot.gameObject.SetActive(true);
				StateLabel2.enabled = false;

				Utils.SetSprite(StateSprite, "QuestButton", true);
				// Reached only when every explicit condition is completed, so it shows the first
				// one's full count, such as 3/3.
				StateLabel.text = Utils.F("{0}/{1}", explicitConds[0].IterNum, explicitConds[0].IterCount);
			}
			else
			{
				StateRoot.gameObject.SetActive(false);
				StateLabel2.enabled = false;
			}
		}
		
		// Each refresh clears the highlight, even in the middle of a press.
		Select(false);
	}

	#endregion
}
