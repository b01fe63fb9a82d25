// Stand-in for Unity IAP (in-app purchasing). Billing answers unpaid: UnityPurchasing.Initialize fails
// on the next frame (PurchasingUnavailable). Only a test's own call to StandIn.Billing can make an
// initialisation succeed (with the configured products) and a purchase succeed (ProcessPurchase is then
// called with the receipt the test gives); any other purchase fails with PaymentDeclined.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable = 0, NonConsumable = 1, Subscription = 2 }
	public enum InitializationFailureReason { PurchasingUnavailable = 0, NoProductsAvailable = 1, AppNotKnown = 2 }
	public enum PurchaseFailureReason { PurchasingUnavailable = 0, ExistingPurchasePending = 1, ProductUnavailable = 2, SignatureInvalid = 3, UserCancelled = 4, PaymentDeclined = 5, DuplicateTransaction = 6, Unknown = 7 }
	public enum PurchaseProcessingResult { Complete = 0, Pending = 1 }
	public enum Result { True = 0, False = 1, Unsupported = 2 }

	public interface IPurchasingModule { }
	public interface IExtensionProvider { }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase (string productId);
		void ConfirmPendingPurchase (Product product);
	}

	public interface IStoreListener
	{
		void OnInitialized (IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed (InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs e);
		void OnPurchaseFailed (Product i, PurchaseFailureReason p);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance () { return new StandardPurchasingModule (); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition> ();

		public static ConfigurationBuilder Instance (IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder (); }

		public ConfigurationBuilder AddProduct (string id, ProductType type)
		{
			if (products.All (p => p.id != id)) products.Add (new ProductDefinition (id, type));
			return this;
		}
	}

	public abstract class UnityPurchasing
	{
		public static void Initialize (IStoreListener listener, ConfigurationBuilder builder) { StandIn.Billing.Initialize (listener, builder.products); }
	}

	public class ProductDefinition
	{
		public ProductDefinition (string id, ProductType type) { this.id = id; this.type = type; }

		public string id { get; private set; }
		public ProductType type { get; private set; }
	}

	public class ProductMetadata
	{
		public ProductMetadata (string priceString) { localizedPriceString = priceString; }

		public string localizedPriceString { get; private set; }
	}

	public class Product
	{
		internal Product (ProductDefinition definition, ProductMetadata metadata, string receipt)
		{
			this.definition = definition; this.metadata = metadata; this.receipt = receipt;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		/// <summary>The purchase receipt (JSON), null while the product is not owned.</summary>
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		internal ProductCollection (Product[] all) { this.all = all; }

		public Product[] all { get; private set; }
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs (Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

		public Product purchasedProduct { get; private set; }
	}

	/// <summary>Reads the subscription state from an owned product's receipt: a receipt exists only after a
	/// purchase (which only a test can make succeed). A GooglePlay receipt's Payload.json may give
	/// purchaseTime (ms since 1970) and autoRenewing, and its developerPayload is_free_trial.</summary>
	public class SubscriptionManager
	{
		readonly Product _product;

		public SubscriptionManager (Product product, string intro_json) { _product = product; }

		public SubscriptionInfo getSubscriptionInfo ()
		{
			if (string.IsNullOrEmpty (_product.receipt)) return null;
			var json = Field (Field (MiniJson.JsonDecode (_product.receipt), "Payload"), "json");
			object purchaseTime, autoRenewing, freeTrial;
			var purchase = json as Dictionary<string, object> ?? new Dictionary<string, object> ();
			var developer = Field (json, "developerPayload") as Dictionary<string, object> ?? new Dictionary<string, object> ();
			return new SubscriptionInfo (
				_product.definition.id,
				purchase.TryGetValue ("purchaseTime", out purchaseTime) ? DateTimeOffset.FromUnixTimeMilliseconds (Convert.ToInt64 (purchaseTime)).UtcDateTime : DateTime.UtcNow,
				!purchase.TryGetValue ("autoRenewing", out autoRenewing) || (autoRenewing as bool? ?? false),
				developer.TryGetValue ("is_free_trial", out freeTrial) && (freeTrial as bool? ?? false));
		}

		/// <summary>A member of a JSON object, decoding it when it is itself JSON text.</summary>
		static object Field (object node, string name)
		{
			object value;
			var obj = node as Dictionary<string, object>;
			if (obj == null || !obj.TryGetValue (name, out value)) return null;
			return value is string && ((string)value).TrimStart ().StartsWith ("{") ? MiniJson.JsonDecode ((string)value) : value;
		}
	}

	public class SubscriptionInfo
	{
		readonly string _productId;
		readonly DateTime _purchaseDate;
		readonly bool _autoRenewing, _freeTrial;

		internal SubscriptionInfo (string productId, DateTime purchaseDate, bool autoRenewing, bool freeTrial)
		{
			_productId = productId; _purchaseDate = purchaseDate; _autoRenewing = autoRenewing; _freeTrial = freeTrial;
		}

		public string getProductId () { return _productId; }
		public DateTime getPurchaseDate () { return _purchaseDate; }
		public DateTime getExpireDate () { return DateTime.MaxValue; }
		public TimeSpan getRemainingTime () { return DateTime.MaxValue - DateTime.UtcNow; }
		public Result isSubscribed () { return Result.True; }
		public Result isExpired () { return Result.False; }
		public Result isCancelled () { return _autoRenewing ? Result.False : Result.True; }
		public Result isAutoRenewing () { return _autoRenewing ? Result.True : Result.False; }
		public Result isFreeTrial () { return _freeTrial ? Result.True : Result.False; }
		public Result isIntroductoryPricePeriod () { return Result.False; }
		public string getIntroductoryPrice () { return "not available"; }
		public TimeSpan getIntroductoryPricePeriod () { return TimeSpan.Zero; }
		public long getIntroductoryPricePeriodCycles () { return 0; }
	}
}

namespace StandIn
{
	using UnityEngine.Purchasing;

	/// <summary>The billing service behind the Unity IAP stand-in. It answers unpaid unless a test says otherwise.</summary>
	public static class Billing
	{
		class Store : IStoreController, IExtensionProvider
		{
			public IStoreListener listener;
			public ProductCollection products { get; set; }

			public void InitiatePurchase (string productId)
			{
				Product product = products.all.FirstOrDefault (p => p.definition.id == productId);
				string receipt = _approvedReceipt;
				_approvedReceipt = null;
				Later (() =>
				{
					if (product == null) listener.OnPurchaseFailed (null, PurchaseFailureReason.ProductUnavailable);
					else if (receipt == null) listener.OnPurchaseFailed (product, PurchaseFailureReason.PaymentDeclined);
					else
					{
						product.receipt = receipt;
						if (listener.ProcessPurchase (new PurchaseEventArgs (product)) == PurchaseProcessingResult.Complete) confirmedPurchases.Add (productId);
					}
				});
			}

			public void ConfirmPendingPurchase (Product product) { confirmedPurchases.Add (product.definition.id); }
		}

		static readonly List<Action> _next = new List<Action> ();
		static IDictionary<string, string> _prices, _receipts;
		static bool _initializeSucceeds;
		static string _approvedReceipt;

		/// <summary>Ids of the purchases the game confirmed (ConfirmPendingPurchase, or ProcessPurchase answering Complete).</summary>
		public static readonly List<string> confirmedPurchases = new List<string> ();

		static Billing ()
		{
			Hooks.frameStart += () => { var due = _next.ToArray (); _next.Clear (); foreach (var a in due) a (); };
			Hooks.reset += () => { _next.Clear (); _prices = _receipts = null; _initializeSucceeds = false; _approvedReceipt = null; confirmedPurchases.Clear (); };
		}

		/// <summary>Test only: the next initialisation succeeds; prices maps product id to its localized price,
		/// receipts maps the ids of products already owned to their receipts (both optional).</summary>
		public static void SucceedNextInitialize (IDictionary<string, string> prices = null, IDictionary<string, string> receipts = null)
		{
			_initializeSucceeds = true; _prices = prices; _receipts = receipts;
		}

		/// <summary>Test only: the next purchase succeeds, giving the product this receipt (JSON).</summary>
		public static void ApproveNextPurchase (string receipt) { _approvedReceipt = receipt ?? ""; }

		internal static void Initialize (IStoreListener listener, List<ProductDefinition> definitions)
		{
			bool succeeds = _initializeSucceeds;
			var prices = _prices; var receipts = _receipts;
			_initializeSucceeds = false; _prices = _receipts = null;
			Later (() =>
			{
				if (!succeeds) { listener.OnInitializeFailed (InitializationFailureReason.PurchasingUnavailable); return; }
				string price, receipt;
				var products = definitions.Select (d => new Product (d,
					new ProductMetadata (prices != null && prices.TryGetValue (d.id, out price) ? price : ""),
					receipts != null && receipts.TryGetValue (d.id, out receipt) ? receipt : null)).ToArray ();
				var store = new Store { listener = listener, products = new ProductCollection (products) };
				listener.OnInitialized (store, store);
			});
		}

		static void Later (Action action) { _next.Add (action); }
	}
}
