/*
 * Checks the title screen and its mode menus through scripted Play sessions. Each session is
 * seeded with key=value saved settings and driven by newline-separated wait, click, swipe and show
 * commands. Its returned text holds scene changes, refused clicks, game service calls and an
 * indented screen dump. The dump shows object names, sprites in brackets and texts in quotes. Int
 * and Text read saved values back, to check what a screen wrote.
 */
using UnityEngine;
using Xunit;

public class TitleTests
{
    [Fact]
    public void TheStartReachesTheTitleWithItsTextsAndAFirstRunGift()
    {
        using Play play = new Play();
        Assert.Contains("Logo [Logo]", play.Do("wait 0.2\nshow"));
        // Main loads between 0.4 and 0.6 seconds in: the second wait reports no scene line and the
        // third does. After that, the logo sits under LogoHolder.
        Assert.DoesNotContain("scene Main", play.Do("wait 0.2"));
        Assert.Contains("scene Main", play.Do("wait 0.2"));
        Assert.Contains("LogoHolder\n    Logo [Logo]", play.Do("wait 0.2\nshow"));

        string screen = play.Do("wait 3\nshow");
        Assert.Contains("TitleImage [sprMainTitleEN]", screen);
        Assert.Contains("\"STORY\"", screen);
        Assert.Contains("\"DUNGEON\"", screen);
        Assert.Contains("\"TIME ATTACK\"", screen);
        Assert.Contains("\"SETTINGS\"", screen);
        Assert.Contains("\"SHOP\"", screen);
        Assert.Equal("EN", play.Text("Language"));
        // With no FreeScrollAndPortal seeded, the first run gives one scroll and one portal.
        Assert.Equal(1, play.Int("ScrollCount"));
        Assert.Equal(1, play.Int("PortalCount"));
    }

    [Fact]
    public void TheTitleSpeaksTheSavedLanguageAndTheGiftComesOnce()
    {
        using Play play = new Play("Language=JP", "FreeScrollAndPortal=1", "ScrollCount=4");
        string screen = play.Do("wait 3\nshow");
        Assert.Contains("TitleImage [sprMainTitleJP]", screen);
        Assert.Contains("\"ストーリー\"", screen);
        // With FreeScrollAndPortal=1 seeded, ScrollCount stays at its seeded 4 instead of gaining
        // the gift.
        Assert.Equal(4, play.Int("ScrollCount"));
    }

    [Fact]
    public void TheStoryMenuOpensStagesUpToTheOneAfterTheHighestCleared()
    {
        using Play play = new Play("StoryDifficultyEasy=1", "BestMovesC01L01Easy=7", "BestMovesC01L02Easy=9", "Stage2BonusGotEasy=2");
        string screen = play.Do("wait 3\nclick Main.OnStoryModeButtonClicked\nwait 2\nshow");
        Assert.Contains("SelectTitleText \"SELECT A STAGE\"", screen);
        // Only stages 1 and 2 are seeded with best moves. Even so, stage 3 takes the cleared
        // template, stage 4 the uncleared one, and stage 5 shows no template in brackets.
        Assert.Contains("Chapter1Level3Button [ClearedLevelButtonTemplate]\n  StageButtonText \"3\"", screen);
        Assert.Contains("Chapter1Level4Button [UnclearedLevelButtonTemplate]\nChapter1Level5Button", screen);
        // Stage2BonusGotEasy=2 shows as two cleared stars out of three on stage 2.
        Assert.Contains("Chapter1Level2Button [ClearedLevelButtonTemplate]\n  StageButtonText \"2\"\n  StarPointPanel\n    Star1 [sprStarCleared]\n    Star2 [sprStarCleared]\n    Star3 [sprStarUncleared]", screen);
        Assert.Contains("BS1Button [sprBonusStageUnavailable]", screen);
        Assert.Contains("EasyButton [sprDifficultyEasy]", screen);
        Assert.Contains("HardButton [sprDifficultyUnchosen]", screen);

        // Hard writes StoryDifficultyEasy=0 and redraws the buttons from hard records. None are
        // seeded, so stage 2 turns uncleared.
        screen = play.Do("click Main.OnDifficultyHardButtonClicked\nwait 1\nshow");
        Assert.Equal(0, play.Int("StoryDifficultyEasy"));
        Assert.Contains("HardButton [sprDifficultyHard]", screen);
        Assert.Contains("Chapter1Level2Button [UnclearedLevelButtonTemplate]", screen);
        Assert.Contains("DifficultyText \"<size=30>- HARD</size>\"", screen);
    }

