/*
 * Shows one turret slot on the radar screen. A built turret shows its own icon on an olive frame
 * with the plus hidden, while an empty slot shows a sepia placeholder on an orange frame with the
 * plus shown. Clicking the frame goes back and navigates to that turret.
 */
using Evolution.GameModel;
using UnityEngine;


public class RadarTurretController : MonoBehaviour
{
	#region Fields

	private static readonly Vector2 cMaxIconSize = new Vector2(110, 80);


	public UISprite Frame;

    /// <summary>
    /// Иконка
    /// </summary>
    public UISprite Icon;

	public UISprite Plus;

	public Transform TopChild;

	internal ModelBuildingTurel Turel { get; private set; }

	#endregion

    /// <summary>
    /// Определяем параметры иконки
    /// </summary>
    internal void Init(ModelBuildingTurel turel)
	{
		Turel = turel;
		if (turel.CurrentLevel != null)
        {
            Utils.SetSprite(Icon, turel.IconName);
            Utils.SetSprite(Frame, "frame_olive");
			Plus.enabled = false;
        }
        else
        {
            Utils.SetSprite(Icon, "turet_sepia");
            Utils.SetSprite(Frame, "frame_orange");
            Plus.enabled = true;
        }
        Utils.StretchSprite(Icon, new Vector2(120, 90), false, false);
    }

    private void OnFrameClick(GameObject sender)
    {
        GUIController.I.Back();
        ModelGame.I.GoTo(Turel);

    }
}
