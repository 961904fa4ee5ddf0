/*
 * Plays story stages by swipes and checks the hero's moves, the monsters, the clear panel and the
 * rewards saved per stage and difficulty. StartStage formats the stage number into the route from
 * Main to that stage. Seeding the previous stage's best moves unlocks the stage under test. Record
 * and bonus keys carry an Easy suffix on easy and none on hard, and gold is paid per star.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StoryTests
{
    /// <summary>
    /// StartStage replaces {0} with the stage number.
    /// </summary>
    const string ToStage = "wait 3\nclick Main.OnStoryModeButtonClicked\nwait 2\nclick Main.OnChapterLevelButtonClicked {0}\nwait 4";

    static Play StartStage(int stage, params string[] savedPrefs)
    {
        Play play = new Play(savedPrefs);
        play.Do(string.Format(ToStage, stage));
        return play;
    }

    /// <summary>
    /// charPos holds Y and X, which the tests compare as a tuple.
    /// </summary>
    static POSITION Hero(Play play) { return play.Script<StoryModeGameInfo>().charPos; }

    [Fact]
    public void StageOneOneIsPlayedToItsClearWithStarsBestMovesAndGold()
    {
        using Play play = StartStage(1);
        string screen = play.Screen();
        Assert.Contains("ModeText \"STORY - 1\"", screen);
        Assert.Contains("CharacterImage [sprHero", screen);
        Assert.Contains("Obj0605 [sprTileDown]", screen);
        Assert.Contains("TutorialText \"Swipe down\"", screen);

        // Five moves clear stage 1 with three stars. At 25 gold a star on easy that pays 75, and
        // the best record and the star count are saved.
        play.Swipes("dluru");
        play.Do("wait 4");
        screen = play.Screen();
        Assert.Contains("StageTotalMovesValue \"5 MOVES\"", screen);
        Assert.Contains("StarImage3", screen);
        Assert.Contains("BonusGoldValue \"75\"", screen);
        Assert.Equal(5, play.Int("BestMovesC01L01Easy"));
        Assert.Equal(3, play.Int("Stage1BonusGotEasy"));
        Assert.Equal(75, play.Int("Gold"));
    }

    [Fact]
    public void MoreMovesGiveFewerStarsAndAReplayPaysOnlyForNewStars()
    {
        using Play play = StartStage(1);
        // Seven moves earn two stars and 50 gold.
        play.Swipes("udlurdu");
        play.Do("wait 4");
        Assert.Equal(7, play.Int("BestMovesC01L01Easy"));
        Assert.Equal(2, play.Int("Stage1BonusGotEasy"));
        Assert.Equal(50, play.Int("Gold"));

        play.Do("click StoryModeScene.OnStageClearRetryButtonClicked\nwait 3");
        // A replay in five moves lowers the record to 5 and pays only the third star's 25,
        // bringing gold to 75.
        play.Swipes("dluru");
        play.Do("wait 4");
        Assert.Equal(5, play.Int("BestMovesC01L01Easy"));
        Assert.Equal(3, play.Int("Stage1BonusGotEasy"));
        Assert.Equal(75, play.Int("Gold"));

        play.Do("click StoryModeScene.OnStageClearRetryButtonClicked\nwait 3");
        // A worse replay changes neither the record nor the gold.
        play.Swipes("udlurdu");
        play.Do("wait 4");
        Assert.Equal(5, play.Int("BestMovesC01L01Easy"));
        Assert.Equal(75, play.Int("Gold"));
    }

    [Fact]
    public void TheHardDifficultyKeepsItsOwnRecordAndPaysMore()
    {
        using Play play = StartStage(1, "BestMovesC01L01Easy=5", "StoryDifficultyEasy=0", "BestMovesC01L01=9");
        play.Swipes("dluru");
        play.Do("wait 4");
        Assert.Equal(5, play.Int("BestMovesC01L01"));
        Assert.Equal(3, play.Int("Stage1BonusGot"));
        Assert.Equal(150, play.Int("Gold"));
    }

    [Fact]
    public void TheHeroSlidesToBeforeAStoneAndTheBoardWrapsAtItsEdges()
    {
        using Play play = StartStage(1);
        // The hero starts at (5,5). Swiping down slides him to (9,5), where the next stone stops
        // him, and starts phase 2.
        Assert.Equal((5, 5), (Hero(play).Y, Hero(play).X));
        play.Swipes("d");
        Assert.Equal((9, 5), (Hero(play).Y, Hero(play).X));
        Assert.Equal(2, play.Script<StoryModeGameInfo>().phase);
        play.Swipes("l");
        // A left swipe from column 5 lands on column 7, so the slide has wrapped past the left
        // edge.
        Assert.Equal((9, 7), (Hero(play).Y, Hero(play).X));
    }

    [Fact]
    public void TheSameSwipeTwiceIsAWrongMoveAndNoMove()
    {
        using Play play = StartStage(1);
        play.Swipes("u");
        POSITION before = Hero(play);
        // Sounds are cleared so only the second swipe's sounds are checked.
        Engine.Sounds.Clear();
        play.Swipes("u");
        // Repeating the last direction plays the wrong-move sound, leaves the hero in place and
        // does not count a move.
        Assert.Contains("Audio/wrong_move", Engine.Sounds);
        Assert.Equal((before.Y, before.X), (Hero(play).Y, Hero(play).X));
        Assert.Contains("CurrentStageMovesValue \"1 MOVES\"", play.Screen());
    }

    [Fact]
    public void WalkingIntoAFlameEndsTheGame()
    {
        using Play play = StartStage(7, "BestMovesC01L06Easy=5");
        Assert.DoesNotContain("GameOverPanel", play.Screen());
        // In stage 7 a single down swipe reaches the flame.
        play.Swipes("d");
        Assert.Contains("GameOverPanel", play.Screen());
        Assert.Contains("Audio/monster_attack", Engine.Sounds);
    }

    [Fact]
    public void AGoblinComesInWithTheThirdQuestOfStageOneFiveStepsTowardTheHeroAndEndsACarelessGame()
    {
        using Play play = StartStage(5, "BestMovesC01L04Easy=5");
        StoryModeGameInfo info = play.Script<StoryModeGameInfo>();
        Assert.DoesNotContain("MonsterBImage00 [sprMonsterB", play.Screen());
        // The goblin appears only once these five moves reach phase 3, together with a hint.
        play.Swipes("rduld");
        Assert.Equal(3, info.phase);
        string screen = play.Do("wait 2\nshow");
        Assert.Contains("TutorialHelp \"A goblin steps closer each time Don stops.\"", screen);
        Assert.Contains("MonsterBImage00 [sprMonsterB", screen);
        // An up swipe then ends the game with the goblin's game-over animation.
        play.Swipes("u");
        Assert.Contains("GameOverImage [Animation/gameover_goblin", play.Screen());

        using Play careful = StartStage(5, "BestMovesC01L04Easy=5");
        info = careful.Script<StoryModeGameInfo>();
        careful.Swipes("rduld");
        (int, int) goblin = (info.monsterBArrY[0], info.monsterBArrX[0]);
        careful.Swipes("r");
        // After one stop the goblin's Manhattan distance from its old cell is exactly 1, a single
        // step.
        Assert.Equal(1, System.Math.Abs(info.monsterBArrY[0] - goblin.Item1) + System.Math.Abs(info.monsterBArrX[0] - goblin.Item2));
        careful.Swipes("urdlu");
        careful.Do("wait 4");
        // Five moves plus one plus five make the 11 saved as the best.
        Assert.Equal(11, careful.Int("BestMovesC01L05Easy"));
    }

    [Fact]
    public void DemonsSlideTheWayTheHeroSlidesMergeAndEndACarelessGameOfStageOneEight()
    {
        using Play play = StartStage(8, "BestMovesC01L07Easy=5");
        StoryModeGameInfo info = play.Script<StoryModeGameInfo>();
        // Stage 8 starts with three live demons. One left swipe slides two into one cell, leaving
        // two alive.
        Assert.Equal(3, info.monsterCStatus.Count(s => s == StoryModeGameInfo.MONSTERSTATUS.Alive));
        play.Swipes("l");
        Assert.Equal(2, info.monsterCStatus.Count(s => s == StoryModeGameInfo.MONSTERSTATUS.Alive));

        using Play careless = StartStage(8, "BestMovesC01L07Easy=5");
        // Down then left ends the game with the demon animation.
        careless.Swipes("dl");
        Assert.Contains("GameOverImage [Animation/gameover_demon", careless.Screen());

        using Play careful = StartStage(8, "BestMovesC01L07Easy=5");
        careful.Swipes("uldludr");
        careful.Do("wait 4");
        // Seven moves clear the stage and are saved as its best.
        Assert.Equal(7, careful.Int("BestMovesC01L08Easy"));
    }

    [Fact]
    public void ClearingStageOneTwoOpensTheModesAndTheNextStageFollowsTheDialog()
    {
        using Play play = StartStage(2, "BestMovesC01L01Easy=5");
        play.Swipes("dlur");
        play.Do("wait 4");
        // Clearing stage 2 sets both mode unlock flags.
        Assert.Equal(1, play.Int("InfiniteModeOpened"));
        Assert.Equal(1, play.Int("TimeAttackModeOpened"));

        // The next-stage button first plays a dialog, then shows a popup announcing the new modes.
        // Stage 3 begins only after OK.
        string screen = play.Do("click StoryModeScene.OnStageClearGoNextStageButtonClicked\nwait 3\nshow");
        Assert.Contains("CharNameText \"CARDINAL RAMSEY\"", screen);
        screen = play.Do("click DialogScript.OnDialogNextClicked\nwait 3\nshow");
        Assert.Contains("\"The dungeon and time attack are open!\"", screen);
        screen = play.Do("click CommonPopUpScript.OnOKButtonClicked\nwait 3\nshow");
        Assert.Contains("ModeText \"STORY - 3\"", screen);
    }

    [Fact]
    public void TheClearPanelGoesBackToTheStoryMenu()
    {
        using Play play = StartStage(1);
        play.Swipes("dluru");
        // The clear panel's main button returns to Main on the stage select list.
        string shown = play.Do("wait 4\nclick StoryModeScene.OnStageClearGoMainButtonClicked\nwait 3\nshow");
        Assert.Contains("scene Main", shown);
        Assert.Contains("\"SELECT A STAGE\"", shown);
    }

    [Fact]
    public void ABonusStageEndsWithItsClearPanelPayingThreeHundredAStar()
    {
        using Play play = new Play("BestMovesC01L10Easy=5");
        play.Do("wait 3\nclick Main.OnStoryModeButtonClicked\nwait 2\nclick Main.OnBonusStageButtonClicked 2\nwait 4");
        Assert.Contains("ModeText \"STORY - BONUS 2\"", play.Screen());
        play.Swipes("lulu");
        string screen = play.Do("wait 4\nshow");
        // Three stars at 300 each pay 900. A bonus stage's clear panel has no next-stage button,
        // and its stars are saved under its own key.
        Assert.Contains("BonusGoldValue \"900\"", screen);
        Assert.DoesNotContain("StageClearGoNextStageButton", screen);
        Assert.Equal(3, play.Int("StageBonus2BonusGotEasy"));
        Assert.Equal(900, play.Int("Gold"));
        Assert.Contains("scene Main", play.Do("click StoryModeScene.OnStageClearGoMainButtonClicked\nwait 3"));
    }
}
