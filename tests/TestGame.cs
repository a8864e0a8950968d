/*
 * Boots the plug-in for tests and resets its shared static state between them. Load runs once: it
 * writes a config file with every feature on, redirects console output into Log, and loads the
 * plug-in assembly through BepInEx's Chainloader. NewDay calls Load first, so the plug-in's config
 * entries exist before they are set. It then resets the engine loop, the random seed and the
 * static lists and counters, deletes the saved files and builds a scene started as host or client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Bootstrap;
using GameMecanicOverhaul;
using LethalCompanyProtocols;
using UnityEngine;
using Xunit;

// The game state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the plug-in once through the Chainloader, every flag on, and gives each test a fresh scene.</summary>
public static class TestGame
{
    /// <summary>
    /// Captures all console output, which tests search for messages such as load errors.
    /// </summary>
    public static readonly StringWriter Log = new StringWriter();
    /// <summary>
    /// This guard keeps the plug-in from being loaded twice, because NewDay calls Load at the start
    /// of every test.
    /// </summary>
    private static bool loaded;

    /// <summary>
    /// With the default slot, this gives "LCSaveFile1_gmo.txt" under persistentDataPath.
    /// </summary>
    public static string SavePath(string slot = "LCSaveFile1") => Path.Combine(Application.persistentDataPath, slot + "_gmo.txt");

    public static void Load()
    {
        if (loaded) return;
        loaded = true;
        string cfg = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", "com.calvaren.companyprotocols.cfg");
        Directory.CreateDirectory(Path.GetDirectoryName(cfg));
        File.WriteAllText(cfg, "[Server]\nGameCoreOverhaul = true\nMonstersRework = true\nScrapNumberScanner = true\nQuotaLuck = true\n" +
            "Enable Variable Moon Count = true\nPrevent Last Quota Moons = true\n\n[Client]\nEndOfRoundStats = true\nBetterClock = true\n");
        Console.SetOut(Log);
        Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "CompanyProtocols.dll"));
    }

    /// <summary>A new scene with the network started as host (or as a client), the run state and settings at their defaults.</summary>
    public static Scene NewDay(bool host = true)
    {
        Load();
        EngineLoop.Reset();
        // A fixed seed makes moon picks and weather the same on every run.
        UnityEngine.Random.InitState(7);
        Plugin.ChosenMoonNames = new List<string>();
        Plugin.VisitedMoonNames = new List<string>();
        Plugin.MoonSeeds = new List<int>();
        Plugin.LastQuotaMoonNames = new List<string>();
        Plugin.CurrentRunMultiplier = 1f;
        // A chained assignment that sets all five counters to 0.
        Plugin.TeamsPenalty = Plugin.collectedScrapSurLune = Plugin.totalScrapSurLune = Plugin.collectedNB = Plugin.allNB = 0;
        Plugin.PlayersRegistry.Clear();
        Plugin.IndoorEnemyNames.Clear();
        Plugin.OutdoorEnemyNames.Clear();
        Plugin.IsCustomMenuOpen = false;
        LandingTimeManager.MoonLandingTimes.Clear();
        LandingTimeManager.LandingTimePatch.IsTimeAppliedForToday = false;
        // The config enables these two, but tests start with them off and turn them on only where
        // needed.
        Plugin.UseQuotaLuck.Value = Plugin.EnableVariableMoons.Value = false;
        Plugin.PreventLastQuotaMoons.Value = true;
        Plugin.MinMoons.Value = 2;
        Plugin.MaxMoons.Value = 4;
        Plugin.ExcludedMoons.Value = "CompanyBuildingLevel,LiquidationLevel,ParadonLevel";
        Plugin.FinalMoon.Value = "CompanyBuildingLevel";
        Plugin.BaseMultiplier.Value = 1f;
        Plugin.MultiplierIncrement.Value = 0.5f;
        foreach (var multiplier in MoonMultiplierManager.MoonMultipliers.Values) multiplier.Value = 1f;
        // This removes every file in persistentDataPath, so no save from an earlier test can be
        // loaded.
        foreach (string f in Directory.GetFiles(Application.persistentDataPath)) File.Delete(f);

        Scene s = Scene.Build();
        if (host) s.Network.StartHost(); else s.Network.StartClient();
        return s;
    }
}
