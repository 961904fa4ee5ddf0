/*
 * Drives time attack through a scripted Play session seeded with saved values. The main menu shows
 * the best score, and Try loads the TimeAttackMode scene. Its menu has a disabled smoothness
 * slider and no mini map button. Giving up returns to Main with the seeded scores.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TimeAttackTests
{
    [Fact]
    public void TryLoadsTheTimeAttackWhoseMenuFixesTheSmoothnessAndGiveUpReturnsToItsPanel()
    {
        using Play play = new Play("FreeScrollAndPortal=1", "TimeAttackModeOpened=1", "TimeAttackRecentScore=1200", "TimeAttackBestScore=34500", "SmoothnessValue=5");
        Assert.Contains("BestScore \"34,500\"", play.Do("wait 3\nclick Main.OnTimeAttackModeButtonClicked\nwait 2\nshow"));
        Assert.Contains("scene TimeAttackMode", play.Do("click Main.OnTimeAttackModeTryButtonClicked\nwait 3"));
        Assert.Contains("ModeText \"TIME ATTACK\"", play.Screen());

        string screen = play.Do("click TimeAttackModeScene.OnMenuButtonClicked\nwait 2\nshow");
        // The slider shows 3 although SmoothnessValue is seeded as 5. Clicking the disabled
        // slider's callback still leaves the saved value at 5.
        Assert.Contains("SmoothnessSlider (value 3)", screen);
        Assert.False(GameObject.Find("SmoothnessSlider").GetComponent<Slider>().enabled);
        Assert.DoesNotContain("MiniMapButton", screen);
        play.Do("click MenuScript.OnSmoothnessSliderValueChanged");
        Assert.Equal(5, play.Int("SmoothnessValue"));
        // The language button retranslates the mode title in place while the menu is open.
        Assert.Contains("ModeText \"タイムアタック\"", play.Do("click MenuScript.OnLanguageChangeButtonClicked\nwait 1\nshow"));

        string shown = play.Do("click MenuScript.OnGiveUpButtonClicked\nwait 4\nshow");
        Assert.Contains("scene Main", shown);
        Assert.Contains("RecentScore \"1,200\"", shown);
        Assert.Contains("BestScore \"34,500\"", shown);
    }
}
