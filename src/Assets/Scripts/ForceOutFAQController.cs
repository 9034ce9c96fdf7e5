/*
 * Puts the PvP rating info text from server settings into a scrollable panel and fits the panel's
 * clip area to the screen below a fixed 77-unit top bar.
 */
using UnityEngine;

public class ForceOutFAQController : MonoBehaviour
{
    private const int TOP_PANEL_HEIGHT = 77;
    public UILabel Text;
    public UIPanel Panel;
    public Transform PanelRoot;     //parent of the Panel

    void Start()
    {
        if (ModelGame.I != null)
            Text.text = ModelGame.I.ServerData.SettingsPvpRating.InfoTabText;

        var pos = PanelRoot.transform.localPosition;
        pos.y = -320;
        PanelRoot.transform.localPosition = pos;

        var scrollPanel = Panel.GetComponent<UIDraggablePanel>();
        scrollPanel.ResetPosition();

        var clipMask = Panel.clipRange;
        clipMask.z = UICamera.ScreenWidth2D;
        clipMask.w = UICamera.ScreenHeight2D - TOP_PANEL_HEIGHT;

        // The clip centre is offset by half its size, less the softness, and the panel is then
        // moved by the negated centre, so content at the panel origin sits near the clip's
        // top-left corner.
        clipMask.x = clipMask.z/2 - Panel.clipSoftness.x;
        clipMask.y = -clipMask.w/2 + Panel.clipSoftness.y;

        Panel.clipRange = clipMask;

        Panel.transform.localPosition = new Vector3(-clipMask.x, -clipMask.y, Panel.transform.localPosition.z);
    }
}
