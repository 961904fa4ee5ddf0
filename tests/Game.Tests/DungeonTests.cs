/*
 * Runs the dungeon mode end to end. Each test builds a Play from key=value saved prefs, runs a
 * click-and-wait script to enter the mode, and swipes the hero through rooms. It then checks saved
 * ints and texts, fields of the live InfiniteModeGameInfo script, and the dumped screen text. Run
 * and the two start scripts hold the shared setup: a test begins either with a fresh run at A1 or
 * in the room its saved InfiniteRoomName names. Each Play is disposed by its using declaration
 * when the test ends.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DungeonTests
{
    /// <summary>
    /// Waits for the title, opens the dungeon mode menu, picks START NEW and waits for the scene;
    /// Continue differs only in the button, so it resumes the saved InfiniteRoomName.
    /// </summary>
    const string StartNew = "wait 3\nclick Main.OnInfiniteModeButtonClicked\nwait 2\nclick Main.OnInfiniteModeStartNewButtonClicked\nwait 4";
    const string Continue = "wait 3\nclick Main.OnInfiniteModeButtonClicked\nwait 2\nclick Main.OnInfiniteModeContinueButtonClicked\nwait 4";

    /// <summary>
    /// Always puts InfiniteModeOpened=1 ahead of the caller's prefs, runs the start script, and
    /// returns the still-open Play for the caller to dispose.
    /// </summary>
    static Play Run(string start, params string[] savedPrefs)
    {
        Play play = new Play(new[] { "InfiniteModeOpened=1" }.Concat(savedPrefs).ToArray());
        play.Do(start);
        return play;
    }

    /// <summary>
    /// Reads the room from the live script rather than from saved prefs; the first test also checks
    /// that the saved InfiniteRoomName agrees after a floor change.
    /// </summary>
    static string Room(Play play) { return play.Script<InfiniteModeGameInfo>().roomName; }

    [Fact]
    public void ARunFromA1GoesDownFloorsThroughChestDoorsAndTheGoblerToAGemRoom()
    {
        using Play play = Run(StartNew, "Gold=150");
        Assert.Equal("A1", Room(play));
        // A new run starts with three lives and three swords.
        Assert.Equal(3, play.Int("InfiniteLifeCount"));
        Assert.Equal(3, play.Int("InfiniteSwordCount"));
        Assert.Contains("CurrentRoomNameText \"FLOOR 1F\"", play.Screen());

        play.Swipes("rd", 5);
        Assert.Contains("Text \"You got a sword!\"", play.Screen());
        play.Do("click InfiniteModeScene.OnTreasurePanelCloseButtonClicked\nwait 1");
        // The chest's sword leaves the count at 3, the same value read before it.
        Assert.Equal(3, play.Int("InfiniteSwordCount"));
        play.Swipes("uld", 6);
        Assert.Equal("A2", Room(play));
        Assert.Equal("A2", play.Text("InfiniteRoomName"));

        play.Swipes("r", 4);
        Assert.Contains("GoblinDialogText \"Which pocket will you buy?\"", play.Screen());
        play.Do("click InfiniteModeScene.GoblinShopLeftButtonClicked\nwait 1");
        // The left pocket costs 100 here: 150 gold becomes 50.
        Assert.Equal(50, play.Int("Gold"));
        Assert.Contains("GoblinDialogText \"Thanks, see you!\"", play.Screen());
        // A second buy with only 50 gold is refused with a pop-up and takes no gold.
        string screen = play.Do("click InfiniteModeScene.GoblinShopLeftButtonClicked\nwait 1\nshow");
        Assert.Contains("PopUpMessage \"Not enough gold.\"", screen);
        Assert.Equal(50, play.Int("Gold"));
        screen = play.Do("click CommonPopUpScript.OnOKButtonClicked\nwait 1\nclick InfiniteModeScene.GoblinShopCloseButtonClicked false\nwait 1\nshow");
        Assert.DoesNotContain("Not enough gold", screen);
        Assert.DoesNotContain("GoblinShopPanel", screen);

        play.Swipes("ldd", 6);
        Assert.Equal("A4", Room(play));
        // floor by floor: A4, A5, B6 (its chest on the way), E7, then F8 on the eighth floor holds gem 2
        play.Swipes("ur" + "ld" + "d", 6);
        // B6's chest opens its treasure panel on the way, so it is closed before swiping on.
        Assert.Equal("B6", Room(play));
        play.Do("click InfiniteModeScene.OnTreasurePanelCloseButtonClicked\nwait 1");
        play.Swipes("r" + "uldr", 6);
        Assert.Equal("F8", Room(play));
        Assert.Contains("CurrentRoomNameText \"FLOOR 8F\"", play.Screen());
        play.Swipes("lu", 6);
        Assert.Contains("Text \"You found a gem!\"", play.Screen());
        Assert.Equal("0100000000000000000000000000000", play.Text("GotTrophy"));
        // Closing the gem's panel ends the run: Main loads and the saved room goes back to A1.
        Assert.Contains("scene Main", play.Do("click InfiniteModeScene.OnTreasurePanelCloseButtonClicked\nwait 5"));
        Assert.Equal("A1", play.Text("InfiniteRoomName"));

        // the minimap frames the gem's room as a cleared one
        screen = play.Do("click Main.OnSettingsButtonClicked\nwait 2\nclick MenuScript.OnMiniMapButtonClicked\nwait 1\nshow");
        Assert.Contains("ImageF08F [sprMiniMap3]", screen);
        Assert.Contains("ImageE07F [sprMiniMap0]", screen);
        // 8 rooms counted out of 209: 8 / 209 is about 0.0383, shown with one decimal as 3.8%.
        Assert.Contains("ProgressText \"8 / 209 (3.8%)\"", screen);
    }

    [Fact]
    public void TheGoblersRightPocketGivesItsOwnItemAndARefusalChangesNone()
    {
        using Play play = Run(Continue, "InfiniteRoomName=A2", "InfiniteLifeCount=3", "InfiniteSwordCount=2", "Gold=100");
        InfiniteModeGameInfo info = play.Script<InfiniteModeGameInfo>();
        play.Swipes("r", 4);
        // In A2 the gobler's left pocket is a MapPiece and the right one a Sword.
        Assert.Equal(InfiniteModeGameInfo.GOBLINSHOPITEM.MapPiece, info.leftItem);
        Assert.Equal(InfiniteModeGameInfo.GOBLINSHOPITEM.Sword, info.rightItem);
        // Buying the right pocket raises swords from 2 to 3, sets no trophy flag, leaves only the
        // right button and shows the +1 SWORD result.
        string screen = play.Do("click InfiniteModeScene.GoblinShopRightButtonClicked RightButton\nwait 1\nshow");
        Assert.Equal(3, play.Int("InfiniteSwordCount"));
        Assert.Equal(string.Empty, play.Text("GotTrophy"));
        Assert.Contains("RightButton", screen);
        Assert.DoesNotContain("LeftButton", screen);
        Assert.Contains("ResultText \"+1 SWORD\"", screen);
        Assert.Contains("refused", play.Do("click InfiniteModeScene.GoblinShopLeftButtonClicked LeftButton"));
        // the next gobler, met in B4 without the scene loading again, greets afresh
        play.Do("click InfiniteModeScene.GoblinShopCloseButtonClicked false\nwait 1");
        // These swipes carry the hero from A2 to B4 in the same scene, where the new gobler's
        // opening line shows again.
        play.Swipes("ld" + "rd" + "uru", 6);
        Assert.Equal("B4", Room(play));
        Assert.Contains("GoblinDialogText \"Which pocket will you buy?\"", play.Screen());

        using Play poor = Run(Continue, "InfiniteRoomName=A2", "InfiniteLifeCount=3", "InfiniteSwordCount=2", "Gold=0");
        info = poor.Script<InfiniteModeGameInfo>();
        poor.Swipes("r", 4);
        Assert.Contains("PopUpMessage \"Not enough gold.\"", poor.Do("click InfiniteModeScene.GoblinShopRightButtonClicked RightButton\nwait 1\nshow"));
        Assert.Equal(InfiniteModeGameInfo.GOBLINSHOPITEM.MapPiece, info.leftItem);
        Assert.Equal(2, poor.Int("InfiniteSwordCount"));
    }

    /// <summary>
    /// All three runs start in A2, pass the gobler, close its shop and swipe down into a monster;
    /// only the saved lives and swords differ.
    /// </summary>
    [Fact]
    public void AMonsterCostsASwordOrElseALifeAndTheLastLifeEndsTheRun()
    {
        using Play sword = Run(Continue, "InfiniteRoomName=A2", "InfiniteLifeCount=3", "InfiniteSwordCount=2");
        sword.Swipes("r", 4);
        sword.Do("click InfiniteModeScene.GoblinShopCloseButtonClicked true\nwait 1");
        sword.Swipes("d", 6);
        // With a sword, the fight spends it (2 to 1), keeps all three lives and the hero reaches
        // B3.
        Assert.Equal(1, sword.Int("InfiniteSwordCount"));
        Assert.Equal(3, sword.Int("InfiniteLifeCount"));
        Assert.Equal("B3", Room(sword));

        using Play life = Run(Continue, "InfiniteRoomName=A2", "InfiniteLifeCount=3", "InfiniteSwordCount=0");
        life.Swipes("r", 4);
        life.Do("click InfiniteModeScene.GoblinShopCloseButtonClicked true\nwait 1");
        life.Swipes("d", 6);
        // With no sword, a life pays instead (3 to 2) and the hero still reaches B3.
        Assert.Equal(2, life.Int("InfiniteLifeCount"));
        Assert.Equal("B3", Room(life));

        using Play last = Run(Continue, "InfiniteRoomName=A2", "InfiniteLifeCount=1", "InfiniteSwordCount=0");
        last.Swipes("r", 4);
        last.Do("click InfiniteModeScene.GoblinShopCloseButtonClicked true\nwait 1");
        last.Swipes("d", 6);
        Assert.Equal(0, last.Int("InfiniteLifeCount"));
        Assert.Contains("GameOverPanel", last.Screen());
    }

    [Fact]
    public void TheGoblinWalksUpToTheHeroWhoStopped()
    {
        using Play play = Run(Continue, "InfiniteRoomName=A3", "InfiniteLifeCount=3", "InfiniteSwordCount=0");
        InfiniteModeGameInfo info = play.Script<InfiniteModeGameInfo>();
        // The goblin starts at row 8, column 7 (Y first); after the hero swipes right and stops,
        // it stands one row up, at row 7.
        Assert.Equal((8, 7), (info.monsterBArrY[0], info.monsterBArrX[0]));
        play.Swipes("r", 3);
        Assert.Equal((7, 7), (info.monsterBArrY[0], info.monsterBArrX[0]));
        play.Swipes("d", 6);
        Assert.Equal(2, play.Int("InfiniteLifeCount"));
        Assert.Equal("B4", Room(play));
    }

    [Fact]
    public void AnEndlessSlideThroughAnOpenEdgeCostsALife()
    {
        // C12's third row is open at both edges and holds no stone
        using Play play = Run(Continue, "InfiniteRoomName=C12", "InfiniteLifeCount=3", "InfiniteSwordCount=3");
        // These swipes cost nothing; the next left slide along the open row costs a life (3 to 2)
        // and the hero stays in C12.
        play.Swipes("lu", 3);
        Assert.Equal(3, play.Int("InfiniteLifeCount"));
        play.Swipes("l", 6);
        Assert.Equal(2, play.Int("InfiniteLifeCount"));
        Assert.Equal("C12", Room(play));
    }

    [Fact]
    public void AChestGivesItsItemOnce()
    {
        using Play play = Run(StartNew);
        play.Swipes("rd", 5);
        play.Do("click InfiniteModeScene.OnTreasurePanelCloseButtonClicked\nwait 1");
        // The taken chest's cell at [7, 7] becomes "."; walking back onto it opens no treasure
        // panel.
        Assert.Equal(".", play.Script<InfiniteModeGameInfo>().mapInfo[7, 7]);
        play.Swipes("ur", 4);
        play.Swipes("d", 5);
        Assert.DoesNotContain("TreasurePanel", play.Screen());
    }

    [Fact]
    public void AMapPieceFromTheGoblerShowsInTheGemListOpenedInTheDungeon()
    {
        using Play play = Run(Continue, "InfiniteRoomName=A2", "InfiniteLifeCount=3", "InfiniteSwordCount=2", "Gold=100");
        play.Swipes("r", 4);
        play.Do("click InfiniteModeScene.GoblinShopLeftButtonClicked LeftButton\nwait 1\nclick InfiniteModeScene.GoblinShopCloseButtonClicked false\nwait 1");
        // Buying the MapPiece for 100 gold writes 2 as the first GotTrophy digit.
        Assert.Equal("2000000000000000000000000000000", play.Text("GotTrophy"));
        string screen = play.Do("click InfiniteModeScene.OnMenuButtonClicked\nwait 2\nclick MenuScript.OnTreasureButtonClicked\nwait 1\nshow");
        Assert.Contains("TrophyImage01 [sprTrophy32]\n          MapAImage [sprMapMark0]", screen);
    }

    [Fact]
    public void AnEpisodeRoomEndsTheRunWithItsDialog()
    {
        // a run saved in A9, one of the two rooms whose doors lead to F10, the second episode's room
        using Play play = Run(Continue, "InfiniteRoomName=A9", "InfiniteLifeCount=3", "InfiniteSwordCount=3", "GotEpisode=1000000000000000");
        // Up then left takes the hero from A9 into F10; the next swipes reach the episode.
        play.Swipes("ul", 6);
        Assert.Equal("F10", Room(play));
        play.Swipes("urd", 6);
        Assert.Contains("Text \"You found a new episode!\"", play.Screen());
        // The second GotEpisode flag is set beside the first, which was saved before.
        Assert.Equal("1100000000000000", play.Text("GotEpisode"));
        string screen = play.Do("click InfiniteModeScene.OnTreasurePanelCloseButtonClicked\nwait 3\nshow");
        Assert.Contains("CharDialogText \"Got gold, customer?\"", screen);
        // After the dialog the run ends: Main loads offering START NEW, and the saved room is back
        // at A1.
        string shown = play.Do("click DialogScript.OnDialogNextClicked\nwait 5\nshow");
        Assert.Contains("scene Main", shown);
        Assert.Contains("\"START NEW\"", shown);
        Assert.Equal("A1", play.Text("InfiniteRoomName"));
    }

    [Fact]
    public void TheTreasureVideoGivesARandomItemAfterTheVideo()
    {
        using Play play = Run(Continue, "InfiniteRoomName=A3", "InfiniteLifeCount=1", "InfiniteSwordCount=1", "Gold=0");
        Assert.Contains("TreasureRewardsPanel", play.Do("wait 6\nshow"));
        play.Do("click InfiniteModeScene.OnTreasureRewardsShowVideoAdsButtonClicked\nwait 1");
        // Each counter is measured from its start (1 life, 1 sword, 0 gold, with gold counted in
        // hundreds). For example, one extra life gives 2-1 + 1-1 + 0/100 = 1, which must lie from
        // 1 to 3.
        int gained = play.Int("InfiniteLifeCount") - 1 + play.Int("InfiniteSwordCount") - 1 + play.Int("Gold") / 100;
        Assert.InRange(gained, 1, 3);
        // ShowAdsStatus is back at 0 once the video's reward is paid.
        Assert.Equal(0, play.Int("ShowAdsStatus"));
    }

    [Fact]
    public void ContinueResumesTheSavedRoomAndStartNewBeginsAtA1()
    {
        using Play play = new Play("InfiniteModeOpened=1", "InfiniteRoomName=A3", "InfiniteLifeCount=2", "InfiniteSwordCount=1");
        Assert.Contains("\"CONTINUE\"", play.Do("wait 3\nclick Main.OnInfiniteModeButtonClicked\nwait 2\nshow"));
        play.Do("click Main.OnInfiniteModeContinueButtonClicked\nwait 4");
        Assert.Equal("A3", Room(play));
        Assert.Equal(2, play.Int("InfiniteLifeCount"));

        using Play fresh = new Play("InfiniteModeOpened=1");
        // Without a saved room the dungeon menu offers no CONTINUE button.
        Assert.DoesNotContain("\"CONTINUE\"", fresh.Do("wait 3\nclick Main.OnInfiniteModeButtonClicked\nwait 2\nshow"));
    }
}
