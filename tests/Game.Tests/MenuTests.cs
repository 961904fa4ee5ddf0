/*
 * Drives the settings menu, the minimap, the gem list and the episode screens through Play the way
 * a player taps them, and checks saved prefs and the printed screen tree after each step. Each
 * test builds a Play seeded with prefs and runs newline-separated host commands such as wait,
 * click Script.Method with optional arguments, and show. It then matches substrings of what the
 * host printed. Play.Do also fails the test if the engine logged any error, so every step doubles
 * as an error check. Objects reached through GameObject.Find or Play.Script are read or set
 * between commands.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Three seconds let the Main scene come up before the settings button is pressed, and two more
    /// let the menu panel finish opening. Tests that open something else pass their own script
    /// instead.
    /// </summary>
    const string OpenSettings = "wait 3\nclick Main.OnSettingsButtonClicked\nwait 2";

    /// <summary>
    /// Starts a game with FreeScrollAndPortal set to 1 followed by the test's own prefs, runs the
    /// opening script and hands back the Play. The caller owns it and disposes it with using, which
    /// deletes the prefs file.
    /// </summary>
    static Play OpenMenu(string open, params string[] savedPrefs)
    {
        Play play = new Play(new[] { "FreeScrollAndPortal=1" }.Concat(savedPrefs).ToArray());
        play.Do(open);
        return play;
    }

    [Fact]
    public void TheLanguageGoesRoundEnglishJapaneseKoreanAndEveryOpenTextFollows()
    {
        using Play play = OpenMenu(OpenSettings);
        // Each press of the language button moves one step in the cycle EN, JP, KO, EN and writes
        // the new code to the Language pref. The one-second wait lets the texts and the title
        // image switch before the tree is printed.
        string screen = play.Do("click MenuScript.OnLanguageChangeButtonClicked\nwait 1\nshow");
        Assert.Equal("JP", play.Text("Language"));
        // The spaces after the newline are part of the match. The printed tree indents children
        // under their parent, so this pins the Japanese text to the settings button's own label.
        Assert.Contains("SettingsButton\n          Text \"設定\"", screen);
        Assert.Contains("Text \"ストーリー\"", screen);
        Assert.Contains("TitleImage [sprMainTitleJP]", screen);
        play.Do("click MenuScript.OnLanguageChangeButtonClicked\nwait 1");
        Assert.Equal("KO", play.Text("Language"));
        Assert.Contains("Text \"스토리\"", play.Screen());
        play.Do("click MenuScript.OnLanguageChangeButtonClicked\nwait 1");
        Assert.Equal("EN", play.Text("Language"));
    }

    [Fact]
    public void EffectMusicSmoothnessAndTheGoblerToggleAreSaved()
    {
        using Play play = OpenMenu(OpenSettings);
        // Both switches start on, so one press turns each off: the prefs become 0, the buttons
        // swap to their off sprites and the background music source stops.
        string screen = play.Do("click MenuScript.OnEffectOnOffButtonClicked\nclick MenuScript.OnMusicOnOffButtonClicked\nshow");
        Assert.Equal(0, play.Int("EffectOn"));
        Assert.Equal(0, play.Int("MusicOn"));
        Assert.Contains("EffectOnOffButton [sprEffectOff]", screen);
        Assert.Contains("MusicOnOffButton [sprMusicOff]", screen);
        Assert.False(GameObject.Find("BGManager").GetComponent<AudioSource>().isPlaying);

        // The slider and toggle are set on the components first, and their handlers are then
        // invoked by name, so the handlers find the new values already on the widgets. Here the
        // slider ends at 5 and the toggle off, saved as 5 and 0.
        GameObject.Find("SmoothnessSlider").GetComponent<Slider>().value = 5;
        GameObject.Find("RewardGobblerToggle").GetComponent<Toggle>().isOn = false;
        play.Do("click MenuScript.OnSmoothnessSliderValueChanged\nclick MenuScript.OnRewardGobblerToggleValueChanged");
        Assert.Equal(5, play.Int("SmoothnessValue"));
        Assert.Equal(0, play.Int("ShowRewardGobbler"));
        // Closing removes the menu panel from the printed tree, so its name must not appear at
        // all.
        Assert.DoesNotContain("MenuPanel", play.Do("click MenuScript.OnCloseButtonClicked\nwait 1\nshow"));
    }

    [Fact]
    public void TheStorySceneReadsTheSmoothnessWhenTheMenuClosesAndItsMusicComesBack()
    {
        using Play play = OpenMenu("wait 3\nclick Main.OnChapterLevelButtonClicked 1\nwait 4\nclick StoryModeScene.OnMenuButtonClicked\nwait 2");
        AudioSource music = GameObject.Find("BGManager").GetComponent<AudioSource>();
        // Two presses of the music switch stop and then restart the same AudioSource, so turning
        // music back on inside a stage resumes it.
        play.Do("click MenuScript.OnMusicOnOffButtonClicked");
        Assert.False(music.isPlaying);
        play.Do("click MenuScript.OnMusicOnOffButtonClicked");
        Assert.True(music.isPlaying);
        GameObject.Find("SmoothnessSlider").GetComponent<Slider>().value = 1;
        play.Do("click MenuScript.OnSmoothnessSliderValueChanged\nclick MenuScript.OnCloseButtonClicked\nwait 1");
        // smoothnessValue is private, so it is read by reflection. If the field is renamed,
        // GetField returns null and GetValue throws, which fails the test.
        FieldInfo smoothness = typeof(StoryModeScene).GetField("smoothnessValue", BindingFlags.Instance | BindingFlags.NonPublic);
        // The story scene's private field holds the slider's 1 once the menu has closed.
        Assert.Equal(1, smoothness.GetValue(play.Script<StoryModeScene>()));
    }

    [Fact]
    public void ResetAsksFirstAndKeepsOnlyTheSettingsAndTheHairBand()
    {
        using Play play = OpenMenu(OpenSettings, "Gold=900", "Language=KO", "MusicOn=0", "BetaHairBandPurchased=1", "BestMovesC01L01Easy=5");
        // The first reset press only opens the confirmation popup. Answering no closes it and
        // leaves the 900 gold untouched.
        Assert.Contains("ResetPopUpPanel", play.Do("click MenuScript.OnResetButtonClicked\nshow"));
        Assert.DoesNotContain("ResetPopUpPanel", play.Do("click MenuScript.OnResetPopUpNoButtonClicked\nshow"));
        Assert.Equal(900, play.Int("Gold"));

        // Yes wipes the prefs and reloads Main, which the host reports as a scene line during the
        // four-second wait. Progress then reads back as 0, while the language, the music switch
        // and the purchase survive.
        string shown = play.Do("click MenuScript.OnResetButtonClicked\nclick MenuScript.OnResetPopUpYesButtonClicked\nwait 4");
        Assert.Contains("scene Main", shown);
        Assert.Equal(0, play.Int("Gold"));
        Assert.Equal(0, play.Int("BestMovesC01L01Easy"));
        Assert.Equal("KO", play.Text("Language"));
        Assert.Equal(0, play.Int("MusicOn"));
        Assert.Equal(1, play.Int("BetaHairBandPurchased"));
    }

    [Fact]
    public void ReviewCreditsAndTheVersionText()
    {
        using Play play = OpenMenu(OpenSettings, "Gold=10");
        // The store-page button opens the game's store listing and also writes 1 to the pref
        // checked next, so the rating prompt stays hidden afterwards.
        Assert.Contains("open url https://play.google.com/store/apps/details?id=com.example.godongo", play.Do("click MenuScript.OnReviewButtonClicked"));
        Assert.Equal(1, play.Int("DoNotShowReviewPopUp"));
        // Tapping the version text opens a social page.
        Assert.Contains("open url https://www.facebook.com/examplegames", play.Do("click MenuScript.OnVersionTextClicked"));

        play.Do("click MenuScript.OnCreditsButtonClicked");
        // The credits gold button pays nothing for the first nine presses, so gold stays at the
        // seeded 10. The tenth press adds 3000, giving 3010, and the gold label refreshes at once.
        for (int i = 0; i < 9; i++) play.Do("click MenuScript.OnCreditsGetGoldButtonClicked");
        Assert.Equal(10, play.Int("Gold"));
        play.Do("click MenuScript.OnCreditsGetGoldButtonClicked");
        Assert.Equal(3010, play.Int("Gold"));
        Assert.Contains("GoldCurrentHave \"3010\"", play.Screen());
        // An eleventh press after the payout adds nothing, so the bonus is paid once.
        play.Do("click MenuScript.OnCreditsGetGoldButtonClicked\nclick MenuScript.OnCreditsCloseButtonClicked");
        Assert.Equal(3010, play.Int("Gold"));
    }

    [Fact]
    public void GiveUpReturnsToTheModesMenuOnMain()
    {
        using Play story = OpenMenu("wait 3\nclick Main.OnChapterLevelButtonClicked 1\nwait 4\nclick StoryModeScene.OnMenuButtonClicked\nwait 2");
        // In a story stage the menu's give-up button reads GIVE UP. The extra argument on the
        // click names the pressed button object.
        Assert.Contains("GiveUpButton\n            Text \"GIVE UP\"", story.Screen());
        string shown = story.Do("click MenuScript.OnGiveUpButtonClicked GiveUpButton\nwait 4\nshow");
        Assert.Contains("scene Main", shown);
        // After the scene change the player lands on the stage select list, not Main's front
        // screen.
        Assert.Contains("\"SELECT A STAGE\"", shown);

        using Play dungeon = OpenMenu("wait 3\nclick Main.OnInfiniteModeContinueButtonClicked\nwait 4\nclick InfiniteModeScene.OnMenuButtonClicked\nwait 1", "InfiniteModeOpened=1", "InfiniteRoomName=A2", "InfiniteLifeCount=2", "InfiniteSwordCount=2");
        // In the dungeon the same button reads SAVE AND QUIT and keeps the run. Back on Main the
        // continue option is offered and the saved room is still A2.
        Assert.Contains("Text \"SAVE AND QUIT\"", dungeon.Screen());
        shown = dungeon.Do("click MenuScript.OnGiveUpButtonClicked\nwait 4\nshow");
        Assert.Contains("\"CONTINUE\"", shown);
        Assert.Equal("A2", dungeon.Text("InfiniteRoomName"));
    }

    [Fact]
    public void TheMinimapShowsVisitedRoomsAndItsPortalGoesToOne()
    {
        using Play play = OpenMenu("wait 3\nclick Main.OnSettingsButtonClicked\nwait 2\nclick MenuScript.OnMiniMapButtonClicked\nwait 1",
            "InfiniteModeOpened=1", "PortalCount=1", "MiniMapRoomOpen1=1", "MiniMapRoomOpen2=1", "MiniMapRoomOpen3=10", "MiniMapRoomOpen15=000000000010000000");
        string screen = play.Screen();
        Assert.Contains("ImageA02F [sprMiniMap0]", screen);
        Assert.Contains("ImageB03F [sprMiniMap2]", screen);
        Assert.Contains("ImageK15F [sprMiniMap0]", screen);
        // The progress line divides visited rooms by all rooms: 4 of 209 is 1.91 percent, printed
        // with one decimal as 1.9%.
        Assert.Contains("ProgressText \"4 / 209 (1.9%)\"", screen);
        Assert.Contains("PortalCurrentHave \"X 1\"", screen);

        // Three marks give three answers: the first room needs no portal, an unvisited room is
        // refused, and a visited one asks to spend a portal. Each message popup is dismissed with
        // OK before the next mark is tapped.
        Assert.Contains("\"No portal is needed for the first room.\"", play.Do("click MenuScript.OnMapMarkClicked ImageA01F\nwait 1\nshow"));
        play.Do("click CommonPopUpScript.OnOKButtonClicked\nwait 1");
        Assert.Contains("\"You have not visited this room yet.\"", play.Do("click MenuScript.OnMapMarkClicked ImageB03F\nwait 1\nshow"));
        play.Do("click CommonPopUpScript.OnOKButtonClicked\nwait 1");
        Assert.Contains("\"Use a portal to go to this room?\"", play.Do("click MenuScript.OnMapMarkClicked ImageK15F\nwait 1\nshow"));

        // Confirming loads the dungeon scene in the chosen room, spends the single portal and
        // shows the room as floor 15F.
        Assert.Contains("scene InfiniteMode", play.Do("click PortalPopUpScript.OnYesButtonClicked\nwait 5"));
        Assert.Equal(0, play.Int("PortalCount"));
        Assert.Equal("K15", play.Script<InfiniteModeGameInfo>().roomName);
        Assert.Contains("CurrentRoomNameText \"FLOOR 15F\"", play.Screen());
    }

    [Fact]
    public void APortalWithNoneLeftOpensTheShop()
    {
        using Play play = OpenMenu("wait 3\nclick Main.OnSettingsButtonClicked\nwait 2\nclick MenuScript.OnMiniMapButtonClicked\nwait 1\nclick MenuScript.OnMapMarkClicked ImageA02F\nwait 1",
            "InfiniteModeOpened=1", "PortalCount=0", "MiniMapRoomOpen2=1");
        string screen = play.Do("click PortalPopUpScript.OnYesButtonClicked\nwait 2\nshow");
        Assert.Contains("ShopPopUpPanel", screen);
        // The portal row's name, price 500, 0 owned and shine image are matched as one block, so
        // their order and indentation in the tree matter.
        Assert.Contains("PortalItem\n      NameText \"PORTAL\"\n      PriceText \"500\"\n      CountText \"0 owned\"\n      ShineImage", screen);
    }

    [Fact]
    public void TheGemListShowsTheGemsAndTheMapPiecesHints()
    {
        // gem 2 lies in F8, behind the doors of D7 and E7
        using Play play = OpenMenu("wait 3\nclick Main.OnTrophyButtonClicked\nwait 2", "GotTrophy=1200000000000000000000000000000");
        string screen = play.Screen();
        // The second gem shows its collected sprite with two map-piece marks printed directly
        // beneath it.
        Assert.Contains("TrophyImage02 [sprTrophy32]\n          MapAImage [sprMapMark3]\n          MapBImage [sprMapMark4]", screen);
        Assert.Contains("TrophyImage01 [sprTrophy1]", screen);
        Assert.Contains("TrophyImage31 [sprTrophy0]", screen);
        // The ratio counts collected gems against the 31 listed, and here one is counted.
        Assert.Contains("RatioText \" (1/31)\"", screen);
    }

    [Fact]
    public void TheEpisodeAfterStageTenIsTheNextChaptersFirst()
    {
        using Play play = OpenMenu("wait 3\nclick Main.OnSettingsButtonClicked\nwait 2\nclick MenuScript.OnEpisodeButtonClicked\nwait 1",
            "BestMovesC01L09Easy=5", "BestMovesC01L10Easy=5", "BestMovesC02L01Easy=5");
        // The argument 0110 matches the C01L10 key, chapter 1 stage 10. The next popup after its
        // dialog leads on to chapter 2's first episode.
        play.Do("click MenuScript.OnEpisodeStoryModeStageButtonClicked 0110\nwait 2");
        Assert.Contains("PopUpMessage \"See the next episode?\"", play.Do("click EpisodeDialogScript.OnDialogNextClicked\nwait 2\nshow"));
        Assert.Contains("CharDialogText \"The forest's stones rise quest by quest.\"", play.Do("click EpisodeDialogScript.OnNextDialogPopUpContinueButtonClicked\nwait 1\nshow"));
    }

    [Fact]
    public void TheEpisodeDialogGoesOnToTheNextClearedStageAndCloses()
    {
        using Play play = OpenMenu("wait 3\nclick Main.OnSettingsButtonClicked\nwait 2\nclick MenuScript.OnEpisodeButtonClicked\nwait 1",
            "BestMovesC01L01Easy=5", "BestMovesC01L02Easy=5", "GotEpisode=1000000000000000");
        string screen = play.Screen();
        Assert.Contains("StoryModeLine1\n        Button01 [sprNPCPriest0]", screen);
        Assert.Contains("Button03 [sprQuestionGrey]", screen);
        Assert.Contains("DungeonModeLine1\n        Button01 [sprNPCKnight0]", screen);

        // The host refuses both a locked story stage and a locked dungeon episode, and no dialog
        // panel opens.
        Assert.Contains("refused", play.Do("click MenuScript.OnEpisodeStoryModeStageButtonClicked 0103 StoryModeLine1/Button03\nclick MenuScript.OnEpisodeDungeonModeStageButtonClicked 2 DungeonModeLine1/Button02"));
        Assert.DoesNotContain("EpisodeDialogPanel", play.Screen());
        screen = play.Do("click MenuScript.OnEpisodeStoryModeStageButtonClicked 0101 StoryModeLine1/Button01\nwait 2\nshow");
        Assert.Contains("CharDialogText \"Welcome, Don. Gather what the village needs.\"", screen);
        Assert.Contains("PopUpMessage \"See the next episode?\"", play.Do("click EpisodeDialogScript.OnDialogNextClicked\nwait 2\nshow"));
        // Continue moves to the next cleared stage's episode. Pressing the same button again is
        // refused because the popup has already closed.
        Assert.Contains("CharDialogText \"Well done! Now go further.\"", play.Do("click EpisodeDialogScript.OnNextDialogPopUpContinueButtonClicked ContinueButton\nwait 1\nshow"));
        Assert.Contains("refused", play.Do("click EpisodeDialogScript.OnNextDialogPopUpContinueButtonClicked ContinueButton"));
        // Past the last cleared stage the next popup says there is nothing more. Closing it hides
        // the panel and clears IsEpisodeDialogShowing.
        Assert.Contains("\"That is every episode you have found so far.\"", play.Do("click EpisodeDialogScript.OnDialogNextClicked\nwait 2\nshow"));
        Assert.DoesNotContain("EpisodeDialogPanel", play.Do("click EpisodeDialogScript.OnNextDialogPopUpCloseButtonClicked\nwait 1\nshow"));
        Assert.False(play.Script<MenuScript>().IsEpisodeDialogShowing);

        // Dungeon episode 1 opens with its own character.
        Assert.Contains("CharNameText \"SIR STEVE\"", play.Do("click MenuScript.OnEpisodeDungeonModeStageButtonClicked 1\nwait 2\nshow"));
    }
}
