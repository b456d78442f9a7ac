// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that answers unpaid. Initialize lists the
// configured products (none has a receipt) and reports OnInitialized on the next frame; a purchase
// fails (PurchasingUnavailable), Apple's restore answers false. Only a test's own call to
// StandInStore.TestReportPurchase makes the store report a purchase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		NonConsumable
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable
	}

	public enum InitializationFailureReason
	{
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreExtension { }

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance()
		{
			return instance;
		}
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public ProductType type { get; private set; }

		internal ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public bool availableToPurchase { get; private set; }
		public string receipt { get; internal set; }

		public bool hasReceipt
		{
			get { return !string.IsNullOrEmpty(receipt); }
		}

		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			availableToPurchase = true;
		}
	}

	public class ProductCollection
	{
		readonly Product[] products;

		internal ProductCollection(Product[] products)
		{
			this.products = products;
		}

		public Product[] all
		{
			get { return products; }
		}

		public Product WithID(string id)
		{
			return products.FirstOrDefault(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.RemoveAll(p => p.id == id);
			products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new StandInStore(listener, builder.products.Select(d => new Product(d)).ToArray());
			StandInStore.current = store;
			Engine.Post(() => listener.OnInitialized(store, store));
		}
	}

	/// <summary>The store behind IStoreController and IExtensionProvider: it answers unpaid.</summary>
	public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
	{
		internal static StandInStore current;
		readonly IStoreListener listener;

		public ProductCollection products { get; private set; }

		internal StandInStore(IStoreListener listener, Product[] products)
		{
			this.listener = listener;
			this.products = new ProductCollection(products);
		}

		public void InitiatePurchase(Product product)
		{
			Engine.Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable));
		}

		/// <summary>The transaction is finished; the stand-in keeps no pending transactions.</summary>
		public void ConfirmPendingPurchase(Product product)
		{
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return this is T ? (T)(object)this : default(T);
		}

		public void RestoreTransactions(Action<bool> callback)
		{
			Engine.Post(() => callback(false));
		}

		/// <summary>Receipts that a test's own call had the validator accept (none otherwise).</summary>
		internal static readonly HashSet<string> testSignedReceipts = new HashSet<string>();
		internal static IEnumerable<Product> TestSignedProducts(string receipt)
		{
			if (current == null || !testSignedReceipts.Contains(receipt)) return new Product[0];
			return current.products.all.Where(p => p.receipt == receipt);
		}

		/// <summary>
		/// Test hook, called by nothing but a test: the store reports a purchase of this product
		/// (it gets a receipt, then the listener's ProcessPurchase runs on the next frame). The receipt
		/// is unsigned, so CrossPlatformValidator refuses it unless <c>validatorAccepts</c>; then the game's own
		/// check decides. False when the store is not initialized or does not list the product.
		/// </summary>
		public static bool TestReportPurchase(string productId, bool validatorAccepts)
		{
			StandInStore store = current;
			Product product = store == null ? null : store.products.WithID(productId);
			if (product == null)
				return false;
			product.receipt = JsonSerializer.Serialize(new Dictionary<string, string> { { "Store", "StandInStore" }, { "TransactionID", Guid.NewGuid().ToString("N") }, { "Payload", string.Empty } });
			if (validatorAccepts) testSignedReceipts.Add(product.receipt);
			Engine.Post(() => store.listener.ProcessPurchase(new PurchaseEventArgs(product)));
			return true;
		}
	}
}
