/*
 * Buys items from the shop popup, opened on Main or in a dungeon run, and checks the saved counts,
 * the gold and the printed labels. Gold purchases are settled by the game itself. Purchases
 * through billing depend on Store.Pays, which a test sets to true when the billing must succeed.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// Opens the shop from Main's shop button after the three-second start wait.
    /// </summary>
    static Play OpenShop(params string[] savedPrefs)
    {
        Play play = new Play(savedPrefs);
        play.Do("wait 3\nclick Main.OnCallShopButtonClicked\nwait 2");
        return play;
    }

    [Fact]
    public void AScrollIsBoughtWithGoldAndTheTitleCountersFollow()
    {
        using Play play = OpenShop("FreeScrollAndPortal=1", "Gold=400", "ScrollCount=1");
        string screen = play.Screen();
        Assert.Contains("NameText \"REVIVAL SCROLL\"\n      PriceText \"300\"\n      CountText \"1 owned\"\n      ShineImage", screen);

        // Item 1 is the scroll at 300: gold 400 becomes 100 and the count 1 becomes 2. The labels
        // refresh while the purchase message is still up.
        screen = play.Do("click ShopPopUpScript.OnBuyButtonClicked 1\nwait 2\nshow");
        Assert.Equal(100, play.Int("Gold"));
        Assert.Equal(2, play.Int("ScrollCount"));
        Assert.Contains("PopUpMessage \"Purchased!\"", screen);
        Assert.Contains("CountText \"2 owned\"", screen);
        Assert.Contains("GoldCurrentHave \"100\"", screen);

        // The message is dismissed with OK before the shop is closed.
        screen = play.Do("click CommonPopUpScript.OnOKButtonClicked\nwait 1\nclick ShopPopUpScript.OnPopUpCloseButtonClicked\nwait 1\nshow");
        Assert.DoesNotContain("ShopPopUpPanel", screen);
    }

    [Fact]
    public void TooLittleGoldIsRefusedAndNothingChanges()
    {
        using Play play = OpenShop("FreeScrollAndPortal=1", "Gold=200", "ScrollCount=1", "PortalCount=0");
        // Item 3 costs more than the 200 held, so the purchase is refused and gold and portals
        // keep their values. The shop stays open after OK.
        string screen = play.Do("click ShopPopUpScript.OnBuyButtonClicked 3\nwait 2\nshow");
        Assert.Contains("PopUpMessage \"Not enough gold.\"", screen);
        Assert.Equal(200, play.Int("Gold"));
        Assert.Equal(0, play.Int("PortalCount"));
        screen = play.Do("click CommonPopUpScript.OnOKButtonClicked\nwait 1\nshow");
        Assert.DoesNotContain("Not enough gold", screen);
        Assert.Contains("ShopPopUpPanel", screen);
    }

    [Fact]
    public void TheBillingAnswersUnpaidAndTheHairBandIsNotBought()
    {
        using Play play = OpenShop();
        // Without Store.Pays set, billing fails: the hair band stays unbought and the gold pack
        // adds nothing.
        string screen = play.Do("click ShopPopUpScript.OnBuyButtonClicked 2\nwait 2\nshow");
        Assert.Contains("PopUpMessage \"The purchase failed.\"", screen);
        Assert.Equal(0, play.Int("BetaHairBandPurchased"));
        play.Do("click ShopPopUpScript.OnBuyButtonClicked 4\nwait 2");
        Assert.Equal(0, play.Int("Gold"));
    }

    [Fact]
    public void PaidPurchasesGiveTheHairBandAndTheGold()
    {
        using Play play = OpenShop();
        // Once billing pays, item 2 grants the hair band and destroys the exit popup banner. Item
        // 5 then adds 5000 gold to an empty purse.
        Store.Pays = true;
        play.Do("click ShopPopUpScript.OnBuyButtonClicked 2\nwait 2\nclick CommonPopUpScript.OnOKButtonClicked\nwait 1");
        Assert.Equal(1, play.Int("BetaHairBandPurchased"));
        Assert.Contains("YOUR_EXIT_POPUP_BANNER_AD_UNIT_ID destroyed", GoogleMobileAds.Api.AdLog.Entries);
        play.Do("click ShopPopUpScript.OnBuyButtonClicked 5\nwait 2");
        Assert.Equal(5000, play.Int("Gold"));
    }

    [Fact]
    public void TheHairBandBoughtInTheDungeonGivesFiveLivesAndSwords()
    {
        using Play play = new Play("InfiniteModeOpened=1");
        play.Do("wait 3\nclick Main.OnInfiniteModeButtonClicked\nwait 2\nclick Main.OnInfiniteModeStartNewButtonClicked\nwait 4");
        // The dungeon opens the shop with argument 4. Buying the hair band mid-run raises lives
        // and swords to 5 and destroys the bottom banner.
        play.Do("click InfiniteModeScene.OnCallShopButtonClicked 4\nwait 2");
        Store.Pays = true;
        string screen = play.Do("click ShopPopUpScript.OnBuyButtonClicked 2\nwait 2\nshow");
        Assert.Equal(5, play.Int("InfiniteLifeCount"));
        Assert.Equal(5, play.Int("InfiniteSwordCount"));
        Assert.Contains("QuestPanelItem5 [sprLifeMax]", screen);
        Assert.Contains("YOUR_DUNGEON_BOTTOM_BANNER_AD_UNIT_ID destroyed", GoogleMobileAds.Api.AdLog.Entries);
    }
}
