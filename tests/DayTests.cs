/*
 * Checks how a day runs across the chosen moons. Launching the ship is rerouted according to which
 * moons are assigned and visited, and arrival starts the round only on the host. The first time
 * sync of a day jumps to the moon's landing hour. Weather waits for the moon seeds and then rolls
 * the same way again. The end of the day records the visited moon. Most facts start from a fresh
 * day with three chosen moons whose seeds line up by index.
 */
using System.Linq;
using GameMecanicOverhaul;
using HarmonyLib;
using LethalCompanyProtocols;
using UnityEngine;
using Xunit;

public class DayTests
{
    /// <summary>
    /// ChosenMoonNames and MoonSeeds pair by index, so VowLevel gets seed 4242.
    /// </summary>
    private static Scene WithMoons(bool host = true)
    {
        var s = TestGame.NewDay(host);
        Plugin.ChosenMoonNames.AddRange(new[] { "VowLevel", "MarchLevel", "RendLevel" });
        Plugin.MoonSeeds.AddRange(new[] { 4242, 31337, 777 });
        return s;
    }

    [Fact]
    public void LaunchFromAnUnassignedMoonRoutesToARemainingOne()
    {
        var s = WithMoons();
        Plugin.VisitedMoonNames.Add("VowLevel");
        // Level 0 is not a chosen moon, so the launch is redirected to one of the two still
        // unvisited. It stays in the ship phase and posts a tip naming the new planet, and the
        // lever prefix must be registered.
        s.Round.ChangeLevelServerRpc(0, 0);
        s.Round.StartGame();
        Assert.Contains(s.Round.currentLevel.name, new[] { "MarchLevel", "RendLevel" });
        Assert.True(s.Round.inShipPhase);
        Assert.Contains($"TIP DESTINATION CHANGED | The Company deploys you on {s.Round.currentLevel.PlanetName} !", s.Hud.shown);
        var lever = Harmony.GetPatchInfo(AccessTools.Method(typeof(StartMatchLever), "BeginHoldingInteractOnLever"));
        Assert.Contains(lever.Prefixes, p => p.PatchMethod.DeclaringType == typeof(BeginHoldingInteractOnLeverPatch));
    }

    [Fact]
    public void LaunchBranches()
    {
        var s = WithMoons();
        // With no moon visited yet, the first launch ends on level 3 and leaves the ship phase.
        s.Round.StartGame();
        Assert.Equal(3, s.Round.currentLevelID);
        Assert.False(s.Round.inShipPhase);

        s.Round.inShipPhase = true;
        // Level 5 is MarchLevel, a chosen moon not yet visited, so the launch goes ahead on it.
        s.Round.ChangeLevelServerRpc(5, 0);
        s.Round.StartGame();
        Assert.Equal(5, s.Round.currentLevelID);
        Assert.False(s.Round.inShipPhase);

        s.Round.inShipPhase = true;
        // With every chosen moon visited, the launch is sent to level 3 (Gordion) and the ship
        // phase is kept for the new trip.
        Plugin.VisitedMoonNames.AddRange(Plugin.ChosenMoonNames);
        s.Round.StartGame();
        Assert.Equal(3, s.Round.currentLevelID);
        Assert.True(s.Round.inShipPhase);
        Assert.Contains("TIP DESTINATION CHANGED | The Company deploys you on Gordion !", s.Hud.shown);

        // A FinalMoon value of "march" replaces level 3 as the last destination: the launch goes
        // to level 5, and the tip shows the value as typed.
        Plugin.FinalMoon.Value = "march";
        s.Round.ChangeLevelServerRpc(2, 0);
        s.Round.StartGame();
        Assert.Equal(5, s.Round.currentLevelID);
        Assert.Contains("TIP DESTINATION CHANGED | The Company deploys you on march !", s.Hud.shown);
    }

    [Fact]
    public void ArrivalStartsTheRoundOnTheServerOnly()
    {
        var s = WithMoons();
        s.Round.ChangeLevelServerRpc(2, 0);
        // The host leaves the ship phase on arrival, while the client run below stays in it.
        s.Round.ArriveAtLevel();
        Assert.False(s.Round.inShipPhase);

        s = WithMoons(host: false);
        s.Round.ChangeLevelServerRpc(2, 0);
        s.Round.ArriveAtLevel();
        Assert.True(s.Round.inShipPhase);
    }

