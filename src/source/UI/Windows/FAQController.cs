/*
 * Fills the FAQ label with every server FAQ entry in ascending Order, each question coloured and
 * followed by its answer. It then sizes the scroll panel's clip area to the screen below the top
 * bar.
 */
using System.Linq;
using System.Text;
using UnityEngine;

public class FAQController : MonoBehaviour
{
    private const int TOP_PANEL_HEIGHT = 77;

    public UILabel Text;
    public UIPanel Panel;
    public Transform PanelRoot;

    void Start()
    {
        if (ModelGame.I != null)
        {
            var faq = new StringBuilder();
            var faqList = ModelGame.I.ServerData.FaqQuestions.Values.OrderBy(v => v.Order).ToList();

            // Puts a blank line between entries but none before the first.
            bool first = true;
            foreach (var el in faqList)
            {

                if (first)
                {
                    first = false;
                }
                else
                {
                    faq.AppendLine();
                }

                // NGUI colour tags: the question gets this colour, and [-] returns the answer to
                // the previous colour.
                faq.Append("[ECE9DE]");
                faq.AppendLine(el.Question);

                faq.Append("[-]");
                faq.AppendLine(el.Answer);
            }
            Text.text = faq.ToString();
        }

        Vector3 pos = PanelRoot.transform.localPosition;

        pos.y = -38f;

        PanelRoot.transform.localPosition = pos;

        var pan = Panel.GetComponent<UIDraggablePanel>();

        pan.ResetPosition();

        // The clip spans the screen width and the height minus the 77-unit top bar. Its centre is
        // offset by half the size less the softness, and the panel moves by the opposite amount;
        // width 1024 with no softness gives x = 512.
        Vector4 rect = Panel.clipRange;
        rect.z = UICamera.ScreenWidth2D;
        rect.w = UICamera.ScreenHeight2D - TOP_PANEL_HEIGHT;
        rect.x = rect.z / 2f - Panel.clipSoftness.x;
        rect.y = -rect.w / 2f + Panel.clipSoftness.y;
        Panel.clipRange = rect;
        Panel.transform.localPosition = new Vector3(-rect.x, -rect.y, Panel.transform.localPosition.z);
    }
}
