/*
 * Exercises the end-of-day report and warning UI. A landing is set up with given scrap, the day is
 * ended and time is stepped until the report's continue button shows. The report's title, stats,
 * crew rows and enemy lists are then read. Further facts cover the meteor banner fade, grade and
 * health bands, the casualty fine, the host's scrap counts in chat and the HUD clock.
 */
using System.Linq;
using GameMecanicOverhaul;
using GameNetcodeStuff;
using LethalCompanyProtocols;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ReportTests
{
    /// <summary>Landed on Vow, one of three assigned moons, with scrap outside the ship scanned.</summary>
    private static Scene Landed(params (int value, bool carried)[] scrap)
    {
        var s = TestGame.NewDay();
        Plugin.ChosenMoonNames.AddRange(new[] { "VowLevel", "MarchLevel", "RendLevel" });
        s.Round.ChangeLevelServerRpc(2, 0);
        // Scrap must exist before landing so that the landing scan counts it; only afterwards is
        // each piece marked as carried into the ship or left out.
        var pieces = scrap.Select(p => { var g = new GameObject("Scrap").AddComponent<GrabbableObject>(); g.itemProperties = s.Items[0]; g.scrapValue = p.value; return g; }).ToList();
        s.Round.OnShipLandedMiscEvents();
        for (int i = 0; i < pieces.Count; i++) pieces[i].isInShipRoom = scrap[i].carried;
        s.Players[0].isInHangarShipRoom = true;
        s.Players[1].isInHangarShipRoom = true;
        return s;
    }

    /// <summary>Ends the day and plays the report to its end.</summary>
    private static GMO_UIElements Report(Scene s)
    {
        s.Round.ShipHasLeft();
        s.Hud.FillEndGameStats(new EndOfGameStats());
        return Finish();
    }

    private static GMO_UIElements Finish()
    {
        // Steps 0.05 seconds at a time, for up to 100 seconds, until the continue button is active
        // or the manager is gone.
        for (int i = 0; i < 2000 && GMO_UIManager.Instance != null && !GMO_UIManager.Instance.Elements.BtnObj.activeSelf; i++) EngineLoop.Step(0.05f);
        return GMO_UIManager.Instance?.Elements;
    }

    private static string[] Rows(Transform content) =>
        content.Cast<Transform>().Select(r => string.Join(" ", r.Cast<Transform>().Select(t => t.GetComponent<TextMeshProUGUI>().text))).ToArray();

    [Fact]
    public void MeteorWarningBannerFadesInAndOut()
    {
        var s = TestGame.NewDay();
        s.Hud.MeteorShowerWarningHUD();
        var banner = GameObject.Find("Systems/UI/Canvas/GMO_WarningUI");
        var texts = banner.transform.Cast<Transform>().Single().Cast<Transform>().Select(t => t.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(new[] { "EMERGENCY WEATHER ALERT", "METEOR SHOWERS DETECTED.\nTAKE SHELTER IMMEDIATELY.\n\nYOUR AUTOPILOT SATELLITE ISSUED A WEATHER WARNING" }, texts);
        Assert.Equal(new[] { s.Hud.meteorShowerWarningAudio }, s.Hud.UIAudio.playedClips);
        // The warning shows only as the custom banner, not as a METEOR WARNING entry.
        Assert.DoesNotContain("METEOR WARNING", s.Hud.shown);

        var group = banner.GetComponent<CanvasGroup>();
        EngineLoop.Run(0.3f);
        // The banner is fully shown after 0.3 seconds, still visible at 8.6 and gone by 9.2.
        Assert.Equal(1f, group.alpha);
        EngineLoop.Run(8.3f);
        Assert.True(group.alpha > 0f);
        EngineLoop.Run(0.6f);
        Assert.Equal(0f, group.alpha);
    }

    [Fact]
    public void MissionReportShowsTheDayAndContinueGivesControlBack()
    {
        var s = Landed((40, false), (120, true), (25, true), (50, false));
        s.PlaceEnemies();
        s.Players[0].health = 60;
        s.Players[1].isInHangarShipRoom = false;
        s.Players[1].isPlayerDead = true;
        s.Players[1].causeOfDeath = CauseOfDeath.Mauling;
        var left = new GameObject("Outside").AddComponent<PlayerControllerB>();
        left.playerUsername = "Outside";
        left.playerClientId = 2;
        left.isPlayerControlled = true;
        // A third player who is controlled but never reached the ship is reported as abandoned.
        s.Round.allPlayerScripts = s.Players.Append(left).ToArray();

        s.Round.ShipHasLeft();
        s.Hud.FillEndGameStats(new EndOfGameStats());
        var ui = GMO_UIManager.Instance.Elements;
        EngineLoop.Run(2f);
        // Two seconds in, the button is still hidden, and HideHUD(false) does not unhide the HUD
        // while the report is up.
        Assert.False(ui.BtnObj.activeSelf);
        s.Hud.HideHUD(false);
        s.Hud.Update();
        Assert.True(s.Hud.hudHidden);
        Finish();

        Assert.Equal("MISSION REPORT | 3 DAYS UNTIL DEADLINE", ui.TitleText.text);
        // Scrap totals trace through: 120 + 25 = 145 is carried out of 40 + 120 + 25 + 50 = 235,
        // and 145 / 235 is about 61.7, shown as 62%.
        Assert.Equal(new[] { "<color=#FF720D>SECTOR:</color> 56 Vow", "<color=#FF720D>ITEMS RETRIEVED:</color> 2 / 4",
            "<color=#FF720D>SCRAP COLLECTED:</color> 145$ / 235$", "<color=#FF720D>CREW EFFICIENCY:</color> 62%" }, ui.GeneralStatsText.text.Split('\n').Take(4));
        Assert.Contains("GRADE: <color=#FFFFFF>[ B ]</color>", ui.GeneralStatsText.text);
        // Two players count toward the fine here: the one who died outside and the one left
        // behind.
        Assert.Contains("CASUALTY FINES:</color> -360$", ui.GeneralStatsText.text);
        // 60 HP reads as INJURED; the dead show their cause of death, and the left-behind player
        // shows Abandoned.
        Assert.Equal(new[] { "Host INJURED (60HP)", "Crewmate DECEASED (Mauling)", "Outside DECEASED (Abandoned)" }, Rows(ui.PlayerListContent));
        Assert.Equal(new[] { "> BRACKEN", "> HOARDING BUG" }, Rows(ui.IndoorContent));
        Assert.Equal(new[] { "> EYELESS DOG" }, Rows(ui.OutdoorContent));
        Assert.Equal(("INDOOR (2)", "OUTDOOR (1)"), (ui.IndoorTitle.text, ui.OutdoorTitle.text));

        // Continue closes the report and gives back the cursor lock, movement, look input, chat
        // and HUD.
        ui.BtnObj.GetComponent<Button>().onClick.Invoke();
        Assert.False(ui.CanvasObj.activeSelf);
        Assert.Equal((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));
        Assert.False(s.Players[0].disableMoveInput || s.Players[0].disableLookInput);
        Assert.True(s.Hud.chatTextField.gameObject.activeSelf);
        Assert.False(s.Hud.hudHidden);
    }

    [Fact]
    public void NoReportOnLevel3()
    {
        var s = Landed((40, true));
        s.Round.ChangeLevelServerRpc(3, 0);
        // On level 3 the report canvas stays off and no GAME STATS entry is shown.
        Assert.False(Report(s).CanvasObj.activeSelf);
        Assert.DoesNotContain("GAME STATS", s.Hud.shown);
    }

    [Theory]
    [InlineData(190, 10, "S")]
    [InlineData(150, 50, "B")]
    [InlineData(0, 0, "D")]
    public void GradeThresholds(int carried, int left, string grade)
    {
        var s = carried + left == 0 ? Landed() : Landed((carried, true), (left, false));
        // 190 of 200 is 95% and grades S, 150 of 200 is 75% and grades B, and a day with no scrap
        // grades D.
        Assert.Contains($"[ {grade} ]", Report(s).GeneralStatsText.text);
    }

    [Fact]
    public void FineCountsPlayersLeftOrDeadWithTheirBodyOutside()
    {
        var s = Landed((40, true));
        s.Terminal.groupCredits = 999;
        s.Players[1].isPlayerDead = true;
        s.Players[1].deadBody = new GameObject("Body").AddComponent<DeadBodyInfo>();
        s.Players[1].deadBody.isInShip = true;
        s.Hud.FillEndGameStats(new EndOfGameStats());
        // A dead player whose body is in the ship carries no fine.
        Assert.Equal(0, Plugin.TeamsPenalty);

        s.Players[1].deadBody.isInShip = false;
        s.Players[0].isInHangarShipRoom = false;
        s.Hud.FillEndGameStats(new EndOfGameStats());
        // With the body outside and the host out of the ship, the two players are fined 360 in
        // all.
        Assert.Equal(360, Plugin.TeamsPenalty);
        Assert.Equal(0, Plugin.collectedScrapSurLune);
    }

    [Fact]
    public void CrewStatusBands()
    {
        var s = Landed();
        s.Round.allPlayerScripts = new[] { 20, 21, 75, 76 }.Select((hp, i) =>
        {
            var p = new GameObject("P" + hp).AddComponent<PlayerControllerB>();
            (p.playerUsername, p.playerClientId, p.health, p.isPlayerControlled, p.isInHangarShipRoom) = ("P" + hp, (ulong)i, hp, true, true);
            return p;
        }).ToArray();
        // Health bands: 20 is CRITICAL, 21 to 75 is INJURED, and 76 is STABLE.
        Assert.Equal(new[] { "P20 CRITICAL (20HP)", "P21 INJURED (21HP)", "P75 INJURED (75HP)", "P76 STABLE (76HP)" }, Rows(Report(s).PlayerListContent));
    }

    [Fact]
    public void HostPostsScrapCountsExceptAtTheCompany()
    {
        var s = TestGame.NewDay();
        s.Round.ChangeLevelServerRpc(2, 0);
        s.PlaceScrap();
        s.Round.OnShipLandedMiscEvents();
        // The host posts indoor and outdoor scrap counts to chat on landing; on level 3 nothing
        // more is posted.
        Assert.Equal(new[] { "CHAT Indoor Scrap : 2", "CHAT Outdoor Scrap : 1" }, s.Hud.shown);

        s.Round.ChangeLevelServerRpc(3, 0);
        s.Round.OnShipLandedMiscEvents();
        Assert.Equal(2, s.Hud.shown.Count);
    }

    [Fact]
    public void ClockFollowsTheTimeOfDay()
    {
        var s = TestGame.NewDay();
        s.Time.normalizedTimeOfDay = 0.5f;
        s.Hud.Update();
        // Half the day is 6 + 0.5 * 18 = 15, shown as 3:00 PM; a value of 1 reaches 24, shown as
        // 12:00 AM.
        Assert.Equal("3:00 PM", s.Hud.clockNumber.text);
        s.Time.normalizedTimeOfDay = 1f;
        EngineLoop.Step();
        Assert.Equal("12:00 AM", s.Hud.clockNumber.text);
    }
}
