/*
 * Checks what follows the hero's death in a story stage or a dungeon room: the game-over panel,
 * the revival popup and each way out of it. Those ways are a scroll, a rewarded video, a free
 * revival or a restart. Helper methods replay a fixed swipe route to a known death, and Continue
 * presses the game-over button and prints the screen. Each test then clicks one popup button and
 * reads prefs and the game-info script. The ad classes keep static state, such as
 * Advertisement.NextResult and AdLog.Entries, which the tests set or read directly.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class RevivalTests
{
    // stage 1-7: the first quest's moves, then the flame in the second quest
    static Play DieInStageOneSevenQuestTwo(params string[] savedPrefs)
    {
        // Stage 6 is seeded as cleared so stage 7 can be picked. The eight swipes with four-second
        // waits finish quest one and walk into the flame in quest two, leaving the game-over panel
        // up.
        Play play = new Play(new[] { "BestMovesC01L06Easy=5", "FreeScrollAndPortal=1" }.Concat(savedPrefs).ToArray());
        play.Do("wait 3\nclick Main.OnStoryModeButtonClicked\nwait 2\nclick Main.OnChapterLevelButtonClicked 7\nwait 4");
        play.Swipes("ldldldrl", 4);
        return play;
    }

    /// <summary>
    /// Presses continue on the game-over panel and returns the screen printed after four seconds.
    /// By then either the revival popup or a restarted stage is showing.
    /// </summary>
    static string Continue(Play play) { return play.Do("click GameOverScript.GameOverContinueButtonClicked\nwait 4\nshow"); }

    [Fact]
    public void AfterARevivalTheQuestBoxShowsTheQuestsItemsUnlitAgain()
    {
        // stage 1-10: the first quest, one of the second quest's two items, then the flame
        using Play play = new Play("BestMovesC01L09Easy=5", "FreeScrollAndPortal=1", "ScrollCount=1");
        play.Do("wait 3\nclick Main.OnStoryModeButtonClicked\nwait 2\nclick Main.OnChapterLevelButtonClicked 10\nwait 4");
        play.Swipes("lurduld", 4);
        // The trailing newline ensures no alpha suffix follows, so the first item is lit before
        // the death.
        Assert.Contains("QuestPanelItem1 [sprQuestItem20]\n", play.Screen());
        // These two swipes end in the flame.
        play.Swipes("ru", 4);
        Continue(play);
        string screen = play.Do("click RevivalPopUpScript.OnUseScrollButtonClicked\nwait 2\nshow");
        // After the scroll, both items of the resumed quest print with alpha 0.5 and are unlit
        // again.
        Assert.Contains("QuestPanelItem1 [sprQuestItem20] alpha 0.5\n      QuestPanelItem2 [sprQuestItem20] alpha 0.5", screen);
    }

    [Fact]
    public void AStoryScrollRevivalResumesTheQuestWithTheHeroUnbeatable()
    {
        using Play play = DieInStageOneSevenQuestTwo("ScrollCount=2");
        // The info script is taken before the revival, so the asserts after it rely on this same
        // instance being updated.
        StoryModeGameInfo info = play.Script<StoryModeGameInfo>();
        Assert.Contains("GameOverPanel", play.Screen());
        Assert.Contains("PopUpMessage \"Come back to life?\"", Continue(play));

        string screen = play.Do("click RevivalPopUpScript.OnUseScrollButtonClicked\nwait 2\nshow");
        // One of the two scrolls is spent and both panels close. The quest stays at phase 2 and
        // the hero is put back on the stage's start position.
        Assert.Equal(1, play.Int("ScrollCount"));
        Assert.DoesNotContain("RevivalPopUpPanel", screen);
        Assert.DoesNotContain("GameOverPanel", screen);
        Assert.Equal(2, info.phase);
        Assert.Equal((info.startPos.Y, info.startPos.X), (info.charPos.Y, info.charPos.X));

        // The same two swipes that killed the hero now leave the first A monster dead and no
        // game-over panel.
        play.Swipes("rl", 4);
        Assert.DoesNotContain("GameOverPanel", play.Screen());
        Assert.Equal(StoryModeGameInfo.MONSTERSTATUS.Dead, info.monsterAStatus[0]);
    }

    [Fact]
    public void AStoryRevivalWithNoScrollLeftOpensTheShop()
    {
        using Play play = DieInStageOneSevenQuestTwo("ScrollCount=0");
        Continue(play);
        // With no scroll the shop opens on top of the popup, which stays open, and the count stays
        // at 0.
        string screen = play.Do("click RevivalPopUpScript.OnUseScrollButtonClicked\nwait 2\nshow");
        Assert.Contains("ShopPopUpPanel", screen);
        Assert.Contains("RevivalPopUpPanel", screen);
        Assert.Equal(0, play.Int("ScrollCount"));
    }

    [Fact]
    public void TheFirstStagesReviveForFree()
    {
        using Play play = new Play("ScrollCount=1");
        // Stage 1 with one scroll saved; these four swipes lead to a death.
        play.Do("wait 3\nclick Main.OnStoryModeButtonClicked\nwait 2\nclick Main.OnChapterLevelButtonClicked 1\nwait 4");
        play.Swipes("dulu", 4);
        Assert.Contains("GameOverPanel", play.Screen());
        // The early stages label the revival button FREE. Using it keeps the saved scroll at 1
        // while resuming phase 2.
        Assert.Contains("FreeButtonText \"FREE\"", Continue(play));
        play.Do("click RevivalPopUpScript.OnUseScrollButtonClicked\nwait 2");
        Assert.Equal(1, play.Int("ScrollCount"));
        Assert.Equal(2, play.Script<StoryModeGameInfo>().phase);
    }

    [Fact]
    public void AWatchedVideoRevivesAndASkippedOneDoesNot()
    {
        using Play play = DieInStageOneSevenQuestTwo("ScrollCount=0");
        Continue(play);
        // A finished video is recorded once under the rewarded placement and adds 1 to
        // WatchVideoCount. It also sets ShowAdsStatus to 0 and resumes phase 2.
        string screen = play.Do("click RevivalPopUpScript.OnRewardVideoButtonClicked\nwait 2\nshow");
        Assert.Equal(new[] { "rewardedVideo" }, Advertisement.Shown);
        Assert.Equal(1, play.Int("WatchVideoCount"));
        Assert.Equal(0, play.Int("ShowAdsStatus"));
        Assert.Equal(2, play.Script<StoryModeGameInfo>().phase);
        Assert.DoesNotContain("GameOverPanel", screen);

        using Play skipped = DieInStageOneSevenQuestTwo("ScrollCount=0");
        Continue(skipped);
        // Set before the click so the next video reports skipped. The count then stays 0 and
        // ShowAdsStatus becomes 1.
        Advertisement.NextResult = ShowResult.Skipped;
        skipped.Do("click RevivalPopUpScript.OnRewardVideoButtonClicked\nwait 2");
        Assert.Equal(0, skipped.Int("WatchVideoCount"));
        Assert.Equal(1, skipped.Int("ShowAdsStatus"));
    }

    [Fact]
    public void NoRestartsTheStageAndAQuestOneDeathRestartsAtOnce()
    {
        using Play play = DieInStageOneSevenQuestTwo();
        Continue(play);
        // Retry restarts the stage from phase 1 with the move counter back at 0.
        string screen = play.Do("click RevivalPopUpScript.OnRetryButtonClicked\nwait 2\nshow");
        Assert.Equal(1, play.Script<StoryModeGameInfo>().phase);
        Assert.Contains("CurrentStageMovesValue \"0 MOVES\"", screen);

        // A single down swipe in quest one kills the hero. With nothing to resume, continue
        // restarts at once without the popup.
        play.Swipes("d", 4);
        screen = Continue(play);
        Assert.DoesNotContain("RevivalPopUpPanel", screen);
        Assert.DoesNotContain("GameOverPanel", screen);
        Assert.Equal(1, play.Script<StoryModeGameInfo>().phase);
    }

    [Fact]
    public void TheRetryButtonPastTheFirstQuestOpensThePopUpInItsRetryForm()
    {
        using Play play = new Play("BestMovesC01L06Easy=5");
        play.Do("wait 3\nclick Main.OnStoryModeButtonClicked\nwait 2\nclick Main.OnChapterLevelButtonClicked 7\nwait 4");
        // One swipe short of the helper's route, the hero is still alive in quest two when the
        // in-stage retry button is pressed.
        play.Swipes("ldldldr", 4);
        string screen = play.Do("click StoryModeScene.OnRetryButtonClicked\nwait 2\nshow");
        Assert.Contains("PopUpMessage \"Go on from quest 2?\"", screen);
        // The retry form asks to go on from quest 2 and labels the other choice as starting over.
        Assert.Contains("RetryButton \"FROM THE START\"", screen);
    }

    [Fact]
    public void AnInterstitialComesBeforeThePopUpEveryFifthGame()
    {
        using Play play = DieInStageOneSevenQuestTwo("StoryModePlayCount=4");
        string screen = Continue(play);
        Assert.Contains("YOUR_STORY_INTERSTITIAL_AD_UNIT_ID shown", GoogleMobileAds.Api.AdLog.Entries);
        Assert.Contains("RevivalPopUpPanel", screen);
    }

    static Play DieInDungeonRoomA2(params string[] savedPrefs)
    {
        // A run saved in A2 on its last life with no sword. Moving right, closing the goblin shop
        // with true and moving down ends it.
        Play play = new Play(new[] { "InfiniteModeOpened=1", "FreeScrollAndPortal=1", "InfiniteRoomName=A2", "InfiniteLifeCount=1", "InfiniteSwordCount=0" }.Concat(savedPrefs).ToArray());
        play.Do("wait 3\nclick Main.OnInfiniteModeButtonClicked\nwait 2\nclick Main.OnInfiniteModeContinueButtonClicked\nwait 4");
        play.Swipes("r", 4);
        play.Do("click InfiniteModeScene.GoblinShopCloseButtonClicked true\nwait 1");
        play.Swipes("d", 4);
        return play;
    }

    [Fact]
    public void ADungeonScrollRevivalRefillsLivesAndSwordsInTheSameRoom()
    {
        using Play play = DieInDungeonRoomA2("ScrollCount=1");
        string screen = Continue(play);
        // Dungeon deaths show their own interstitial before the popup.
        Assert.Contains("YOUR_DUNGEON_INTERSTITIAL_AD_UNIT_ID shown", GoogleMobileAds.Api.AdLog.Entries);
        Assert.Contains("RevivalPopUpPanel", screen);
        play.Do("click RevivalPopUpScript.OnUseScrollButtonClicked\nwait 2");
        // The scroll is spent and the run goes on in A2 with three lives, three swords and
        // InfiniteStart at 3.
        Assert.Equal(0, play.Int("ScrollCount"));
        Assert.Equal(3, play.Int("InfiniteStart"));
        Assert.Equal(3, play.Int("InfiniteLifeCount"));
        Assert.Equal(3, play.Int("InfiniteSwordCount"));
        Assert.Equal("A2", play.Script<InfiniteModeGameInfo>().roomName);
    }

    [Fact]
    public void ADungeonVideoGivesOneLifeAndOneSwordAndNoStartsANewRun()
    {
        using Play play = DieInDungeonRoomA2();
        Continue(play);
        play.Do("click RevivalPopUpScript.OnRewardVideoButtonClicked\nwait 2");
        // A video gives back one life and one sword and keeps the room.
        Assert.Equal(1, play.Int("InfiniteLifeCount"));
        Assert.Equal(1, play.Int("InfiniteSwordCount"));
        Assert.Equal("A2", play.Script<InfiniteModeGameInfo>().roomName);

        using Play no = DieInDungeonRoomA2();
        Continue(no);
        // Retry instead starts a fresh run in A1 with three lives.
        no.Do("click RevivalPopUpScript.OnRetryButtonClicked\nwait 3");
        Assert.Equal("A1", no.Script<InfiniteModeGameInfo>().roomName);
        Assert.Equal(3, no.Int("InfiniteLifeCount"));
    }

    [Fact]
    public void ADeathInRoomA1StartsANewRunAtOnce()
    {
        // a run saved in A1 on its last life, with no sword
        using Play play = new Play("InfiniteModeOpened=1", "InfiniteRoomName=A1", "InfiniteLifeCount=1", "InfiniteSwordCount=0");
        play.Do("wait 3\nclick Main.OnInfiniteModeButtonClicked\nwait 2\nclick Main.OnInfiniteModeContinueButtonClicked\nwait 4");
        // A right swipe in A1 kills the hero. Continue then starts a new run directly with three
        // lives and no popup.
        play.Swipes("r", 5);
        Assert.Contains("GameOverPanel", play.Screen());
        string screen = Continue(play);
        Assert.DoesNotContain("RevivalPopUpPanel", screen);
        Assert.DoesNotContain("GameOverPanel", screen);
        Assert.Equal(3, play.Int("InfiniteLifeCount"));
    }
}
