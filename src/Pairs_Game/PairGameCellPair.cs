/*
 * Pairs two card buttons under one Id, forwards each command to both, and combines their states
 * for queries. ClickHandler hands the clicked button to the controller.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class PairGameCellPair : MonoBehaviour
{
	public string Id;
	public PairGameButton[] Pair;

	private void ClickHandler(GameObject obj)
	{
		// Null objects, objects without a PairGameButton, and a PairGameController.I that converts
		// to false all end here without a call.
		if (obj == null)
		{
			return;
		}
		PairGameButton component = obj.GetComponent<PairGameButton>();
		if (!(component == null) && (bool)PairGameController.I)
		{
			PairGameController.I.ProcessCells(component);
		}
	}

	public void SetCell(Vector3 first, Vector3 second)
	{
		// Both buttons receive this pair's Id, which lets two clicked cards be compared as a
		// match.
		Pair[0].SetCell(first, Id);
		Pair[1].SetCell(second, Id);
	}

	public void ShowBoth()
	{
		Pair[0].Show();
		Pair[1].Show();
	}

	public void SetAllGreen()
	{
		Pair[0].SetOverlay("o_green");
		Pair[1].SetOverlay("o_green");
	}

	public void FlashOverlay()
	{
		Pair[0].FlashOverlay();
		Pair[1].FlashOverlay();
	}

	public void HideBoth()
	{
		Pair[0].Hide();
		Pair[1].Hide();
	}

	public bool IsBothNotHidden()
	{
		// True for any mix of Showed, Open or Inactive, not only for two face-up cards.
		return Pair[0].State != PairGameButton.StateE.Hidden && Pair[1].State != PairGameButton.StateE.Hidden;
	}

	public bool IsBothOpened()
	{
		return Pair[0].State == PairGameButton.StateE.Open && Pair[1].State == PairGameButton.StateE.Open;
	}

	public bool IsBothShowed()
	{
		return Pair[0].State == PairGameButton.StateE.Showed && Pair[1].State == PairGameButton.StateE.Showed;
	}

	public void ToHell()
	{
		PairGameButton[] pair = Pair;
		foreach (PairGameButton pairGameButton in pair)
		{
			pairGameButton.ToHell();
		}
	}
}
