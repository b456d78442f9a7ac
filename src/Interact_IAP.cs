/*
 * Drives a premium-purchase UI button that, depending on iapButton, buys the configured product,
 * restores purchases, declines, or opens the store popup. Do and RunYield both run MakeStuff. For
 * buy and restore it starts a request on the Purchy component beside OnlineData, then polls the
 * shared static Purchy.purchaseOutcome each frame until it leaves none. The outcome is then mapped
 * to a localized popup. Buying and declining end with Dismiss, which hides the panel behind the
 * horizontal curtain and closes the premium popup.
 */
using UnityEngine;
using System.Collections;
using System;

public class Interact_IAP : InteractionScript {

    public enum IAPEnum {
        buyPremium = 0,
		restorePurchases = 10,
		noThanks = 20,
		showStorePopup = 30
    }

	/// <summary>
	/// Values after failed_productNotAv count on implicitly, so failed_productUnreq is 11 and
	/// failed_purchase is 12; succeeded and restore_notApple are pinned to 20 and 30.
	/// </summary>
	public enum PurchaseEnum {
		none = 0,
		failed_productNotAv = 10,
		failed_productUnreq,
		failed_purchase,
		succeeded = 20,
		restore_notApple = 30
	}

	public IAPEnum iapButton;
	OnlineData od;
	Purchy p;

	public string thisProduct =  "cc.dorrivia.premium";

	/// <summary>
	/// Finds OnlineData through the OnlineTag tag and Purchy on that same object, and MakeStuff
	/// depends on both. A buy button whose product is missing from Purchy.notConsumableProducts
	/// only logs an error and stays usable.
	/// </summary>
	void Start(){
		od   = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();
		p    = od.GetComponent<Purchy>();

		if(iapButton == IAPEnum.buyPremium){
			if(!Purchy.notConsumableProducts.Contains(thisProduct)){
				Debug.LogError("Product to buy not defined in constant ProductList");
			}
		}
	}

	/// <summary>
	/// MakeStuff runs as its own coroutine, so ActionFinished here is reached before the purchase
	/// flow ends; RunYield waits for it instead.
	/// </summary>
	public override void Do(InteractableElement i){
		StartCoroutine(MakeStuff());
		ActionFinished();
	}

	public override IEnumerator RunYield(InteractableElement i){
        yield return StartCoroutine(MakeStuff());
		ActionFinished();
	}


	IEnumerator MakeStuff(){

		// Only buy and restore need an initialized store. They get one extra second, and if the
		// store is still uninitialized a popup is shown and the flow stops.
		if(!p.IsInitialized() && iapButton != IAPEnum.noThanks && iapButton != IAPEnum.showStorePopup){
            yield return new WaitForSeconds(1f);
			if(!p.IsInitialized()){
				od.DismissLoadingOverlay();
				yield return StartCoroutine(od.ShowLocalizedPopup(378, 379, 227, 0));
				yield break;
			}
		}

		// The wait loops below end only when purchaseOutcome differs from none, so resetting it
		// here keeps a value left from an earlier attempt from ending them at once.
		Purchy.purchaseOutcome = PurchaseEnum.none;
		switch(iapButton){
			case IAPEnum.buyPremium:{
				OnlineData.LogSumAvg ("Premium", "buy");
				Purchy.purchasedCalled = true;

				od.ShowLoadingOverlay();

				p.BuyProductID(this, thisProduct);

				// Polls once per frame with no timeout, and ends only when other code writes a
				// non-none outcome.
				while(Purchy.purchaseOutcome == PurchaseEnum.none){
					yield return null;
				}

				od.DismissLoadingOverlay();


				yield return StartCoroutine(ProcessPurchaseOutCome());
				yield return StartCoroutine(Dismiss());
				break;
			}
			case IAPEnum.restorePurchases:{
				Purchy.purchasedCalled = false;

				od.ShowLoadingOverlay();

				p.RestorePurchases(this);

				while(Purchy.purchaseOutcome == PurchaseEnum.none){
					yield return null;
				}

				// Unlike buying, the loading overlay stays up while the restore result popup is
				// shown and is dismissed afterwards.
				yield return StartCoroutine(ProcessRestoreOutcome());

				od.DismissLoadingOverlay();
				break;
			}
			case IAPEnum.noThanks:{
				OnlineData.LogSumAvg ("Premium", "nothanks");
				yield return StartCoroutine(Dismiss());
				break;
			}
			case IAPEnum.showStorePopup:{
				OnlineData.LogSumAvg ("Premium", "goToStore");
                yield return StartCoroutine(od.ShowPremiumPopup(true));
				break;
			}
		}

	}

	/// <summary>
	/// Waits one frame before reading the outcome. The three failure kinds share one popup,
	/// succeeded shows another, and none or restore_notApple show nothing.
	/// </summary>
	public IEnumerator ProcessPurchaseOutCome(){
        yield return null;
		switch(Purchy.purchaseOutcome){
			case PurchaseEnum.failed_productNotAv:{
				yield return StartCoroutine(od.ShowLocalizedPopup(378, 379, 227, 0));
				break;
			}
			case PurchaseEnum.failed_productUnreq:{
				yield return StartCoroutine(od.ShowLocalizedPopup(378, 379, 227, 0));
				break;
			}
			case PurchaseEnum.failed_purchase:{
				OnlineData.LogSumAvg ("Premium", "purchsasefailed");
				yield return StartCoroutine(od.ShowLocalizedPopup(378, 379, 227, 0));
				break;
			}
			case PurchaseEnum.succeeded:{
				OnlineData.LogSumAvg ("Premium", "purchsaseSuccess");
				yield return StartCoroutine(od.ShowLocalizedPopup(380, 381, 227, 0));
				break;
			}
		}
	}

	/// <summary>
	/// Every failure kind shares one popup, while restore_notApple and succeeded share another.
	/// </summary>
	public IEnumerator ProcessRestoreOutcome(){
		yield return null;
		switch(Purchy.purchaseOutcome){
			case PurchaseEnum.failed_productNotAv:{
				yield return StartCoroutine(od.ShowLocalizedPopup(382, 383, 227, 0));
				break;
			}
			case PurchaseEnum.failed_productUnreq:{
				yield return StartCoroutine(od.ShowLocalizedPopup(382, 383, 227, 0));
				break;
			}
			case PurchaseEnum.failed_purchase:{
				yield return StartCoroutine(od.ShowLocalizedPopup(382, 383, 227, 0));
				break;
			}
			case PurchaseEnum.restore_notApple:{
				yield return StartCoroutine(od.ShowLocalizedPopup(384, 385, 227, 0));
				break;
			}
			case PurchaseEnum.succeeded:{
				yield return StartCoroutine(od.ShowLocalizedPopup(384, 385, 227, 0));
				break;
			}
		}
	}

	IEnumerator Dismiss(){

		yield return StartCoroutine(od.ShowGenericCurtainHor(false));

		// The panel is the button's parent, shifted down by 50 units while the curtain is closed
		// so the panel is hidden when it reopens.
		Transform panel = this.GetComponent<Transform>().parent;
		panel.position = panel.position + Vector3.down * 50f;

		yield return StartCoroutine(od.ShowGenericCurtainHor(true));

        od.DismissPremiumPopup();
	}

}
