// Stand-in for the store's purchasing service (UnityEngine.Purchasing): only the members that Purchaser calls.
// It answers unpaid: no product is owned or has a receipt or a price, and a purchase is declined. Only a test's own
// call may fill UnityPurchasing.owned or UnityPurchasing.prices. The store answers on the next frame.
namespace UnityEngine.Purchasing {
	public enum ProductType { NonConsumable }

	public enum PurchaseProcessingResult { Complete }

	public enum InitializationFailureReason { PurchasingUnavailable }

	public enum PurchaseFailureReason { PaymentDeclined }

	public interface IStoreListener {
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public interface IStoreController {
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider { T GetExtension<T>(); }

	public interface IAppleExtensions { void RestoreTransactions(Action<bool> callback); }

	public class StandardPurchasingModule {
		public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
	}

	public class ConfigurationBuilder {
		internal List<Product> products = new List<Product>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

		public ConfigurationBuilder AddProduct(string id, ProductType type) {
			products.Add(new Product { definition = new ProductDefinition { id = id, storeSpecificId = id } });
			return this;
		}
	}

	public class ProductDefinition { public string id, storeSpecificId; }

	public class ProductMetadata { public string localizedPriceString; }

	public class Product {
		public ProductDefinition definition;
		public bool availableToPurchase => true;
		public bool hasReceipt => UnityPurchasing.owned.Contains(definition.id);
		public string receipt => hasReceipt ? "{\"Store\":\"stand-in\",\"Payload\":\"" + definition.id + "\"}" : null;
		public ProductMetadata metadata => new ProductMetadata { localizedPriceString = UnityPurchasing.prices.GetValueOrDefault(definition.id, string.Empty) };
	}

	public class ProductCollection {
		internal List<Product> all;

		public Product WithID(string id) => all.Find(product => product.definition.id == id);
	}

	public class PurchaseEventArgs { public Product purchasedProduct; }

	public static class UnityPurchasing {
		/// <summary>
		/// The ids that the account owns and the store's prices: empty unless a test's own call fills them.
		/// </summary>
		public static HashSet<string> owned = new HashSet<string>();
		public static Dictionary<string, string> prices = new Dictionary<string, string>();

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
			var store = new Store { listener = listener, products = new ProductCollection { all = builder.products } };
			Host.Post(() => listener.OnInitialized(store, store));
		}
	}

	class Store : IStoreController, IExtensionProvider, IAppleExtensions {
		internal IStoreListener listener;
		public ProductCollection products { get; set; }

		public T GetExtension<T>() => (T)(object)this;

		public void InitiatePurchase(Product product) {
			Host.Post(() => {
				if (product.hasReceipt) {
					listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
				} else {
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				}
			});
		}

		/// <summary>
		/// ProcessPurchase for each owned product, then the callback.
		/// </summary>
		public void RestoreTransactions(Action<bool> callback) {
			Host.Post(() => {
				foreach (var product in products.all.Where(product => product.hasReceipt)) {
					listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
				}
				callback(true);
			});
		}
	}
}
