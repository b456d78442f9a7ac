using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class PremiumTests : TestEnv
{
	/// <summary>
	/// Answers null while no GenericPopup exists, so a RunUntil that polls it keeps waiting and
	/// does not throw.
	/// </summary>
	static string Headline() { GameObject p = GameObject.Find("GenericPopup"); return p == null ? null : p.transform.Find("Headline").GetComponent<TextMesh>().text; }

	[Fact]
	public void BuyingEndsUnpaidWithTheFailurePopup()
	{
		Example.Host host = Boot();
		host.Tap("Premium");
		host.Tap("RateNowButton");
		Assert.True(Engine.RunUntil(() => GameObject.Find("Buy") != null, 5f, 2));
		host.Tap("Buy");
		Assert.True(Engine.RunUntil(() => Headline() == "Purchase failed", 10f, 2));
		Assert.False(Purchy.GetValidationLocal());
		Assert.Equal(1, SceneManagerIndex());
	}

	[Fact]
	public void APurchaseTheStoreReportsAndTheValidatorAcceptsOpensThePremiumGate()
	{
		Example.Host host = Boot();
		// The true argument makes the validator accept the receipt.
		Assert.True(StandInStore.TestReportPurchase(Purchy.notConsumableProducts[0], true));
		Engine.RunFor(0.5f, 2);
		try
		{
			Assert.True(Purchy.GetValidationLocal());
			host.Tap("Premium");
			Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 4, 10f, 2));
		}
		finally
		{
			// A receipt the validator refuses takes premium away again (the check keeps its outcome statically).
			StandInStore.TestReportPurchase(Purchy.notConsumableProducts[0], false);
			Engine.RunFor(0.5f, 2);
		}
		Assert.False(Purchy.GetValidationLocal());
	}
}
