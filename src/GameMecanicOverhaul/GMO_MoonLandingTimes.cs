/*
 * Rolls a landing hour for each chosen moon, moves the in-game clock to it, and takes over ship
 * launch routing on the host. GenerateLandingTimes fills MoonLandingTimes from Plugin's chosen
 * moon names and seeds. The SyncTimeClientRpc postfix regenerates that table, looks up the current
 * level and rewrites TimeOfDay.globalTime once; IsTimeAppliedForToday guards this, and the
 * ShipLeave and StartGame postfixes clear it. The StartGame prefix sends the ship to a random
 * unvisited chosen moon, or to the FinalMoon match once all are visited, and the lever prefix
 * blocks the game's own lever hold.
 */
using GameNetcodeStuff;
using HarmonyLib;
using LethalCompanyProtocols;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace GameMecanicOverhaul
{
    /// <summary>
    /// One rolled landing for a moon: its day type and the clock hour, in decimal hours, that the
    /// time patch converts to globalTime.
    /// </summary>
    public class MoonTimeData
    {
        public LandingTimeType Type;
        public float TargetHour;
    }
    public static class LandingTimeManager
    {
        /// <summary>
        /// Keyed by level name. Each GenerateLandingTimes call that passes its guard rebuilds it in
        /// full, and LandingTimePatch reads it.
        /// </summary>
        public static Dictionary<string, MoonTimeData> MoonLandingTimes = new Dictionary<string, MoonTimeData>();

        public static void GenerateLandingTimes()
        {
            // Returns before Clear, so with no names or no seeds the previous table stays in use.
            if (Plugin.ChosenMoonNames == null || Plugin.MoonSeeds == null || Plugin.MoonSeeds.Count == 0) return;
            MoonLandingTimes.Clear();

            for (int i = 0; i < Plugin.ChosenMoonNames.Count; i++)
            {
                string moonName = Plugin.ChosenMoonNames[i];
                // Moons past the end of MoonSeeds reuse the first seed. With 3 names and 1 seed,
                // all three start from MoonSeeds[0] and differ only by their name hash.
                int seed = (i < Plugin.MoonSeeds.Count) ? Plugin.MoonSeeds[i] : Plugin.MoonSeeds[0];

                // On ajoute le nombre de lunes déjà visitées cette journée pour varier les horaires à chaque voyage
                int dayOffset = Plugin.VisitedMoonNames.Count;
                // Because the visited count is added, a second roll of the same moon differs once
                // another moon has been visited. int addition wraps on overflow in the default
                // unchecked context, so large hash values wrap rather than throw.
                int dailySeed = seed + dayOffset + moonName.GetHashCode();

                System.Random rng = new System.Random(dailySeed);
                rng.Next(); // On garde le petit hack anti-déterminisme strict

                // 33% de chances pour chaque type de jour (0=Early, 1=Normal, 2=Late)
                LandingTimeType type = (LandingTimeType)rng.Next(0, 3);
                float targetHour;

                switch (type)
                {
                    case LandingTimeType.Early:
                        // NextDouble is in [0,1), so the upper ends 7.0 and 10.5 are never
                        // reached.
                        targetHour = (float)(6.2 + rng.NextDouble() * 0.8); // De 06:12 à 07:00
                        break;
                    case LandingTimeType.Late:
                        targetHour = (float)(9.0 + rng.NextDouble() * 1.5); // De 09:00 à 10:30
                        break;
                    default:
                        // Reassigned so that any value other than Early or Late is stored as
                        // Normal.
                        type = LandingTimeType.Normal;
                        targetHour = 7.85f; // On fixe l'horaire de base à 07:51
                        break;
                }

                MoonLandingTimes[moonName] = new MoonTimeData { Type = type, TargetHour = targetHour };
            }
        }

        /// <summary>
        /// Renders decimal hours on a 12-hour clock and truncates the minutes. 9.75 gives h 9 and m
        /// 45, so "9:45 AM". 13.5 gives "1:30 PM". 0.25 has hour 0, which is shown as "12:15 AM".
        /// </summary>
        public static string FormatTimeToClock(float rawHours)
        {
            int h = Mathf.FloorToInt(rawHours);
            int m = Mathf.FloorToInt((rawHours - h) * 60f);
            string suffix = h >= 12 ? "PM" : "AM";
            int displayH = h % 12;
            if (displayH == 0) displayH = 12;
            return $"{displayH}:{m:D2} {suffix}";
        }

        // === PATCHS HARMONY POUR LE MATIN ===
        [HarmonyPatch(typeof(TimeOfDay), "SyncTimeClientRpc")]
        public class LandingTimePatch
        {
            /// <summary>
            /// Static, so every TimeOfDay shares it. Once it is set, later time syncs leave
            /// globalTime alone until RoundResetPatch clears it.
            /// </summary>
            public static bool IsTimeAppliedForToday = false;

            [HarmonyPostfix]
            static void Postfix(TimeOfDay __instance)
            {
                // Runs after every SyncTimeClientRpc. These checks let it act only while landed on
                // a level, before the flag is set, and while globalTime is at most 250.
                if (StartOfRound.Instance?.currentLevel == null) return;
                if (StartOfRound.Instance.inShipPhase) return;
                if (IsTimeAppliedForToday) return;
                if (__instance.globalTime > 250f) return;

                // Regenerated here rather than read, so the roll uses the current visited count.
                LandingTimeManager.GenerateLandingTimes();

                string moonName = StartOfRound.Instance.currentLevel.name;
                if (LandingTimeManager.MoonLandingTimes.TryGetValue(moonName, out MoonTimeData data))
                {
                    // Treats TargetHour as hours after 6.0 over an 18-hour span. Example: 7.85
                    // gives an offset of 1.85. With lengthOfHours 100 and numberOfHours 18 the
                    // full day is 1800, so globalTime becomes 1.85 / 18 × 1800 = 185.
                    float targetOffset = data.TargetHour - 6.0f;
                    float globalTimeFullDay = __instance.lengthOfHours * __instance.numberOfHours;
                    float globalTimeForOffset = (targetOffset / 18.0f) * globalTimeFullDay;

                    __instance.globalTime = globalTimeForOffset;
                    // Set only after a successful lookup, so a level missing from the table is
                    // tried again on the next sync.
                    IsTimeAppliedForToday = true;
                }
            }
        }

        /// <summary>
        /// Clears the applied flag after leaving and when a game starts, so the next landing gets
        /// its own clock shift.
        /// </summary>
        [HarmonyPatch(typeof(StartOfRound))]
        public class RoundResetPatch
        {
            [HarmonyPatch("ShipLeave")]
            [HarmonyPostfix]
            static void ResetTimeFlagLeave() { LandingTimePatch.IsTimeAppliedForToday = false; }

            [HarmonyPatch("StartGame")]
            [HarmonyPostfix]
            static void ResetTimeFlagStart() { LandingTimePatch.IsTimeAppliedForToday = false; }
        }
    }

    /// <summary>
    /// Host-only launch router. Returning false skips the game's StartGame and sends the ship
    /// elsewhere with ChangeLevelServerRpc; returning true lets StartGame run unchanged. Clients
    /// always take the original path.
    /// </summary>
    [HarmonyPatch(typeof(StartOfRound), "StartGame")]
    public class LaunchPatch
    {
        [HarmonyPrefix]
        static bool Prefix(StartOfRound __instance)
        {
            if (!NetworkManager.Singleton.IsServer) return true;

            // Chosen moons not yet in VisitedMoonNames. An empty list means every chosen moon has
            // been visited.
            var remainingMoons = Plugin.ChosenMoonNames.Where(name => !Plugin.VisitedMoonNames.Contains(name)).ToList();

            // 1. SÉCURITÉ : Si manuellement on part de Gordion, on laisse passer.
            if (__instance.currentLevelID == 3)
            {
                return true;
            }

            // 2. SI TOUTES LES LUNES ONT ÉTÉ VISITÉES : direction Gordion
            if (remainingMoons.Count == 0)
            {
                Terminal term = UnityEngine.Object.FindObjectOfType<Terminal>();
                // The terminal's group credits go along with the level change; the value is 0 if
                // no Terminal is found.
                int terminalCredits = term != null ? term.groupCredits : 0;

                string targetMoonName = Plugin.FinalMoon.Value;
                int targetID = 3;

                // On cherche les niveaux valides (on exclut Gordion)
                var targetLevels = StartOfRound.Instance.levels
                    .Where(l => l != null && l.levelID != 3 &&
                                 !string.IsNullOrWhiteSpace(l.name) &&
                                 l.name.IndexOf(targetMoonName, StringComparison.OrdinalIgnoreCase) >= 0)
                    .GroupBy(l => l.name)
                    .Select(g => g.First())
                    .ToList();

                if (targetLevels.Count == 0)
                {
                    CompanyProtocols.Networking.Networking.Instance.HudAlertMsg.SendClients("Gordion");
                }
                else
                {
                    CompanyProtocols.Networking.Networking.Instance.HudAlertMsg.SendClients(Plugin.FinalMoon.Value);
                    targetID = targetLevels[0].levelID;
                }
                // With no match the server routes to level 3, else to the first matching level.
                __instance.ChangeLevelServerRpc(targetID, terminalCredits);
                return false;
            }

            // 3. SI LE JOUEUR VEUT PARTIR D'UNE LUNE
            if (Plugin.ChosenMoonNames.Contains(__instance.currentLevel.name) && !Plugin.VisitedMoonNames.Contains(__instance.currentLevel.name))
            {
                return true;
            }

            else if (remainingMoons.Count > 0)
            {
                // Range with int arguments excludes the maximum, so the index stays within
                // 0..Count-1.
                string randomName = remainingMoons[UnityEngine.Random.Range(0, remainingMoons.Count)];
                SelectableLevel nextMoon = __instance.levels.FirstOrDefault(l => l.name == randomName);
                int currentTerminalCredits = UnityEngine.Object.FindObjectOfType<Terminal>().groupCredits;

                if (nextMoon != null)
                {
                    __instance.ChangeLevelServerRpc(nextMoon.levelID, currentTerminalCredits);
                }

                if (nextMoon != null)
                {
                    CompanyProtocols.Networking.Networking.Instance.HudAlertMsg.SendClients(nextMoon.PlanetName);
                }
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Always returns false, so the lever's original BeginHoldingInteractOnLever never runs.
    /// </summary>
    [HarmonyPatch(typeof(StartMatchLever), "BeginHoldingInteractOnLever")]
    public class BeginHoldingInteractOnLeverPatch
    {
        [HarmonyPrefix]
        public static bool Prefix()
        {
            return false;
        }
    }
}
