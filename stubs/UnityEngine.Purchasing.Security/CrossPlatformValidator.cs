// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security). The validator has
// no store key (see Tangles.cs), so it can verify no receipt: Validate always throws
// IAPSecurityException, as the real validator does for a receipt it cannot verify, except for a receipt
// that a test's own call (StandInStore.TestReportPurchase with validatorAccepts) made.
using System;

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message) { }
	}

	public interface IPurchaseReceipt
	{
		string productID { get; }
	}

	class TestReceipt : IPurchaseReceipt
	{
		public string productID { get; set; }
	}

	public class CrossPlatformValidator
	{
		readonly byte[] googlePublicKey;
		readonly byte[] appleRootCert;

		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
			this.googlePublicKey = googlePublicKey;
			this.appleRootCert = appleRootCert;
		}

		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			if (string.IsNullOrEmpty(unityIAPReceipt))
				throw new IAPSecurityException("Receipt is empty");
			foreach (Product p in StandInStore.TestSignedProducts(unityIAPReceipt))
				return new IPurchaseReceipt[] { new TestReceipt { productID = p.definition.id } };
			throw new IAPSecurityException("No store key to verify the receipt with (Google key " + (googlePublicKey == null ? 0 : googlePublicKey.Length)
				+ " bytes, Apple certificate " + (appleRootCert == null ? 0 : appleRootCert.Length) + " bytes)");
		}
	}
}
