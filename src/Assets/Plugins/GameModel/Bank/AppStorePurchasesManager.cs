using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.Evolution.Protocols;
using ServerData;

namespace Assets.Plugins.GameModel.Bank
{
	// The bank's purchases for real money through the device's store. GetProductsInfo asks the store for the
	// prices of the bank goods (their purchase ids, "|||" between them); the store answers a JSON object
	// { purchase id: { "price", "currency" } } (IOSCallLoadingPaymentsResponce): the goods it lists become
	// valid with the store's price. Buy asks the store to pay a good (the purchase id of its discount, 25 or
	// 50 percent, when there is one); only a paid purchase (IOSCallPaymentSuccessful) gives the good.
	internal class AppStorePurchasesManager
	{
		private const string Separator = "|||";

		private ActionD _onProductsSuccess;
		private ActionD _onProductsFail;

		private static IEnumerable<BankGood> Goods
		{
			get
			{
				foreach (var pair in ModelGame.I.ServerData.BankGoods)
				{
					if (pair.Value.Platform != BankGood.PlatformE.IOS)
						yield return pair.Value;
				}
			}
		}

		public void GetProductsInfo(ActionD onSuccess, ActionD onFail)
		{
			_onProductsSuccess = onSuccess;
			_onProductsFail = onFail;

			var ids = new List<string>();
			foreach (var good in Goods)
			{
				foreach (var id in new[] { good.PurchaseId, good.PurchaseId25, good.PurchaseId50 })
				{
					if (!string.IsNullOrEmpty(id) && !ids.Contains(id))
						ids.Add(id);
				}
			}
			UnityApi.GetProductsInfo(string.Join(Separator, ids.ToArray()));
		}

		public void CallLoadingPaymentsResponce(string data)
		{
			var products = string.IsNullOrEmpty(data) ? null : JsonUtils.Deserialize(data) as Dictionary<string, object>;
			var anyValid = false;
			foreach (var good in Goods)
			{
				object info;
				var product = products != null && !string.IsNullOrEmpty(good.PurchaseId) && products.TryGetValue(good.PurchaseId, out info)
					? info as Dictionary<string, object> : null;
				good.IsValid = product != null;
				if (product == null)
					continue;
				good.StorePrice = JsonUtils.JsonGetString("price", product, "0");
				good.StoreCurrency = JsonUtils.JsonGetString("currency", product, string.Empty);
				anyValid = true;
			}

			var callback = anyValid ? _onProductsSuccess : _onProductsFail;
			_onProductsSuccess = null;
			_onProductsFail = null;
			if (callback != null)
				callback();
		}

		public void Buy(BankGood good, int bonusPercent)
		{
			if (good == null)
				return;
			UnityApi.BuyProduct(PurchaseIdFor(good, bonusPercent));
		}

		private static string PurchaseIdFor(BankGood good, int bonusPercent)
		{
			if (bonusPercent >= 50 && !string.IsNullOrEmpty(good.PurchaseId50))
				return good.PurchaseId50;
			if (bonusPercent >= 25 && !string.IsNullOrEmpty(good.PurchaseId25))
				return good.PurchaseId25;
			return good.PurchaseId;
		}

		public void CallPaymentSuccessful(string purchaseId)
		{
			BankGood paid = null;
			foreach (var good in Goods)
			{
				if (good.PurchaseId == purchaseId || good.PurchaseId25 == purchaseId || good.PurchaseId50 == purchaseId)
				{
					paid = good;
					break;
				}
			}
			if (paid == null)
			{
				Utils.LogWarning("AppStorePurchasesManager: paid an unknown purchase", purchaseId);
				CommandsStreams.Main.OnNext(new BankPaymentResult(false));
				return;
			}

			ModelGame.I.Warehouse.BuyInBank(paid, purchaseId, () => UnityApi.ClosePayment(purchaseId));
			CommandsStreams.Main.OnNext(new BankPaymentResult(true));
		}

		public void CallPaymentFail(string errorMsg)
		{
			Utils.Log("AppStorePurchasesManager: payment failed", errorMsg);
			CommandsStreams.Main.OnNext(new BankPaymentResult(false));
		}
	}
}
