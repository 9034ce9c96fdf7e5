using UnityEngine;

// The promo code box of the options: the player types a code and sends it (PromoCodesManager sends it to
// the server; the options screen shows the answer).
public class PromoCodePopup : ModalControllerBase
{
	public UIInput CodeInput;

	public void Init()
	{
		ModelGame.I.PromoCodes.PrepareForView();
		if (CodeInput != null)
			CodeInput.text = string.Empty;
	}

	private void OnSendClick(GameObject sender)
	{
		var code = CodeInput == null ? string.Empty : CodeInput.text.Trim();
		// The popup closes first either way; an empty or whitespace-only code is not sent.
		GUIController.I.HideModal();
		if (code.Length > 0)
			ModelGame.I.PromoCodes.SendPromoCode(code);
	}

	private void OnCloseClick(GameObject sender)
	{
		GUIController.I.HideModal();
	}
}
