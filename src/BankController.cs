/*
 * Shows one entry per bank good, ordered by Number, and redraws them when the store's price answer
 * arrives. Enabling first draws from the data already held, then asks for fresh prices. A failed
 * payment shows a message box.
 */
using System.Linq;
using Assets.Plugins.Evolution.Protocols;
using Evolution.Protocols.Game;
using UnityEngine;
using Yarx;

/// <summary>The bank window (GUIType.Bank): one BankEntryController a bank good, asking the store for their prices.</summary>
public class BankController : MonoBehaviour
{
	public UIGrid Grid;
	public GameObject BankEntryPrefab;

	private CompositeDisposable _subscriptions;

	private void OnEnable()
	{
		// Subscribes before the price request is sent, so the answer cannot arrive unheard.
		_subscriptions = new CompositeDisposable
		{
			CommandsStreams.Main.Subscribe<BankPricesAnswerSuccess>(msg => Refresh()),
			CommandsStreams.Main.Subscribe<BankPaymentResult>(OnBankPaymentResult)
		};
		Refresh();
		CommandsStreams.Main.OnNext(new AskForBankPrices());
	}

	private void OnDisable()
	{
		Utils.DisposeAndSetNull(ref _subscriptions);
	}

	private void Refresh()
	{
		var goods = ModelGame.I.ServerData.BankGoods.Values.OrderBy(g => g.Number).ToList();
		for (var i = 0; i < goods.Count; i++)
		{
			// Reuses grid children by index and creates only the missing ones, named bank_01,
			// bank_02 and so on.
			var entry = i < Grid.transform.childCount ? Grid.transform.GetChild(i).gameObject
				: BankEntryPrefab.MakeGameObj(Grid.transform, Utils.F("bank_{0:D2}", i + 1), true);
			entry.GetComponent<BankEntryController>().InitEntry(goods[i]);
		}
		Grid.Reposition();
	}

	private void OnBankPaymentResult(BankPaymentResult msg)
	{
		if (!msg.Success)
			GUIController.I.ShowMessageBox("BankPaymentFailed", "Ok", null, false);
	}
}
