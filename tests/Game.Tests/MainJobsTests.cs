/*
 * Runs the main menu's jobs through Play scripts: the timed gobler gold reward, payment of a saved
 * unpaid video reward, and what the back key closes or opens in each place. It also covers the
 * pop-up that follows the first gem or stage 1-5, and the beta feedback button. Each test builds
 * its state from key=value prefs, clicks named handlers, and reads saved ints, texts and the
 * screen dump. Utility parses the saved LastTimeGotGoblerReward and clamps the remaining cooldown
 * between 0 and GOBLER_REWARD_COOLDOWN_SECONDS, which is 30 * 60 = 1800 seconds.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MainJobsTests
{
    [Fact]
    public void TheGoblerRewardPaysTwoHundredGoldOnceThenCountsDown()
    {
        using Play play = new Play("FreeScrollAndPortal=1", "BestMovesC01L01Easy=5", "Gold=10");
        play.Do("wait 5");
        Assert.Contains("PopUpMessage \"Watch a video for 200 gold?\"", play.Do("click Main.OnGoblerRewardButtonClicked\nwait 1\nshow"));
        string screen = play.Do("click Main.OnGoblerRewardPopUpYesClicked\nwait 1\nshow");
        // Yes pays 200 at once: 10 + 200 = 210.
        Assert.Equal(210, play.Int("Gold"));
        Assert.Contains("RewardsGoldValue \"200\"", screen);
        // Utility parses this saved time; an empty or unparsable string gives 0 seconds remaining.
        Assert.NotEmpty(play.Text("LastTimeGotGoblerReward"));

        // Going to story mode and back redraws Main with the countdown; 1800 seconds minus the few
        // that passed is shown in minutes.
        screen = play.Do("click Main.OnStoryModeButtonClicked\nwait 2\nclick Main.OnMenuBackButtonClicked\nwait 20\nshow");
        // the reward time is saved to the whole second, so a second may have passed
        Assert.Matches("RemainSecondsValue \"(29|30) min\"", screen);
        // Asking again during the countdown is turned away, and No pays nothing.
        Assert.Contains("\"Nothing for you now. Come back later!\"", play.Do("click Main.OnGoblerRewardButtonClicked\nwait 1\nshow"));
        play.Do("click Main.OnGoblerRewardPopUpNoClicked\nwait 1");
        Assert.Equal(210, play.Int("Gold"));
    }

    [Fact]
    public void NoGoblerBeforeTheFirstStageIsCleared()
    {
        using Play play = new Play("FreeScrollAndPortal=1");
        // Even after 20 seconds the gobler panel stays hidden.
        Assert.DoesNotContain("GoblerRewardAvailablePanel", play.Do("wait 20\nshow"));
    }

    [Fact]
    public void ASavedUnpaidVideoRewardIsPaidAtTheNextStart()
    {
        using Play play = new Play("FreeScrollAndPortal=1", "ShowAdsStatus=2", "ShowAdsReward=200", "Gold=5");
        string screen = play.Do("wait 3\nshow");
        Assert.Contains("PopUpMessage \"Here is the reward of your last video!\"", screen);
        Assert.Contains("RewardGoldValue \"200\"", screen);
        Assert.Equal(205, play.Int("Gold"));
        Assert.Equal(0, play.Int("ShowAdsStatus"));
        // After the pop-up closes, story mode shows the same 205, so there is no second payout.
        screen = play.Do("click Main.OnLateRewardPopUpClosed\nclick Main.OnStoryModeButtonClicked\nwait 2\nshow");
        Assert.DoesNotContain("LateRewardPopUpPanel", screen);
        Assert.Contains("GoldCurrentHave \"205\"", screen);

        using Play doubled = new Play("FreeScrollAndPortal=1", "ShowAdsStatus=4", "ShowAdsReward=100", "Gold=5");
        Assert.Contains("RewardGoldValue \"200\"", doubled.Do("wait 3\nshow"));
        Assert.Equal(205, doubled.Int("Gold"));
    }

    [Fact]
    public void TheBackKeyOpensAndClosesTheExitPopUpAndYesQuits()
    {
        using Play play = new Play("FreeScrollAndPortal=1");
        // Back on the title opens the quit pop-up with its sponsor banner; BannerView.Show logs
        // the unit id followed by " shown".
        string screen = play.Do("wait 3\nback\nwait 1\nshow");
        Assert.Contains("PopUpMessage \"Quit the game?\"", screen);
        Assert.Contains("SponsorMessage \"SPONSOR\"", screen);
        Assert.Contains("YOUR_EXIT_POPUP_BANNER_AD_UNIT_ID shown", GoogleMobileAds.Api.AdLog.Entries);
        // A second back closes the pop-up; a third reopens it, and Yes asks to quit.
        Assert.DoesNotContain("Quit the game?", play.Do("back\nwait 1\nshow"));
        Assert.Contains("quit", play.Do("back\nwait 1\nclick Main.OnExitPopUpPanelYesButtonClicked\nwait 1"));
        Assert.True(Engine.QuitAsked);
    }

    [Fact]
    public void TheBackKeyClosesWhatIsOpenFirstAndLeavesAModeMenu()
    {
        using Play play = new Play("FreeScrollAndPortal=1");
        // Back closes the settings menu without opening the quit pop-up, then likewise closes the
        // shop; from the stage list it returns to the title.
        Assert.Contains("MenuManager", play.Do("wait 3\nclick Main.OnSettingsButtonClicked\nwait 2\nshow"));
        string screen = play.Do("back\nwait 1\nshow");
        Assert.DoesNotContain("MenuManager", screen);
        Assert.DoesNotContain("Quit the game?", screen);

        Assert.Contains("ShopPopUpPanel", play.Do("click Main.OnCallShopButtonClicked\nwait 2\nshow"));
        Assert.DoesNotContain("ShopPopUpPanel", play.Do("back\nwait 1\nshow"));

        Assert.Contains("\"SELECT A STAGE\"", play.Do("click Main.OnStoryModeButtonClicked\nwait 2\nshow"));
        TitleTests.AssertTitle(play.Do("back\nwait 2\nshow"));
    }

    [Fact]
    public void TheBackKeyInTheScenesClosesWhatIsOpenOrOpensTheMenu()
    {
        using Play story = new Play("FreeScrollAndPortal=1");
        // In a story stage, back opens the menu and a second back closes it; in the dungeon, back
        // opens a panel with a CLOSE button and a second back closes it.
        story.Do("wait 3\nclick Main.OnChapterLevelButtonClicked 1\nwait 4");
        Assert.Contains("MenuManager", story.Do("back\nwait 2\nshow"));
        Assert.DoesNotContain("MenuManager", story.Do("back\nwait 2\nshow"));

        using Play dungeon = new Play("FreeScrollAndPortal=1", "InfiniteModeOpened=1");
        dungeon.Do("wait 3\nclick Main.OnInfiniteModeStartNewButtonClicked\nwait 4");
        Assert.Contains("CloseButton\n      Text \"CLOSE\"", dungeon.Do("back\nwait 1\nshow"));
        Assert.DoesNotContain("\"CLOSE\"", dungeon.Do("back\nwait 1\nshow"));
    }

    [Fact]
    public void TheReviewPopUpComesAfterTheFirstGemUntilAnsweredForGood()
    {
        using Play play = new Play("FreeScrollAndPortal=1", "InfiniteModeOpened=1", "StartMainSceneWith=DUNGEON", "ReviewPopUpDungeon=1");
        Assert.Contains("PopUpTitle \"Enjoying GoDong?\"", play.Do("wait 2\nshow"));
        Assert.Contains("open url https://play.google.com/store/apps/details?id=com.ixmelin.godongo", play.Do("click ReviewPopUpScript.OnYesButtonClicked\nwait 1"));
        Assert.Equal(1, play.Int("DoNotShowReviewPopUp"));
        Assert.DoesNotContain("ReviewPopUpPanel", play.Screen());

        using Play later = new Play("FreeScrollAndPortal=1", "InfiniteModeOpened=1", "StartMainSceneWith=DUNGEON", "ReviewPopUpDungeon=1");
        later.Do("wait 2\nclick ReviewPopUpScript.OnLaterButtonClicked\nwait 1");
        Assert.Equal(0, later.Int("DoNotShowReviewPopUp"));

        using Play never = new Play("FreeScrollAndPortal=1", "InfiniteModeOpened=1", "StartMainSceneWith=DUNGEON", "ReviewPopUpDungeon=1", "DoNotShowReviewPopUp=1");
        Assert.DoesNotContain("ReviewPopUpPanel", never.Do("wait 2\nshow"));
    }

    [Fact]
    public void TheReviewPopUpFollowsTheDialogOfStageOneFiveAndLeadsOn()
    {
        using Play play = new Play("FreeScrollAndPortal=1", "BestMovesC01L04Easy=5");
        play.Do("wait 3\nclick Main.OnChapterLevelButtonClicked 5\nwait 4");
        play.Swipes("rduldrurdlu", 4);
        play.Do("wait 4\nclick StoryModeScene.OnStageClearGoNextStageButtonClicked\nwait 3\nclick DialogScript.OnDialogNextClicked\nwait 2");
        Assert.Contains("ReviewPopUpPanel", play.Screen());
        play.Do("click ReviewPopUpScript.OnNoButtonClicked\nwait 2");
        Assert.Equal(1, play.Int("DoNotShowReviewPopUp"));
        Assert.Contains("ModeText \"STORY - 6\"", play.Screen());
    }

    [Fact]
    public void TheBetaFeedbackButtonSavesTheTesterAndOpensTheSurvey()
    {
        using Play play = new Play("FreeScrollAndPortal=1");
        // The button saves BetaTester=1 and asks to open the survey URL.
        Assert.Contains("open url https://feedback.example/beta-survey", play.Do("wait 3\nclick Main.OnBetaFeedbackButtonClicked"));
        Assert.Equal(1, play.Int("BetaTester"));
    }
}
