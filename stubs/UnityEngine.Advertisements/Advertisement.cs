// Stand-in for Unity Ads (UnityEngine.Advertisements): ads are supported, Initialize makes them ready
// and Show "shows" an ad that has no content and ends at once: the result (Finished) comes on the
// next frame. Showing before Initialize fails.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool isSupported
		{
			get { return true; }
		}

		public static bool isInitialized { get; private set; }

		public static void Initialize(string gameId, bool testMode)
		{
			isInitialized = true;
		}

		public static bool IsReady()
		{
			return isInitialized;
		}

		public static void Show()
		{
			Show(string.Empty, null);
		}

		public static void Show(string placementId, ShowOptions showOptions)
		{
			ShowResult result = IsReady() ? ShowResult.Finished : ShowResult.Failed;
			Debug.Log("Ad shown (no content): " + result);
			Engine.Post(() =>
			{
				if (showOptions != null && showOptions.resultCallback != null)
					showOptions.resultCallback(result);
			});
		}
	}
}
