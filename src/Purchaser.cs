using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class Purchaser : MonoBehaviour, IStoreListener, OnClickable {

	public Scale_World scaleWorld;

	static string removeAdsGeneralId = "net.overture.caloriecounter.removeads";

	/// <summary>
	/// Static, so every Purchaser instance shares one store connection.
	/// </summary>
	private static IStoreController m_StoreController;          // The Unity Purchasing system.
	private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

	private string removeAdsLocalizedPrice = string.Empty;

	void Start (){
		// Polls every 0.2 s because UnityPurchasing.Initialize completes asynchronously.
		InvokeRepeating ("SetUpAdStuff", 0.2f, 0.2f);

		InitializePurchasing();
	}

	void SetUpAdStuff(){
		if (IsInitialized ()) {
			DebugConsole.Log("Purchaser was initialized");
			// Polling stops here. The offline branch reschedules a single retry in 5 s instead.
			CancelInvoke("SetUpAdStuff");
			
			Product product = m_StoreController.products.WithID(removeAdsGeneralId);
			
			// While offline, ads neither start nor get removed until a retry finds a network.
			if(Application.internetReachability == NetworkReachability.NotReachable){
				DebugConsole.Log("Internet wasn't reachable, trying again in 5 seconds");
				Invoke("SetUpAdStuff", 5.0f);
			}else{
				// If the product is unknown to the store, neither ads start nor get removed.
				if(product != null){
					bool validReceipt = true;

					// Cached for the BuyRemoveAds prompt. While it is empty, the prompt omits the
					// price.
					removeAdsLocalizedPrice = product.metadata.localizedPriceString;

					DebugConsole.Log("Product wasn't null, validating receipt:");
					DebugConsole.Log(product.receipt);

					print("Validating receipt: " + product.receipt);

					// Ads are removed whenever the store reports a receipt for this
					// non-consumable. Otherwise ads start.
					validReceipt = product.hasReceipt;

					if (validReceipt){
						DebugConsole.Log("Had a valid purchase, removing ads");
						scaleWorld.RemoveAdsPurchaseMade();
					}else{
						DebugConsole.Log("Didn't have a valid purchase, beginning ads");
						scaleWorld.BeginAds();
					}
				}
			}
		}
	}

	public void InitializePurchasing() 
	{
		// The static references may already be set by an earlier instance. Initializing twice is
		// skipped.
		if (IsInitialized())
		{
			return;
		}

		// StandardPurchasingModule selects the store for the current platform.
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		// This is the only product registered, so WithID for any other id finds nothing.
		builder.AddProduct(removeAdsGeneralId, ProductType.NonConsumable);

		UnityPurchasing.Initialize (this, builder);
	}

	public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
	{
		// Purchasing has succeeded initializing. Collect our Purchasing references.
		Debug.Log("OnInitialized: PASS");

		// Overall Purchasing system, configured with products for this application.
		m_StoreController = controller;
		// Store specific subsystem, for accessing device-specific store features.
		m_StoreExtensionProvider = extensions;
	}
		
	public void OnInitializeFailed (InitializationFailureReason error)
	{
		// Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}

	private bool IsInitialized ()
	{
		// Only say we are initialized if both the Purchasing references are set.
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	public void BuyRemoveAds(){
		DebugConsole.Log("Clicked remove ads");
		// Create returns null while another message is showing. In that case no prompt appears and
		// nothing is bought.
		MessageFrame m = MessageSystem.Create();
		
		if(m == null){
			DebugConsole.Log("Frame was null, returning");
			return;
		}

		m.SetDouble();
		m.SetTitleWidth(190);
		m.SetTitle("Remove Ads");
		if(removeAdsLocalizedPrice != string.Empty){
			m.SetBodyText("Ads annoying you?\n\nYou can permanently remove\nads from the app with a\nonce-off payment of:\n" + removeAdsLocalizedPrice + "\n\nDo you want to continue?");
		}else{
			m.SetBodyText("Ads annoying you?\n\nYou can permanently remove\nads from the app with a\nonce-off payment.\n\nDo you want to continue?");
		}
		// Accepting the prompt calls OnClick on this instance, which starts the purchase.
		m.SetOnClickDelegate(this);
	}

	/// <summary>
	/// The input text is ignored because the purchase prompt has no input field.
	/// </summary>
	public void OnClick(string value){
		DebugConsole.Log("Confirmed remove ads");
		BuyProductID(removeAdsGeneralId);
	}


	private void BuyProductID(string productId){
		// If Purchasing has been initialized ...
		if (IsInitialized()) {
			// ... look up the Product reference with the general product identifier and the Purchasing 
			// system's products collection.
			Product product = m_StoreController.products.WithID(productId);
			
			// If the look up found a product for this device's store and that product is ready to be sold ... 
			if (product != null && product.availableToPurchase) {
				Debug.Log (string.Format ("Purchasing product asychronously: '{0}'", product.definition.id));
				// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
				// asynchronously.
				m_StoreController.InitiatePurchase (product);
			}
				// ... report the product look-up failure situation  
			else {
				Debug.Log ("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
			// ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
			// retrying initiailization.
		else {
			Debug.Log ("BuyProductID FAIL. Not initialized.");
		}
	}


	/// <summary>
	/// Also called for transactions restored through RestorePurchases, so a restore shows the
	/// thank-you frame as well.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
		// If another frame is open, no thank-you appears. Ad removal below does not depend on the
		// frame.
		MessageFrame m = MessageSystem.Create();

		if(m != null){
			m.SetSingle();
			m.SetTitle("Thank you");
			m.SetTitleWidth(190);
			m.SetBodyText("Your purchase is complete.\n\nYou should no longer see ads in the app.\n\nEnjoy counting without those pesky ads getting in the way!");
		}
		
		print("args: " + args);
		DebugConsole.Log("PurchaseResults: ");
		DebugConsole.Log(string.Empty + args);
		
		print("args.purchasedProduct: " + args.purchasedProduct);
		DebugConsole.Log("args.purchasedProduct: ");
		DebugConsole.Log(string.Empty + args.purchasedProduct);
		
		print("args.purchasedProduct.receipt: " + args.purchasedProduct.receipt);
		DebugConsole.Log("args.purchasedProduct.receipt: ");
		DebugConsole.Log(string.Empty + args.purchasedProduct.receipt);

		// A non-consumable product has been purchased by this user.
		if (String.Equals(args.purchasedProduct.definition.id, removeAdsGeneralId, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

			bool validReceipt = true;
			
			if (validReceipt){
				scaleWorld.RemoveAdsPurchaseMade();
			}
		}
		else {
			Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
		}
		
		// Complete tells Unity IAP the transaction is finished and need not be delivered again.
		// This also applies to unrecognized products.
		return PurchaseProcessingResult.Complete;

	}

	public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason)
	{
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
		
		// The failure message is skipped if another frame is already showing.
		MessageFrame m = MessageSystem.Create();
		
		if(m == null){
			DebugConsole.Log("Frame was null, returning");
			return;
		}
		
		m.SetSingle();
		m.SetTitle("Whoops");
		m.SetBodyText("Your purchase did not complete\n\nThe reason:\n" + failureReason);
	}

	/// <summary>
	/// Restored products arrive through ProcessPurchase, which removes the ads.
	/// </summary>
	public void RestorePurchases(){

		print("Clicked restore purchases");

		if (!IsInitialized())
		{
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}
		
		// If we are running on an Apple device ... 
		if (Application.platform == RuntimePlatform.IPhonePlayer || 
		    Application.platform == RuntimePlatform.OSXPlayer)
		{
			Debug.Log("RestorePurchases started ...");
			
			// Fetch the Apple store-specific subsystem.
			IAppleExtensions apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
			// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions((result) =>
			                          {
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
				// The first phase of restoration. If no more responses are received on ProcessPurchase then 
				// no purchases are available to be restored.
			});
		}
			// Otherwise ...
		else
		{
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}

}
