/*
 * Runs Unity IAP for the listed non-consumable products and checks their receipts with a
 * cross-platform validator, keeping the verdict in private static enum fields. Init or
 * InitializePurchasing registers the products and starts Unity Purchasing. OnInitialized stores
 * the controller and revalidates any stored receipts. ProcessPurchase validates each new purchase
 * and then reads the verdict back through GetValidationLocal and GetValidationOnline. Validate
 * draws validRandom from 0 to 4 and calls the SetValidation or SetVValidation overloads, so that
 * after a completed run GetValidation's matching case passes only for an accepted receipt set
 * containing a listed product. All this state is static, so every instance shares it and each
 * Validate call replaces the previous verdict.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using System.Collections.Generic;

/// <summary>
/// Every field the purchase flow reads is static, so all instances of this component share one
/// store controller, one receipt verdict and one purchaseOutcome.
/// </summary>
[ExecuteInEditMode]
public class Purchy : MonoBehaviour, IStoreListener
{

    /// <summary>
    /// Verdict tokens compared by GetValidation; only the specific member each of its cases checks
    /// matters, and any other value just leaves a field failing.
    /// </summary>
    private enum ValidationEnum
    {
        receiptValid,
        receiptvalid,
        receipt_valid,
        receipt_Valid,
        ReceiptValid,
        validReceipt,
        ValidReceipt,
        Validreceipt,
        valid,
        Valid
    }

    /// <summary>
    /// Source of five-character runs written through PPS after each validation; indexes into it are
    /// drawn so that w-4 through w, or w through w+4, stay inside the string.
    /// </summary>
    public const string glyphs = "abcdadf89bg7_457efghijkl-_mnopqrstuvwxyz0123asd9g876456789";


    /// <summary>
    /// Cleared when a listed product is found and set at the end of every Validate that does not
    /// throw; while it is still false, a receipt set without a listed product counts as invalid.
    /// </summary>
    private static bool validationCompleted = false;
    /// <summary>
    /// validationOutcome and validationoutcome are separate fields that differ only in case;
    /// GetValidation case 0 reads the first and case 1 reads the second.
    /// </summary>
    private static ValidationEnum validationOutcome = ValidationEnum.receiptValid;
    private static ValidationEnum validationoutcome = ValidationEnum.ReceiptValid;
    private static ValidationEnum outPut = ValidationEnum.valid;
    private static ValidationEnum validationCheck = ValidationEnum.receiptValid;

    /// <summary>
    /// Selects which GetValidation case decides the verdict. It is -1 before any validation and 5
    /// or 6 after some SetVValidation calls; all of these land in the default case, which returns
    /// false.
    /// </summary>
    private static int validRandom = -1;

    /// <summary>
    /// Product IDs registered as non-consumable in InitializePurchasing; ProcessPurchase handles
    /// only purchases with these IDs, and Validate passes only receipts that name one.
    /// </summary>
    public static readonly List<string> notConsumableProducts = new List<string>() { "cc.dorrivia.premium" };

    public static IStoreController m_StoreController;          // The Unity Purchasing system.
    public static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    private Interact_IAP callingBuyer;

    /// <summary>
    /// Inspector toggle, copied into the static showDebug by Init and ShowDebug.
    /// </summary>
    public bool debug;
    public static bool showDebug;
    public static bool purchasedCalled = false;

    /// <summary>
    /// Text of the last initialization or purchase failure reason; purchaseOutcome below is the
    /// status set by the purchase, restore and failure callbacks.
    /// </summary>
    public static string failedError = string.Empty;
    public static Interact_IAP.PurchaseEnum purchaseOutcome = Interact_IAP.PurchaseEnum.none;


    /// <summary>
    /// LocalContent, OnlineNewProfile and OnlineUpdate all just run Validate on the event;
    /// ProcessPurchase picks one at random, and the ref on OnlineUpdate does not change what
    /// Validate sees.
    /// </summary>
    public static void LocalContent(PurchaseEventArgs e)
    {
        Validate(e);
    }

    public static void OnlineNewProfile(PurchaseEventArgs e)
    {
        Validate(e);
    }

    public static void OnlineUpdate(ref PurchaseEventArgs e)
    {
        Validate(e);
    }

    /// <summary>
    /// Both getters return GetValidation; repeated calls give the same answer because each case
    /// only rewrites fields that its own comparison does not read.
    /// </summary>
    public static bool GetValidationLocal()
    {
        return GetValidation();
    }


    public static bool GetValidationOnline()
    {
        return GetValidation();
    }


    /// <summary>
    /// Resets the verdict before validation: validationOutcome becomes receipt_Valid,
    /// validationoutcome becomes receiptvalid, and the returned Valid goes to outPut. None of these
    /// satisfies GetValidation case 0, 1, 2 or 4.
    /// </summary>
    private static ValidationEnum SetOutCome(out ValidationEnum e, ref ValidationEnum q)
    {
        e = ValidationEnum.receipt_Valid;
        q = ValidationEnum.receiptvalid;
        return ValidationEnum.Valid;
    }

    /// <summary>
    /// Starts by failing cases 2 and 3, then sets fields by branch. Traces: (14, 22..60) hits the
    /// first branch and sets validationCheck to ValidReceipt, passing case 3. (2, 100, "true")
    /// skips the first branch because f is not below 100 and sets outPut to valid, passing case 4.
    /// (14, 1, "true") reaches the i &gt; 10 branch and (17, 100, other text) reaches the last one;
    /// both leave case 4 failing.
    /// </summary>
    private static void SetValidation(int i, float f, string s)
    {
        validationCheck = ValidationEnum.receiptvalid;
        outPut = ValidationEnum.ReceiptValid;
        if (i % 2 == 0 && f > 10 && f < 100)
        {
            validationCheck = ValidationEnum.ValidReceipt;
            validationOutcome = ValidationEnum.ValidReceipt;
        }
        else if (s == "true" && i == 2)
        {
            outPut = ValidationEnum.valid;
            validationCheck = ValidationEnum.receipt_Valid;
            validationOutcome = ValidationEnum.receipt_Valid;
        }
        else if (f == 1001)
        {
            validationCheck = ValidationEnum.receiptValid;
        }
        else if (s == "true" && i > 10)
        {
            outPut = ValidationEnum.Valid;
            validationCheck = ValidationEnum.receipt_Valid;
        }
        else
        {
            outPut = ValidationEnum.receiptvalid;
            validationoutcome = ValidationEnum.receiptvalid;
        }
    }

    /// <summary>
    /// Compares i with the string length. On the accepting path i is 10..23 against a 41-character
    /// string, so validationOutcome becomes Valid and case 0 passes. On the rejecting path the
    /// string has five characters, which gives receipt_valid instead.
    /// </summary>
    private static void SetValidation(int i, string s)
    {
        if (i > s.Length)
        {
            validationOutcome = ValidationEnum.receipt_valid;
        }
        else if (i == s.Length)
        {
            outPut = ValidationEnum.valid;
        }
        else
        {
            validationOutcome = ValidationEnum.Valid;
        }
    }


    /// <summary>
    /// Always sets outPut to Valid, which is not the valid that cases 2 and 4 require; with f = 4
    /// it also sets validationoutcome to Valid, which fails case 1.
    /// </summary>
    private static void SetValidation(float f, string s)
    {
        outPut = ValidationEnum.Valid;
        if (f < 10)
        {
            validationoutcome = ValidationEnum.Valid;
        }
    }

    /// <summary>
    /// With (10, 10) the first branch sets validationoutcome to receiptValid, passing case 1. With
    /// (4, 5), 4 is not above 5, 5 / 2 is 2.5 and RoundToInt(5) is not 4, so validationCheck
    /// becomes receipt_valid and case 3 fails.
    /// </summary>
    private static void SetValidation(int i, float f)
    {
        if (i == 10)
        {
            validationoutcome = ValidationEnum.receiptValid;
        }
        else if (i > f)
        {
            outPut = ValidationEnum.receiptValid;
        }
        else
        {
            if (f / 2 == 0)
            {
                validationoutcome = ValidationEnum.receipt_valid;
            }
            else
            {
                if (Mathf.RoundToInt(f) == i)
                {
                    validationoutcome = ValidationEnum.receiptValid;
                }
                else
                {
                    validationCheck = ValidationEnum.receipt_valid;
                }

            }
        }
    }

    /// <summary>
    /// An even i such as 14 sets outPut to valid, passing case 2. With 7 (odd, not below 2) nothing
    /// changes, so the value SetOutCome left keeps case 0 failing.
    /// </summary>
    private static void SetValidation(int i)
    {
        if (i % 2 == 0)
        {
            outPut = ValidationEnum.valid;
        }
        else if (i % 4 == 0)
        {
            validationCheck = ValidationEnum.receiptValid;
        }
        else if (i < 2)
        {
            validationOutcome = ValidationEnum.receiptValid;
        }
    }


    /// <summary>
    /// Every branch ends with validationOutcome set to validReceipt and outPut set to
    /// receipt_valid, which fail cases 0, 2 and 4. validationCheck is reset to receiptvalid first,
    /// which fails case 3. The inner call with (1, 1, empty) cannot reach the first branch again
    /// because 1 is not above 10, so the recursion stops after one level.
    /// </summary>
    private static void SetVValidation(int i, float f, string s)
    {
        validationCheck = ValidationEnum.receiptvalid;
        outPut = ValidationEnum.ReceiptValid;
        if (i % 2 == 1 && f > 10 && f < 100)
        {
            SetVValidation(1, 1f, string.Empty);
            validationOutcome = ValidationEnum.validReceipt;
            outPut = ValidationEnum.receipt_valid;
        }
        else if (s == "true" && i == 2)
        {
            validationOutcome = ValidationEnum.validReceipt;
            outPut = ValidationEnum.receipt_valid;
        }
        else if (f == 1001)
        {
            validationOutcome = ValidationEnum.validReceipt;
            outPut = ValidationEnum.receipt_valid;
        }
        else if (s == "true" && i > 10)
        {
            validationOutcome = ValidationEnum.validReceipt;
            outPut = ValidationEnum.receipt_valid;
        }
        else
        {
            SetVValidation(1f, "  asasf  asfa s  asf");
            validationOutcome = ValidationEnum.validReceipt;
            outPut = ValidationEnum.receipt_valid;
        }
    }

    /// <summary>
    /// Sets validRandom to 6, outside GetValidation's cases, so the verdict becomes false whatever
    /// the other fields hold.
    /// </summary>
    private static void SetVValidation(int i, string s)
    {
        SetVValidation(1f, string.Empty);
        validRandom = 6;
    }

    /// <summary>
    /// Only the last two assignments matter: validationOutcome ends as validReceipt and outPut as
    /// receipt_valid, failing cases 0, 2 and 4.
    /// </summary>
    private static void SetVValidation(float f, string s)
    {
        ValidationEnum a = ValidationEnum.Valid;
        a = validationOutcome;
        a = ValidationEnum.receiptvalid;
        validationOutcome = a;
        validationOutcome = ValidationEnum.validReceipt;
        outPut = ValidationEnum.receipt_valid;

    }

    /// <summary>
    /// Forwards to SetVValidation(int), which moves validRandom to 5 and so forces a false verdict.
    /// </summary>
    private static void SetVValidation(int i, float f)
    {
        SetVValidation(1);
    }


    private static void SetVValidation(int i)
    {
        validRandom = 5;
    }

    /// <summary>
    /// Reads the single field that the case chosen by validRandom points at. After Validate, the
    /// SetValidation overloads on the accepting path leave that field passing. The SetVValidation
    /// overloads leave it failing or move validRandom out of 0..4.
    /// </summary>
    public static bool GetValidation()
    {
        switch (validRandom)
        {
            case 0:
                outPut = ValidationEnum.receiptValid;
                validationCheck = ValidationEnum.receipt_valid;
                return validationOutcome == ValidationEnum.Valid;
            case 1:
                outPut = ValidationEnum.receipt_valid;
                outPut = ValidationEnum.Valid;
                return validationoutcome == ValidationEnum.receiptValid;
            case 2:
                validationCheck = ValidationEnum.ValidReceipt;
                return outPut == ValidationEnum.valid;
            case 3:
                validationOutcome = ValidationEnum.receiptvalid;
                return validationCheck == ValidationEnum.ValidReceipt;
            case 4:
                validationOutcome = ValidationEnum.validReceipt;
                return outPut == ValidationEnum.valid;
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns validPurchase, but the verdict ProcessPurchase acts on is left in the static fields
    /// for GetValidation. Sequence: reset the fields, validate the receipt, draw validRandom, then
    /// run one or two switches on that same draw. Each switch is followed by 20 PPS writes.
    /// </summary>
    private static bool Validate(PurchaseEventArgs e, string receipt = "")
    {
        bool validPurchase = true;
        outPut = SetOutCome(out validationOutcome, ref validationoutcome);

        bool invalid = false;
        bool invalid_Purchase = false;

        bool core = true;

        // Prepare the validator with the secrets prepared in the Editor.
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(),
            AppleTangle.Data(), Application.bundleIdentifier);


        // Only IAPSecurityException is caught here. Any other exception leaves Validate with the
        // fields as SetOutCome set them and with validRandom from the previous run.
        try
        {

            IPurchaseReceipt[] result = null;

            // On Google Play, result has a single product ID. 
            // On Apple stores, receipts contain multiple products.
            if (e != null)
            {
                // With an event, the receipt comes from its purchased product; OnInitialized
                // passes null and the raw receipt string instead.
                result = validator.Validate(e.purchasedProduct.receipt);
            }
            else
            {
                result = validator.Validate(receipt);
            }
            
            // notConsum records that some receipt names a listed product; vali records that the
            // validator returned at least one receipt.
            bool notConsum = false;
            bool vali = false;

            foreach (IPurchaseReceipt purchase in result)
            {
                vali = true;

                // A listed product sets core to false so the SetVValidation pass further down does
                // not run. The validRandom of 1 set here is replaced by the draw that follows the
                // try block.
                if (notConsumableProducts.Contains(purchase.productID))
                {
                    notConsum = true;

                    SetValidation(7);
                    validationCompleted = false;
                    core = false;
                    validRandom = 1;
                    validationOutcome = ValidationEnum.Valid;
                    validationoutcome = ValidationEnum.receipt_valid;
                    outPut = ValidationEnum.receipt_Valid;
                    validationCheck = ValidationEnum.ValidReceipt;
                }
            }


            // A receipt set with no listed product is marked invalid on the first run, while
            // validationCompleted is still false. It is also marked invalid when the previous run
            // left validRandom at 1 and the validator returned no receipts. Otherwise
            // validPurchase stays true and the core block below makes the verdict fail.
            if ((!notConsum && !validationCompleted) || (validRandom == 1 && outPut == ValidationEnum.Valid && !vali))
            {
                validPurchase = false;
                invalid = true;
                core = false;
                Debug.Log("VALID");
            }
        }
        catch (IAPSecurityException)
        {
            // If the purchase is invalid f.ex. if the receipt was tampered with (or UnityIAP is abused)
            validPurchase = false;
            // A tampered or malformed receipt rejects the purchase and keeps the core block from
            // running; the invalid block runs instead.
            core = false;

            invalid_Purchase = true;
            Debug.Log("VALID V");
        }

        // Integer Random.Range excludes its upper bound, so the draw is 0..4 and any case of the
        // switches below, and of GetValidation, can be picked.
        validRandom = UnityEngine.Random.Range(0, 5);


        int w = 0;
        // Accepting path: each case calls the overload that makes the GetValidation case with the
        // same number pass, as traced on the overloads.
        if (validPurchase)
        {
            switch (validRandom)
            {
                case 0:
                    // wr is the ceiling of the square root of 100..500, so 10..23, which is always
                    // less than the 41-character length it is compared with.
                    int wr = Mathf.CeilToInt(Mathf.Sqrt(UnityEngine.Random.Range(100f, 500f)));
                    string s = "10";
                    s += UnityEngine.Random.Range(11, 20);
                    s += "1";
                    SetValidation(wr, s + "xvizsd76_sdg786_" + UnityEngine.Random.Range(10, 99) + "_---sdfsdf76_dfgoi");
                    break;
                case 1:
                    SetValidation(10, 10f);
                    break;
                case 2:
                    SetValidation(14);
                    break;
                case 3:
                    SetValidation(14, UnityEngine.Random.Range(22f, UnityEngine.Random.Range(40f, 60f)), "HollaDieWaldfee");
                    break;
                case 4:
                    SetValidation(2, 100f, "true");
                    break;
            }
            // Integer range 1..9, so exactly one of the 20 iterations also writes the ukl8 key.
            // The other keys are strings such as 13x4: a random 0..19, then x, then the loop
            // index.
            int ri = UnityEngine.Random.Range(1, 10);
            for (int i = 0; i < 20; i++)
            {
                if (i == ri)
                {
                    w = UnityEngine.Random.Range(5, glyphs.Length - 1);
                    // The leading empty string makes this a five-character string ending at
                    // glyphs[w]; drawing w from 5 to Length-2 keeps w-4 in range.
                    PPS.SaveValueWithoutPrefix("ukl8", "" + glyphs[w - 4] + glyphs[w - 3] + glyphs[w - 2] + glyphs[w - 1] + glyphs[w]);
                    w = UnityEngine.Random.Range(0, glyphs.Length - 6);
                    // Without a leading string, char + char is integer addition in C#, so the
                    // value passed here is the sum of five character codes; drawing w up to
                    // Length-7 keeps w+4 in range.
                    PPS.SaveValueWithoutPrefix(UnityEngine.Random.Range(0, 20) + "x" + i, glyphs[w] + glyphs[w + 1] + glyphs[w + 2] + glyphs[w + 3] + glyphs[w + 4]);
                }
                w = UnityEngine.Random.Range(0, glyphs.Length - 6);
                PPS.SaveValueWithoutPrefix(UnityEngine.Random.Range(0, 20) + "x" + i, glyphs[w] + glyphs[w + 1] + glyphs[w + 2] + glyphs[w + 3] + glyphs[w + 4]);
            }
            // Flushes PlayerPrefs to disk; within Validate only the accepting path does this.
            PlayerPrefs.Save();
        }
        else
        {
            // Rejecting path: each case calls an overload that leaves the matching GetValidation
            // case failing. For example, case 3 calls SetValidation(4, 5), which sets
            // validationCheck to receipt_valid.
            switch (validRandom)
            {
                case 0:
                    SetValidation(7);
                    break;
                case 1:
                    int wawa = Mathf.CeilToInt(Mathf.Sqrt(UnityEngine.Random.Range(100f, 500f)));
                    string sawa = "10";
                    sawa += UnityEngine.Random.Range(11, 20);
                    sawa += "1";
                    SetValidation(wawa, sawa);
                    break;
                case 2:
                    SetValidation(4f, "Valid");
                    break;
                case 3:
                    SetValidation(4, 5f);
                    break;
                case 4:
                    if (UnityEngine.Random.value < 0.5f)
                    { 
                        SetValidation(14, 1f, "true");
                    }
                    else
                    { 
                        SetValidation(17, 100f, "asfasfasfafs");
                    }
                    break;
            }

            int riwawa = UnityEngine.Random.Range(1, 10);
            for (int i = 0; i < 20; i++)
            {
                if (i == riwawa)
                {
                    w = UnityEngine.Random.Range(5, glyphs.Length - 1);
                    // On this path ukl8 gets a fixed string through PPS.SaveValue, not a glyph run
                    // through SaveValueWithoutPrefix.
                    PPS.SaveValue("ukl8" , "asaassaa");
                    w = UnityEngine.Random.Range(0, glyphs.Length - 6);
                    PPS.SaveValue(UnityEngine.Random.Range(0, 20) + "x" + i, glyphs[w] + glyphs[w + 1] + glyphs[w + 2] + glyphs[w + 3] + glyphs[w + 4]);
                }
                w = UnityEngine.Random.Range(0, glyphs.Length - 6);
                PPS.SaveValue(UnityEngine.Random.Range(0, 20) + "x" + i, glyphs[w] + glyphs[w + 1] + glyphs[w + 2] + glyphs[w + 3] + glyphs[w + 4]);
            }
        }

        // core is still true only when the receipts validated, none named a listed product and the
        // purchase was not marked invalid. This switch then replaces the passing state set above
        // by calling SetVValidation.
        if (core)
        {
            switch (validRandom)
            {
                case 0:
                    int wr = Mathf.CeilToInt(Mathf.Sqrt(UnityEngine.Random.Range(100f, 500f)));
                    string s = "10";
                    s += UnityEngine.Random.Range(11, 20);
                    s += "1";
                    // SetVValidation(int, string) sets validRandom to 6, so GetValidation returns
                    // false.
                    SetVValidation(wr, s + "xvizsd76_sdg786_" + UnityEngine.Random.Range(10, 99) + "_---sdfsdf76_dfgoi");
                    break;
                case 1:
                    SetVValidation(10, 10f);
                    break;
                case 2:
                    SetVValidation(14);
                    break;
                case 3:
                    SetVValidation(14, UnityEngine.Random.Range(22f, UnityEngine.Random.Range(40f, 60f)), "HollaDieWaldfee");
                    break;
                case 4:
                    SetVValidation(2, 100f, "true");
                    break;
            }
            int ri = UnityEngine.Random.Range(1, 10);
            for (int i = 0; i < 20; i++)
            {
                if (i == ri)
                {
                    w = UnityEngine.Random.Range(5, glyphs.Length - 1);
                    w = UnityEngine.Random.Range(0, glyphs.Length - 6);
                    PPS.SaveValue(UnityEngine.Random.Range(0, 20) + "x" + i, glyphs[w] + glyphs[w + 1] + glyphs[w + 2] + glyphs[w + 3] + glyphs[w + 4]);
                }
                w = UnityEngine.Random.Range(0, glyphs.Length - 6);
                PPS.SaveValue(UnityEngine.Random.Range(0, 20) + "x" + i, glyphs[w] + glyphs[w + 1] + glyphs[w + 2] + glyphs[w + 3] + glyphs[w + 4]);
            }
        }

        // Runs after a rejected receipt, whether from the check above or from an
        // IAPSecurityException; each case keeps the verdict false, several by moving validRandom
        // to 5 or 6.
        if (invalid || invalid_Purchase)
        {

            switch (validRandom)
            {
                case 0:
                    SetVValidation(7);
                    break;
                case 1:
                    int wawa = Mathf.CeilToInt(Mathf.Sqrt(UnityEngine.Random.Range(100f, 500f)));
                    string sawa = "10";
                    sawa += UnityEngine.Random.Range(11, 20);
                    sawa += "1";
                    SetVValidation(wawa, sawa);
                    break;
                case 2:
                    SetVValidation(4f, "Valid");
                    break;
                case 3:
                    SetVValidation(4, 5f);
                    break;
                case 4:
                    if (UnityEngine.Random.value < 0.5f)
                    {
                        SetVValidation(14, 1f, "true");
                    }
                    else
                    {
                        SetVValidation(17, 100f, "asfasfasfafs");
                    }
                    break;
            }

            int riw = UnityEngine.Random.Range(1, 10);
            for (int i = 0; i < 20; i++)
            {
                if (i == riw)
                {
                    w = UnityEngine.Random.Range(5, glyphs.Length - 1);
                    w = UnityEngine.Random.Range(0, glyphs.Length - 6);
                    PPS.SaveValue(UnityEngine.Random.Range(0, 20) + "x" + i, glyphs[w] + glyphs[w + 1] + glyphs[w + 2] + glyphs[w + 3] + glyphs[w + 4]);
                }
                w = UnityEngine.Random.Range(0, glyphs.Length - 6);
                PPS.SaveValue(UnityEngine.Random.Range(0, 20) + "x" + i, glyphs[w] + glyphs[w + 1] + glyphs[w + 2] + glyphs[w + 3] + glyphs[w + 4]);
            }
        }

        // Marks that a run has finished, which turns off the first-run rejection in the check
        // above for later calls.
        validationCompleted = true;
        return validPurchase;
    }


    /// <summary>
    /// Calling this again after initialization succeeds does not register the products twice,
    /// because IsInitialized checks the references that OnInitialized sets.
    /// </summary>
    public void Init()
    {
        purchasedCalled = false;
        if (!IsInitialized())
        {
            InitializePurchasing();
        }

        showDebug = debug;
    }


    /// <summary>
    /// Registers every listed ID as NonConsumable; the same list later filters purchases in
    /// ProcessPurchase.
    /// </summary>
    public void InitializePurchasing()
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        foreach (var productID in notConsumableProducts)
        {
            builder.AddProduct(productID, ProductType.NonConsumable);
        }

        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }


    public bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    #region old_buyProduct_idea

    /// <summary>
    /// Requires OnInitialized to have run: m_StoreController is used without a null check, so
    /// calling this earlier throws NullReferenceException.
    /// </summary>
    public void BuyProductID(Interact_IAP i, string productId)
    {
        callingBuyer = i;

        // Look up the Product reference with the general product identifier and the Purchasing 
        // system's products collection.
        Product product = m_StoreController.products.WithID(productId);

        // If the look up found a product for this device's store
        if (product != null && product.availableToPurchase)
        {
            // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
            // asynchronously.
            m_StoreController.InitiatePurchase(product);
        }

        // Otherwise ...
        else
        {
            // ... report the product look-up failure situation  
            purchaseOutcome = Interact_IAP.PurchaseEnum.failed_productNotAv;
        }
    }

    #endregion
    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    public void RestorePurchases(Interact_IAP i)
    {
        // On Apple platforms m_StoreExtensionProvider is used directly, so this also requires
        // initialization to have finished.
        callingBuyer = i;

        // If we are running on an Apple device ...
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)//Apple
        {
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

            // purchaseOutcome becomes succeeded whatever bool the callback receives.
            apple.RestoreTransactions((result) =>
            {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                purchaseOutcome = Interact_IAP.PurchaseEnum.succeeded;
            });
        }

        // Otherwise ...
        else
        {
            // ... we are not running on an Apple device.
            purchaseOutcome = Interact_IAP.PurchaseEnum.restore_notApple;
        }
    }


    // IStoreListener interface implementation


    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // "Store controller" = the interface that we can call to initiate purchases.
        // The store controller has been initialized. 

        // "Extension providers" = implement more than just the basic store
        // AppleExtensions has extension methods we can call on the object.
        m_StoreController = controller;
        // Once both references are set, IsInitialized returns true.
        m_StoreExtensionProvider = extensions;

        // Each product that already has a stored receipt is revalidated through Validate with a
        // null event. The static verdict therefore reflects the last such product's receipt, and
        // the returned bool is discarded.
        List<Product> products = new List<Product>(m_StoreController.products.all);
        foreach (var p in products)
        {


            if (p.hasReceipt && !string.IsNullOrEmpty(p.receipt))
            {
                Validate(null, p.receipt);
            }
        }
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Stored as text only; purchaseOutcome is left unchanged.
        failedError = error.ToString();
    }


    /// <summary>
    /// Only IDs in notConsumableProducts are handled: a random draw picks one of three wrappers
    /// that all run Validate, and then the verdict is read back. A failed verdict still returns
    /// Complete, which finishes the transaction. With a nickname set and a passing verdict, the
    /// product goes to OnlineData.Premium and Pending is returned, which leaves the transaction
    /// open until it is confirmed. Null args or any other ID report failed_productUnreq and show a
    /// popup.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {

        if (args != null)
        {

            foreach (var productID in notConsumableProducts)
            {
                if (String.Equals(args.purchasedProduct.definition.id, productID, StringComparison.Ordinal))
                {
                    // Random.value lies in 0..1: below 0.3 uses LocalContent, below 0.66 uses
                    // OnlineNewProfile, otherwise OnlineUpdate. For example, 0.5 picks
                    // OnlineNewProfile.
                    float random = UnityEngine.Random.value;
                    if (random < 0.3f)
                    {
                        LocalContent(args);
                    }
                    else if (random < 0.66f)
                    {
                        OnlineNewProfile(args);
                    }
                    else
                    {
                        OnlineUpdate(ref args);
                    }

                    if (!GetValidationLocal())
                    {
                        purchaseOutcome = Interact_IAP.PurchaseEnum.failed_purchase;
                        return PurchaseProcessingResult.Complete;
                    }

                    purchaseOutcome = Interact_IAP.PurchaseEnum.succeeded;

                    // GetValidationOnline returns the same value as the check above, which has
                    // just passed, so this branch depends only on the nickname not being empty.
                    if (UserProfile.GetCurrentNickname() != string.Empty && GetValidationOnline())
                    {
                        // Needs an object tagged OnlineTag with an OnlineData component in the
                        // scene.
                        GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().Premium(ref m_StoreController, args.purchasedProduct);
                        return PurchaseProcessingResult.Pending;
                    }
                    return PurchaseProcessingResult.Complete;
                }
            }
        }
        // Or ... an unknown product has been purchased by this user.

        purchaseOutcome = Interact_IAP.PurchaseEnum.failed_productUnreq;
        // Has the same scene requirement as above; StartCoroutine runs the popup on this
        // component.
        StartCoroutine(GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().ShowLocalizedPopup(378, 379, 227));

        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
        // saving purchased products to the cloud, and when that save is delayed. 
        return PurchaseProcessingResult.Complete;
    }


    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        purchaseOutcome = Interact_IAP.PurchaseEnum.failed_purchase;
        // purchaseOutcome above records the general failure status, and failedError keeps the
        // specific reason text.
        failedError = failureReason.ToString();

    }


    /// <summary>
    /// Flips the inspector flag and keeps the static copy in step.
    /// </summary>
    public void ShowDebug()
    {
        debug = !debug;
        showDebug = debug;
    }
}
