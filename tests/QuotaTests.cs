/*
 * Covers the profit quota on the host. Moons are picked from the level pool, honouring exclusions
 * and avoiding the last quota's moons. The quota comes from the run multiplier, the moon
 * multipliers and luck, and it is saved and synced. The class also checks what clients skip, how
 * the deadline follows the moons left and when the new-quota panel shows. Firing, disconnecting,
 * the buying rate and halt notifications reset or filter state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CompanyProtocols.Networking;
using GameMecanicOverhaul;
using LethalCompanyProtocols;
using TMPro;
using UnityEngine;
using Xunit;

public class QuotaTests
{
    /// <summary>Rolls a quota from a fixed random state, as a first quota unless timesFulfilled says otherwise.</summary>
    private static int Roll(Scene s, int timesFulfilled = 0)
    {
        // A fixed seed and empty moon lists make each call pick the same moons and draw the same
        // numbers, so the quotas differ only by the multipliers in force.
        UnityEngine.Random.InitState(11);
        Plugin.ChosenMoonNames = new List<string>();
        Plugin.LastQuotaMoonNames = new List<string>();
        s.Time.timesFulfilledQuota = timesFulfilled;
        s.Time.SetNewProfitQuota();
        return s.Time.profitQuota;
    }

    [Fact]
    public void NewQuotaPicksMoonsAndSetsQuotaFromTheirScrap()
    {
        var s = TestGame.NewDay();
        // A leftover fulfilled amount is reset to 0 with the new quota.
        s.Time.quotaFulfilled = 90;
        s.Time.SetNewProfitQuota();

        Assert.Equal(3, Plugin.ChosenMoonNames.Count);
        Assert.DoesNotContain("CompanyBuildingLevel", Plugin.ChosenMoonNames);
        Assert.InRange(s.Time.profitQuota, 100, 2000);
        Assert.Equal(0, s.Time.quotaFulfilled);
        Assert.Equal(3, Plugin.MoonSeeds.Count);
        Assert.Equal(Plugin.ChosenMoonNames, Networking.Instance.ChosenMoonsVar.Value);
        Assert.Equal(Plugin.MoonSeeds, Networking.Instance.MoonSeedsVar.Value);
        // The save file ends with the new quota after a semicolon.
        Assert.EndsWith(";" + s.Time.profitQuota, File.ReadAllText(TestGame.SavePath()));
    }

    [Fact]
    public void QuotaFollowsRunMultiplierMoonMultipliersAndLuck()
    {
        var s = TestGame.NewDay();
        int first = Roll(s);
        Plugin.BaseMultiplier.Value = 2f;
        // Doubling the base multiplier doubles the quota, give or take 1 for rounding.
        Assert.InRange(Roll(s), 2 * first - 1, 2 * first + 1);

        Plugin.CurrentRunMultiplier = 1f;
        // With one quota fulfilled, the run multiplier grows from 1 to 1.5 and the quota follows
        // it: a first roll of 400 would give 600 ± 1.
        Assert.InRange(Roll(s, timesFulfilled: 1), first * 3 / 2 - 1, first * 3 / 2 + 1);
        Assert.Equal(1.5f, Plugin.CurrentRunMultiplier);

        Plugin.BaseMultiplier.Value = 1f;
        // A multiplier of 3 on every moon triples the quota, and the multipliers are set back to 1
        // afterwards.
        foreach (var level in s.Levels) Plugin.Instance.Config.Bind("MoonsConfigList", level.name, 1f, "").Value = 3f;
        Assert.InRange(Roll(s), 3 * first - 1, 3 * first + 1);
        foreach (var level in s.Levels) Plugin.Instance.Config.Bind("MoonsConfigList", level.name, 1f, "").Value = 1f;

        Plugin.UseQuotaLuck.Value = true;
        // With quota luck on, a luck value of 0.5 halves the quota.
        s.Time.luckValue = 0.5f;
        Assert.InRange(Roll(s), first / 2 - 1, first / 2 + 1);
    }

    [Fact]
    public void MoonPickSkipsLevel3AndExcludedMoonsByAnyPartOfTheName()
    {
        var s = TestGame.NewDay();
        // Level 3 is left out even after being renamed.
        s.Levels[3].name = "Gordion";
        // Entries are trimmed and matched in any case against any part of a level name: " assur "
        // drops AssuranceLevel and "VOW" drops VowLevel.
        Plugin.ExcludedMoons.Value = " assur , VOW";
        for (int i = 0; i < 20; i++)
        {
            Assert.True(QuotaPatch.GenerateRandomMoons());
            Assert.DoesNotContain(Plugin.ChosenMoonNames, n => n == "Gordion" || n == "AssuranceLevel" || n == "VowLevel");
            // No moon is picked twice in one draw.
            Assert.Equal(Plugin.ChosenMoonNames.Count, Plugin.ChosenMoonNames.Distinct().Count());
        }
    }

    [Fact]
    public void LastQuotaMoonsAreLeftOutOnlyWhileEnoughOthersRemain()
    {
        TestGame.NewDay();
        QuotaPatch.GenerateRandomMoons();
        var last = Plugin.ChosenMoonNames.ToList();
        QuotaPatch.GenerateRandomMoons();
        // The second pick shares no moon with the first.
        Assert.Empty(Plugin.ChosenMoonNames.Intersect(last));

        // Six moons in the pool: after three, only three others are left for four.
        Plugin.EnableVariableMoons.Value = true;
        Plugin.MinMoons.Value = Plugin.MaxMoons.Value = 4;
        QuotaPatch.GenerateRandomMoons();
        // Four moons are still picked, so last-quota moons come back when too few others remain.
        Assert.Equal(4, Plugin.ChosenMoonNames.Count);
    }

    [Fact]
    public void VariableMoonCountStaysInBoundsAndInvalidBoundsGiveThree()
    {
        TestGame.NewDay();
        Plugin.EnableVariableMoons.Value = true;
        var counts = new HashSet<int>();
        for (int i = 0; i < 40; i++)
        {
            QuotaPatch.GenerateRandomMoons();
            counts.Add(Plugin.ChosenMoonNames.Count);
        }
        // Over 40 draws the default bounds yield every count from 2 to 4.
        Assert.Equal(new[] { 2, 3, 4 }, counts.OrderBy(c => c));

        Plugin.MinMoons.Value = 5;
        Plugin.MaxMoons.Value = 2;
        QuotaPatch.GenerateRandomMoons();
        // A minimum above the maximum falls back to three moons.
        Assert.Equal(3, Plugin.ChosenMoonNames.Count);
    }

    [Fact]
    public void NoMoonToPickLeavesListsAndQuota()
    {
        var s = TestGame.NewDay();
        Plugin.ChosenMoonNames.Add("VowLevel");
        s.Time.profitQuota = 130;
        // "level" matches every level name, so no moon is left to pick, and the old list and the
        // quota of 130 stay.
        Plugin.ExcludedMoons.Value = "level";
        s.Time.SetNewProfitQuota();
        Assert.Equal(new[] { "VowLevel" }, Plugin.ChosenMoonNames);
        Assert.Equal(130, s.Time.profitQuota);
    }

    [Fact]
    public void ClientDoesNotRollTheQuota()
    {
        var s = TestGame.NewDay(host: false);
        s.Time.profitQuota = 130;
        // On a client the quota call neither picks moons nor changes the quota.
        s.Time.SetNewProfitQuota();
        Assert.Empty(Plugin.ChosenMoonNames);
        Assert.Equal(130, s.Time.profitQuota);
    }

    [Fact]
    public void NewQuotaAnnouncementShowsPanelAfterSixSeconds()
    {
        var s = TestGame.NewDay();
        Plugin.ChosenMoonNames.AddRange(new[] { "VowLevel", "MarchLevel", "RendLevel" });
        // While the announcement is pending, the deadline display is held back.
        s.Time.SyncNewProfitQuotaClientRpc(500, 0, 0);
        Assert.True(s.Hud.displayingNewQuota);
        s.Hud.DisplayNewDeadline(0);
        Assert.DoesNotContain("NEW DEADLINE", s.Hud.shown);

        EngineLoop.Run(6.1f);
        var panel = GameObject.Find("Systems/UI/Canvas/HUDContainer/CustomQuotaPanel/CustomQuotaSeparateText");
        // After six seconds the custom panel shows the quota and days left, plays the quota sound
        // and leaves the stock animator off.
        Assert.Equal("PROFIT QUOTA\n$500\n\nDays left: 4", panel.GetComponent<TextMeshProUGUI>().text);
        Assert.True(panel.activeInHierarchy);
        Assert.Contains(s.Hud.newProfitQuotaSFX, s.Hud.UIAudio.playedClips);
        Assert.False(s.Hud.reachedProfitQuotaAnimator.GetBool("display"));

        EngineLoop.Run(5f);
        // Five seconds later the panel is hidden and the display flag is cleared.
        Assert.False(panel.activeInHierarchy);
        Assert.False(s.Hud.displayingNewQuota);
    }

    [Fact]
    public void DeadlineFollowsMoonsLeftAndNeverGoesUnderOneDay()
    {
        var s = TestGame.NewDay();
        s.Time.profitQuota = 300;
        Plugin.ChosenMoonNames.AddRange(new[] { "VowLevel", "MarchLevel", "RendLevel" });
        Plugin.VisitedMoonNames.Add("VowLevel");
        // Two of the three moons remain unvisited, and the deadline reads 3 days. That is 3 full
        // days of totalTime, shown on both monitors.
        s.Time.UpdateProfitQuotaCurrentTime();
        Assert.Equal(3, s.Time.quotaVariables.deadlineDaysAmount);
        Assert.Equal(3 * s.Time.totalTime, s.Time.timeUntilDeadline);
        Assert.Equal("DEADLINE:\n 3 Days", s.Round.deadlineMonitorText.text);
        Assert.Equal("PROFIT QUOTA:\n$0/$300", s.Round.profitQuotaMonitorText.text);

        Plugin.VisitedMoonNames.AddRange(new[] { "MarchLevel", "RendLevel", "OffenseLevel" });
        // Four visited names, including all three chosen, bring the deadline down to one day, the
        // floor.
        s.Time.UpdateProfitQuotaCurrentTime();
        Assert.Equal(1, s.Time.quotaVariables.deadlineDaysAmount);
    }

    [Fact]
    public void FiredShipClearsListsAndServerRollsFromBase()
    {
        var s = TestGame.NewDay();
        Plugin.ChosenMoonNames.Add("VowLevel");
        Plugin.CurrentRunMultiplier = 3f;
        s.Time.timesFulfilledQuota = 2;
        // On the host, a fired ship resets the fulfilled count and the run multiplier and rolls
        // three fresh moons.
        s.Round.ResetShip();
        Assert.Equal(0, s.Time.timesFulfilledQuota);
        Assert.Equal(1f, Plugin.CurrentRunMultiplier);
        Assert.Equal(3, Plugin.ChosenMoonNames.Count);

        s = TestGame.NewDay(host: false);
        Plugin.ChosenMoonNames.Add("VowLevel");
        Plugin.MoonSeeds.Add(5);
        // A client only clears its moons and seeds.
        s.Round.ResetShip();
        Assert.Empty(Plugin.ChosenMoonNames);
        Assert.Empty(Plugin.MoonSeeds);
    }

    [Fact]
    public void DisconnectClearsRunState()
    {
        var s = TestGame.NewDay();
        s.Time.SetNewProfitQuota();
        Plugin.VisitedMoonNames.Add(Plugin.ChosenMoonNames[0]);
        Plugin.TeamsPenalty = 50;
        Plugin.CurrentRunMultiplier = 2f;
        LandingTimeManager.LandingTimePatch.IsTimeAppliedForToday = true;
        // A disconnect resets the moon lists, the seeds, the team penalty, the run multiplier and
        // the landing-hour flag.
        s.GameNetwork.ResetGameValuesToDefault();
        Assert.Empty(Plugin.ChosenMoonNames.Concat(Plugin.VisitedMoonNames));
        Assert.Empty(Plugin.MoonSeeds);
        Assert.Equal(0, Plugin.TeamsPenalty);
        Assert.Equal(1f, Plugin.CurrentRunMultiplier);
        Assert.False(LandingTimeManager.LandingTimePatch.IsTimeAppliedForToday);
    }

    [Fact]
    public void BuyingRateIsFixedAtFullOnTheServer()
    {
        var s = TestGame.NewDay();
        s.Time.SetBuyingRateForDay();
        // The company buying rate is set to full.
        Assert.Equal(1f, s.Round.companyBuyingRate);
    }

    [Fact]
    public void HaltNotificationIsDroppedOnceTheDeadlineIsReached()
    {
        var s = TestGame.NewDay();
        s.Time.daysUntilDeadline = 1;
        s.Hud.DisplayGlobalNotification("HALT - day 1");
        s.Time.daysUntilDeadline = 0;
        s.Hud.DisplayGlobalNotification("HALT - day 0");
        s.Hud.DisplayGlobalNotification("Radar booster found");
        s.Hud.DisplayDaysLeft(2);
        // With the deadline at 0, a HALT notification is dropped while other notifications still
        // show, and the days-left call adds nothing.
        Assert.Equal(new[] { "NOTIFICATION HALT - day 1", "NOTIFICATION Radar booster found" }, s.Hud.shown);
    }
}