    [Fact]
    public void FirstTimeSyncOfTheDayMovesToTheLandingHourOnce()
    {
        var s = WithMoons();
        s.Round.ChangeLevelServerRpc(5, 0);
        s.Round.StartGame();
        // The first sync replaces the sent time with the landing hour in seconds of a 1080-second
        // day. For example, a target of 9.5 gives (9.5 - 6) / 18 * 1080 = 210. The deadline passes
        // through unchanged, and the three landing entries stay as they were.
        s.Time.SyncTimeClientRpc(100f, 3000);
        var landing = LandingTimeManager.MoonLandingTimes["MarchLevel"];
        Assert.Equal((landing.TargetHour - 6f) / 18f * 1080f, s.Time.globalTime, 3);
        Assert.Equal(3000, s.Time.timeUntilDeadline);
        Assert.Equal(3, LandingTimeManager.MoonLandingTimes.Count);

        // Once the landing hour has been applied, the second sync keeps the time as sent.
        s.Time.SyncTimeClientRpc(120f, 3000);
        Assert.Equal(120f, s.Time.globalTime);
    }

    [Fact]
    public void LandingHourIsNotAppliedPast250AndShipLeaveClearsTheFlag()
    {
        var s = WithMoons();
        s.Round.ChangeLevelServerRpc(5, 0);
        s.Round.StartGame();
        // A time of 260 is past the 250 limit and is kept, but the flag stays clear, so the next
        // sync at 10 is moved to the landing hour.
        s.Time.SyncTimeClientRpc(260f, 3000);
        Assert.Equal(260f, s.Time.globalTime);

        s.Time.SyncTimeClientRpc(10f, 3000);
        Assert.NotEqual(10f, s.Time.globalTime);
        // ShipLeave clears the flag again, so the same sync at 10 is moved once more.
        s.Round.ShipLeave();
        s.Time.SyncTimeClientRpc(10f, 3000);
        Assert.NotEqual(10f, s.Time.globalTime);
    }

    [Fact]
    public void WeatherWaitsForSeedsThenRollsTheSameOnEveryPeer()
    {
        var s = TestGame.NewDay();
        foreach (var l in s.Levels) l.currentWeather = LevelWeatherType.Eclipsed;
        // Without seeds the weather roll waits, and a second later every level still shows
        // Eclipsed.
        s.Round.SetPlanetsWeather();
        EngineLoop.Run(1f);
        Assert.All(s.Levels, l => Assert.Equal(LevelWeatherType.Eclipsed, l.currentWeather));

        Plugin.ChosenMoonNames.AddRange(new[] { "VowLevel", "MarchLevel", "RendLevel" });
        Plugin.MoonSeeds.AddRange(new[] { 4242, 31337, 777 });
        // Once the seeds arrive, the pending roll runs: level 3 gets None and every level gets one
        // of its own random weathers or None.
        EngineLoop.Run(1f);
        var first = s.Levels.Select(l => l.currentWeather).ToArray();
        Assert.Equal(LevelWeatherType.None, first[3]);
        Assert.All(s.Levels, l => Assert.Contains(l.currentWeather, l.randomWeathers.Select(w => w.weatherType).Append(LevelWeatherType.None)));

        // The same seeds give the same roll when it is asked for again.
        s.Round.SetPlanetsWeather();
        Assert.Equal(first, s.Levels.Select(l => l.currentWeather));
    }

    [Fact]
    public void EndOfDayAddsTheMoonToVisitedExceptLevel3()
    {
        var s = WithMoons();
        s.Round.ChangeLevelServerRpc(2, 0);
        // Level 2 is VowLevel; ending its day adds it to the visited list and leaves the landing
        // entries untouched.
        s.Hud.FillEndGameStats(new EndOfGameStats());
        Assert.Equal(new[] { "VowLevel" }, Plugin.VisitedMoonNames);
        Assert.Equal(3, LandingTimeManager.MoonLandingTimes.Count);

        s.Round.ChangeLevelServerRpc(3, 0);
        // Level 3 is never added to the visited list.
        s.Hud.FillEndGameStats(new EndOfGameStats());
        Assert.Equal(new[] { "VowLevel" }, Plugin.VisitedMoonNames);
    }
}
