/*
 * Fills a scrolling credits panel from the server's developer entries and sizes its clip area to
 * the screen below a top bar. Entries are sorted by Order and separated by a blank line. Without a
 * ModelGame instance the text is left as it is, but the layout is still applied.
 */
using System.Linq;
using Assets.Plugins.Evolution.Util;
using Evolution;
using JetBrains.Annotations;
using UnityEngine;
using Yarx;

public class DevelopersController : MonoBehaviour
{
    private const int TOP_PANEL_HEIGHT = 77;

    public UILabel Text;

    public UIPanel Panel;

    public Transform PanelRoot;

    private void Start()
    {
        if (ModelGame.I != null)
        {
            var sb = new System.Text.StringBuilder();
            var data = ModelGame.I.ServerData.Developers.Values.OrderBy(v => v.Order).ToList();

            var useSpace = false;
            foreach (var d in data)
            {
                if (useSpace)
                {
                    sb.AppendLine();
                }
                else
                {
                    useSpace = true;
                }
                // NGUI colour markup tints only the role line; [-] ends the tint before the entry
                // text.
                sb.Append("[ECE9DE]")
                    .AppendLine(d.Role)
                    .Append("[-]")
                    .AppendLine(d.Text);
            }

            Text.text = sb.ToString();
        }

        var pos = PanelRoot.transform.localPosition;
        pos.y = -38;
        PanelRoot.transform.localPosition = pos;

        var drag = Panel.GetComponent<UIDraggablePanel>();
        drag.ResetPosition();

        var cr = Panel.clipRange;
        cr.z = UICamera.ScreenWidth2D; //Width
        cr.w = UICamera.ScreenHeight2D - TOP_PANEL_HEIGHT; //Height
        cr.x = 0; //X
        // Puts the clip's top edge at the panel origin plus softness. For example, screen height
        // 640 with zero softness gives clip height 563 and y -281.5. The panel is then shifted by
        // the opposite amount.
        cr.y = -cr.w/2 + Panel.clipSoftness.y;
        Panel.clipRange = cr;
        Panel.transform.localPosition = new Vector3(-cr.x, -cr.y, Panel.transform.localPosition.z);
    }
}
