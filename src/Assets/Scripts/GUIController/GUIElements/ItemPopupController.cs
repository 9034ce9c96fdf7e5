/*
 * Popup for items gained: after the base setup it shows the item icon and, except for flag items,
 * a "+ count" label beside either a buff-days phrase or the total owned.
 */
using UnityEngine;

public class ItemPopupController : BasePopupController
{
	public UISprite ItemIcon;
	public UILabel Count;
	public UILabel TotalCount;

	public void Init(ServerData.Item item, int count, int totalCount, bool isBuff, Vector3 startPoint, bool preferCorner)
	{
        Init(startPoint, preferCorner);

		GameController.SetItemSprite(ItemIcon,item.Picture.GetIconNameFromGarbage());

        // Flag items show no counts, so both labels are blanked and the icon moves to the centre,
        // keeping its z.
        if (item.Type == ServerData.Item.TypeE.Flag)
        {
            Count.text = TotalCount.text = string.Empty;
            var pos = ItemIcon.transform.localPosition;
            ItemIcon.transform.localPosition = new Vector3(0, 0, pos.z);
        }
        else
        {
            if (isBuff)
            {
                TotalCount.text = ModelGame.I.ServerData.GetPhrase("ItemPopupBuffDays");
                Count.text = Utils.F("+ {0}", count);
            }
            else
            {
                var format = ModelGame.I.ServerData.GetPhrase("ItemPopupTotalCount");
                TotalCount.text = Utils.F(format, totalCount);
                Count.text = Utils.F("+ {0}", count);
            }
        }
	}
}
