/*
 * Replaces the game's planet weather roll with a coroutine that waits for the plugin's moon seeds
 * and then picks each level's weather from a seeded random generator. The seed combines a per-moon
 * seed, the number of visited moons and the level's name hash.
 */
using HarmonyLib;
using UnityEngine;
using System.Collections;
using LethalCompanyProtocols;

namespace GameMecanicOverhaul
{
    [HarmonyPatch(typeof(StartOfRound))]
    public class WeatherSyncPatch
    {
        [HarmonyPatch("SetPlanetsWeather")]
        [HarmonyPrefix]
        static bool Prefix(StartOfRound __instance)
        {
            __instance.StartCoroutine(SetWeatherCoroutine(__instance));
            // Returning false skips the original weather method, so weather is only set once the
            // coroutine runs.
            return false;
        }

        static IEnumerator SetWeatherCoroutine(StartOfRound __instance)
        {
            // Polls every half second for up to five seconds (ten checks); if seeds never arrive,
            // weather is left unchanged.
            float timeout = 5f;
            while ((Plugin.MoonSeeds == null || Plugin.MoonSeeds.Count == 0) && timeout > 0)
            {
                timeout -= 0.5f;
                yield return new WaitForSeconds(0.5f);
            }

            if (Plugin.MoonSeeds == null || Plugin.MoonSeeds.Count == 0) yield break;

            // Each visited moon shifts every seed by one, so rolls change from day to day.
            int dayOffset = Plugin.VisitedMoonNames.Count;

            for (int i = 0; i < __instance.levels.Length; i++)
            {
                SelectableLevel level = __instance.levels[i];
                if (level.randomWeathers == null || level.randomWeathers.Length == 0)
                {
                    level.currentWeather = LevelWeatherType.None;
                    continue;
                }

                int moonIndex = Plugin.ChosenMoonNames.IndexOf(level.name);
                // Levels missing from the chosen list, or past the end of the seed list, fall back
                // to their name hash.
                int baseSeed = moonIndex != -1 && moonIndex < Plugin.MoonSeeds.Count ? Plugin.MoonSeeds[moonIndex] : level.name.GetHashCode();
                int finalWeatherSeed = baseSeed + dayOffset + level.name.GetHashCode(); 
                
                System.Random moonWeatherRnd = new System.Random(finalWeatherSeed);
                // About a 60% chance of weather; otherwise the level gets none.
                if (moonWeatherRnd.Next(0, 100) < 60)
                {
                    int weatherIndex = moonWeatherRnd.Next(0, level.randomWeathers.Length);
                    level.currentWeather = level.randomWeathers[weatherIndex].weatherType;
                }
                else
                {
                    level.currentWeather = LevelWeatherType.None;
                }
            }
        }
    }
}
