// Stand-in for the Google Mobile Ads Unity plugin (GoogleMobileAds.Api): an interstitial ad without
// content. LoadAd loads it on the next frame (OnAdLoaded); Show "shows" it and it closes on the next
// frame (OnAdClosed). After Destroy it raises nothing.
using System;

namespace GoogleMobileAds.Api
{
	/// <summary>An ad request; no ad is served here, so test devices change nothing.</summary>
	public class AdRequest
	{
		public class Builder
		{
			public Builder AddTestDevice(string deviceId)
			{
				return this;
			}

			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public class InterstitialAd
	{
		readonly string adUnitId;
		bool loaded;
		bool destroyed;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<EventArgs> OnAdClosed;
#pragma warning disable 67 // a load never fails and an ad without content never leaves the app
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdLeavingApplication;
#pragma warning restore 67

		public InterstitialAd(string adUnitId)
		{
			this.adUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request)
		{
			UnityEngine.Engine.Post(() =>
			{
				if (destroyed)
					return;
				loaded = true;
				if (OnAdLoaded != null)
					OnAdLoaded(this, EventArgs.Empty);
			});
		}

		public bool IsLoaded()
		{
			return loaded && !destroyed;
		}

		public void Show()
		{
			if (!IsLoaded())
				return;
			loaded = false;
			UnityEngine.Debug.Log("Interstitial shown (no content): " + adUnitId);
			UnityEngine.Engine.Post(() =>
			{
				if (!destroyed && OnAdClosed != null)
					OnAdClosed(this, EventArgs.Empty);
			});
		}

		public void Destroy()
		{
			destroyed = true;
			loaded = false;
		}
	}
}
