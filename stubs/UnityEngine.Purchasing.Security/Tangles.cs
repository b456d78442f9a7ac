// Stand-in for the store key classes that Unity IAP's obfuscator generates (GooglePlayTangle,
// AppleTangle). No key is made: Data() returns an empty byte array, so no receipt can be verified.
namespace UnityEngine.Purchasing.Security
{
	public class GooglePlayTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}

	public class AppleTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}
}
