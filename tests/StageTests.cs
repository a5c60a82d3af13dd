using System;
using System.IO;
using System.Linq;
using AdExtension;
using EscapeSystem;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The stages as the host plays them: its scenes, its commands and its screen.
/// </summary>
public class StageTests
{
    /// <summary>
    /// Starts the stage and reads its two opening lines.
    /// </summary>
    static BaseGameManager Start(int stage)
    {
        Host.Start(stage);
        Run("press next", "press next");
        return Host.Manager;
    }

    static string Run(params string[] commands)
    {
        string screen = string.Empty;
        foreach (string command in commands) { screen = Host.Run(command); }
        return screen;
    }

    [Theory]
    [InlineData(4, "items: 弓矢(item_4_arrow2)")]
    [InlineData(5, "items: ")]
    [InlineData(6, "items: メモ(item_6_paper_02) 地図(item_6_map)")]
    [InlineData(7, "items: メモ(item_7_notes_02)")]
    public void WalkthroughClearsTheStageAndTearsItDown(int stage, string items)
    {
        Host.Start(stage);
        string[] screens = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "walkthrough", "stage_0" + stage + ".txt")).Select(Host.Run).ToArray();

        Assert.DoesNotContain(screens, screen => screen.StartsWith("no ") || screen.StartsWith("unknown"));
        Assert.Contains("STAGE CLEAR", screens.Last());
        Assert.Contains(items + "\n", screens.Last().Replace("\r", string.Empty));
        BaseGameManager manager = Host.Manager;
        Assert.True(manager.IsCleared);
        Assert.Empty(manager.GetBgObj.GetComponentsInChildren<BgObjGroup>(true));
        Assert.Equal(0, manager.GetUpScreen.transform.childCount);
        Assert.All(manager.GetItem.GetItems, item => Assert.False(Session.GetBool(item.tag)));
        Assert.DoesNotContain(AdManager.Instance.Shown, ad => ad.Contains("バナー"));
    }

    [Fact]
    public void SlidingDoorsMoveOneSlotWhereTheirNeighboursLet()
    {
        BaseGameManager manager = Start(5);
        manager.BgMove("1Fの廊下", "1Fの廊下");
        Func<int, float> x = door => manager.GetComponentsInChildren<BgObjEvent>().First(o => o.name == "doors[" + door + "]").Position.x - manager.GetComponentsInChildren<BgObjEvent>().First(o => o.name == "doors[0]").Position.x;

        Assert.All(new[] { "swipe doors[3] 1", "swipe doors[2] 1", "swipe doors[2] 1", "swipe doors[1] 1", "swipe doors[1] 1", "swipe doors[0] -1" }, swipe => Assert.StartsWith("room", Run(swipe)));
        Assert.Equal(3f, x(2));
        Assert.Equal(3f, x(3));
        Assert.Equal(2f, x(1));
        Run("swipe doors[1] -1");
        Assert.Equal(1f, x(1));
    }

    [Fact]
    public void CloseUpsKeepAHistoryAndTheBottomBarFollows()
    {
        BaseGameManager manager = Start(5);
        UI.UIBottombar bar = manager.GetToolBar.Bottombar;
        Assert.True(bar.back.IsActive);
        Assert.False(bar.LeftArrow.IsActive || bar.RightArrow.IsActive);
        Assert.False(manager.IsBackHide("大広間") || manager.IsBackHide("1Fの廊下"));
        Assert.True(manager.IsBackHide("箱ロック"));
        Assert.False(manager.IsLeftArrowHide("地下の廊下"));

        manager.BgUp("箱ロック");
        manager.BgUp("1F廊下の個室アップ");
        manager.BgUp("箱ロック");
        manager.BgUp("1F廊下の個室アップ");
        Assert.False(bar.back.IsActive);
        Assert.Contains("close-up: 1F廊下の個室アップ", Run("press BgUpClose"));
        Assert.Contains("close-up: 箱ロック", Run("press BgUpClose"));
        Assert.DoesNotContain("close-up", Run("press BgUpClose"));
        Assert.True(bar.back.IsActive);
        Assert.False(bar.BgUpClose.IsActive);

        Assert.StartsWith("room: 1Fの廊下", Run("press back"));
        Assert.StartsWith("room: 大広間", Run("press back"));
    }

    [Fact]
    public void ItemsAreViewedCombinedAndToolsShowTheirScroll()
    {
        BaseGameManager manager = Start(7);
        Assert.Contains("up: パーツ1", Run("tap item.parts[0]"));
        Run("press UpClose");
        Assert.Contains("up: パーツ1", Run("item パーツ1"));
        Assert.Contains("up: パーツ2", Run("press UpClose", "tap item.parts[1]"));
        Assert.Contains("items: パーツ(item_7_parts_03)\n", Run("tap parts_2").Replace("\r", string.Empty));
        Assert.False(Session.GetBool("パーツ1") || Session.GetBool("パーツ2"));

        Run("press UpClose");
        Assert.Contains("up: 口寄せ(忍具)", Run("tool 0"));
        Assert.DoesNotContain("up:", Run("press UpClose"));
        Assert.StartsWith("no tool 4", Run("drag 4 rightvase"));
    }

    [Fact]
    public void EventsLockTapsBarsItemsAndToolsUntilTheyEnd()
    {
        BaseGameManager manager = Start(7);
        Run("tap item.parts[0]", "press UpClose");
        Assert.EndsWith("buttons: next\nlocked", Run("tap item.scroll").Replace("\r", string.Empty));
        Assert.StartsWith("no tappable", Run("tap rightvase"));
        Assert.StartsWith("no item", Run("item パーツ1"));
        Assert.StartsWith("no tool 0", Run("tool 0"));

        Assert.Contains("buttons: Home hint_button back", Run("press next"));
        Assert.False(manager.Ningu.IsLock);
        Assert.Contains("up: パーツ1", Run("item パーツ1"));

        Run("press UpClose");
        manager.EventLock(true);
        Assert.True(manager.GetToolBar.Bottombar.gameObject.activeSelf);
        Assert.StartsWith("no press back", Run("press back"));
        manager.EventLock(false);
        manager.EventLock(true, true);
        Assert.False(manager.GetToolBar.Bottombar.gameObject.activeSelf);
        manager.EventLock(false, true);
        Assert.StartsWith("room", Run("tap rightvase"));
    }

    [Fact]
    public void HintMenuTutorialAndPause()
    {
        BaseGameManager manager = Start(4);
        Assert.Contains("盤の11、12、13の目", Run("press hint_button"));
        Assert.False(manager.GetToolBar.Bottombar.gameObject.activeSelf);
        Assert.StartsWith("no tappable", Run("tap mouse"));
        Assert.Contains("mouse@", Run("press hint_close"));

        Assert.Contains("buttons: Home hint_button back tutorial menu_close", Run("press Home"));
        Assert.Contains("buttons: tutorial_close", Run("press tutorial"));
        Assert.False(manager.GetMenu.IsActive);
        Assert.Contains("mouse@", Run("press tutorial_close"));

        Assert.Contains("interstitials: 0 | sound: paused\n", Run("pause").Replace("\r", string.Empty));
        Assert.True(AudioController.IsMusicPaused);
        Assert.Contains("ads: 上段バナー 下段バナー | interstitials: 1\n", Run("resume").Replace("\r", string.Empty));

        Run("press hint_button", "pause");
        AdInterstitial.IsExclusion = true;
        Assert.Contains("interstitials: 1\n", Run("resume").Replace("\r", string.Empty));
        Assert.False(AdInterstitial.IsExclusion);
    }

    [Fact]
    public void BirdLooksAtTheScrollUntilItIsFound()
    {
        Start(5);
        Assert.Contains("鳥が巻物を見ている。", Run("tap bg06_bird"));
    }

    [Fact]
    public void GoBoardOpensOnSlots11To13InAnyOrderGivesBackTheLastStoneAndItsKeyOpensTheDoorLock()
    {
        BaseGameManager manager = Start(4);
        foreach (string stone in new[] { "碁石1", "碁石2", "碁石3" }) { manager.GetItem.ItemGet("item_4_go", stone, false); }
        Run("tap stones[0]", "tap stones[1]");
        Assert.Contains("items: 碁石3(item_4_go) 碁石2(item_4_go)\n", Run("tap stones[0]").Replace("\r", string.Empty));
        Assert.DoesNotContain("item.key", Run("tap stones[2]", "tap stones[0]"));

        Run("tap stones[1]", "tap stones[2]", "tap stones[0]");
        Assert.Contains("items: 碁石3(item_4_go) 碁石2(item_4_go) 碁石1(item_4_go)\n", Run("wait 1").Replace("\r", string.Empty));
        Assert.Contains("item.key@", Run("tap stones[13]", "tap stones[11]", "tap stones[12]"));
        AudioController.Reset();
        Assert.Contains("buttons: next", Run("tap item.key", "press UpClose", "tap door_lock"));
    }

    [Theory]
    [InlineData(5, "箱ロック", "1 1 1 2 2 2 2")]
    [InlineData(6, "倉庫の右箱ロック", "0 1 2")]
    [InlineData(7, "窓ロック", "0 1 2")]
    public void LocksOpenOnTheirAnswerAlone(int stage, string closeup, string dials)
    {
        BaseGameManager manager = Start(stage);
        AudioController.Reset();
        manager.BgUp(closeup);
        string[] taps = dials.Split(' ').Select(dial => "tap dials[" + dial + "]").ToArray();
        Assert.All(taps.Take(taps.Length - 1), tap => Assert.DoesNotContain("locked", Run(tap)));
        Assert.Contains("\nlocked", Run(taps.Last()));
        Assert.Contains(manager.GetTextWindow.GetComponentInChildren<UnityEngine.UI.Text>().text, UI.UITextWindow.GetLines("共通", "入力_正解_1").Concat(UI.UITextWindow.GetLines("共通", "入力_正解_2")));
    }

    [Fact]
    public void VaseTakesWaterBeforeFire()
    {
        Start(7);
        Run("drag 2 rightvase");
        Assert.False(Session.GetBool("st7_suiton") || Session.GetBool("st7_vase_fire"));
        Run("tap item.scroll", "press next", "drag 4 rightvase", "press next", "drag 2 rightvase");
        Assert.True(Session.GetBool("st7_vase_fire"));
    }
}