    [Fact]
    public void FiveClearedStagesOpenTheFirstBonusStage()
    {
        using Play play = new Play("BestMovesC01L05Easy=7");
        // A best move count for stage 5 alone is enough to make BS1 available, while BS2 stays
        // unavailable.
        string screen = play.Do("wait 3\nclick Main.OnStoryModeButtonClicked\nwait 2\nshow");
        Assert.Contains("BS1Button [sprBonusStageAvailable]", screen);
        Assert.Contains("BS2Button [sprBonusStageUnavailable]", screen);
    }

    [Fact]
    public void ALockedModeGivesItsPopUpThenTheHeroWalksToTheStoryMenu()
    {
        using Play play = new Play();
        // Without InfiniteModeOpened, the dungeon button brings a pop-up instead of its menu.
        // Pressing OK then moves to the story stage menu.
        string screen = play.Do("wait 3\nclick Main.OnInfiniteModeButtonClicked\nwait 2\nshow");
        Assert.Contains("\"The dungeon opens when you clear story stage 2.\"", screen);
        Assert.DoesNotContain("SELECT A STAGE", screen);

        screen = play.Do("click CommonPopUpScript.OnOKButtonClicked\nwait 2\nshow");
        Assert.DoesNotContain("The dungeon opens", screen);
        Assert.Contains("\"SELECT A STAGE\"", screen);
    }

    [Fact]
    public void SwipesWalkBetweenTheTitleAndTheModeMenus()
    {
        using Play play = new Play("InfiniteModeOpened=1", "TimeAttackModeOpened=1", "TimeAttackBestScore=12345");
        // From the title, left shows the stage menu and right the dungeon menu with START NEW.
        // Down shows the time attack best score with a thousands separator, and up returns to the
        // title.
        play.Do("wait 3");
        Assert.Contains("\"SELECT A STAGE\"", play.Do("swipe left\nwait 2\nshow"));
        AssertTitle(play.Do("swipe right\nwait 2\nshow"));
        Assert.Contains("\"START NEW\"", play.Do("swipe right\nwait 2\nshow"));
        play.Do("swipe left\nwait 2");
        Assert.Contains("BestScore \"12,345\"", play.Do("swipe down\nwait 2\nshow"));
        AssertTitle(play.Do("swipe up\nwait 2\nshow"));
    }

    /// <summary>The title, and no mode menu, is on the screen.</summary>
    internal static void AssertTitle(string screen)
    {
        Assert.Contains("TitlePanel", screen);
        Assert.DoesNotContain("ModePanel", screen);
    }

    [Fact]
    public void AStageButtonSavesTheStageAndLoadsTheStoryScene()
    {
        using Play play = new Play();
        string shown = play.Do("wait 3\nclick Main.OnStoryModeButtonClicked\nwait 2\nclick Main.OnChapterLevelButtonClicked 1\nwait 2");
        Assert.Contains("scene StoryMode", shown);
        Assert.Equal(1, play.Int("Chapter"));
        Assert.Equal(1, play.Int("Level"));

        using Play bonus = new Play("BestMovesC01L05Easy=7");
        // Stage 8 and bonus stage 2 stay disabled with only stage 5 cleared. Both clicks are
        // refused and no scene loads.
        string refused = bonus.Do("wait 3\nclick Main.OnStoryModeButtonClicked\nwait 2\nclick Main.OnChapterLevelButtonClicked 8 Chapter1Level8Button\nclick Main.OnBonusStageButtonClicked 2 BS2Button\nwait 2");
        Assert.Contains("click refused, nothing happened: Chapter1Level8Button is disabled", refused);
        Assert.Contains("click refused, nothing happened: BS2Button is disabled", refused);
        Assert.DoesNotContain("scene StoryMode", refused);
        bonus.Do("click Main.OnBonusStageButtonClicked 1 BS1Button\nwait 2");
        // The first bonus stage is saved as chapter 0, level 1.
        Assert.Equal(0, bonus.Int("Chapter"));
        Assert.Equal(1, bonus.Int("Level"));
    }

    [Fact]
    public void TheGameServiceIsAskedToSignInAndNeverSignsIn()
    {
        using Play play = new Play();
        // Start-up asks the game service to sign in, yet the panel stays on its not-logged-in
        // branch without the achievement button.
        Assert.Contains("game service: sign in", play.Do("wait 3"));
        string screen = play.Screen();
        Assert.Contains("GameServicePanel\n      NotLoggedInPanel\n        GameServiceButton", screen);
        Assert.DoesNotContain("LoggedInPanel\n        AchievementButton", screen);
        // The leaderboard button still calls the game service while not signed in.
        Assert.Contains("game service: leaderboard LEADERBOARD_ID_PLACEHOLDER", play.Do("click Main.OnGameServiceLeaderboardsButtonClicked"));
    }
}
