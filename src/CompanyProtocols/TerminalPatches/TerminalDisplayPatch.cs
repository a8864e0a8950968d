/*
 * Rebuilds the terminal's moon catalogue page after the game formats it. When the text is the
 * exomoons catalogue, the Postfix refreshes landing times, then lists only moons that are chosen
 * and not yet visited, sorted by a risk score. Each entry shows its landing time, coloured by
 * type, along with weather, risk, the scrap range and a simulated scrap average. That average
 * comes from a random simulation, so it can differ each time the page is shown.
 */
using HarmonyLib;
using System.Linq;
using System.Text;
using GameMecanicOverhaul;
using static GameMecanicOverhaul.LandingTimeManager;

namespace CompanyProtocols.TerminalPatches
{
    /// <summary>
    /// A postfix on TextPostProcess sees the finished page text in __result, so assigning it
    /// changes what the terminal displays.
    /// </summary>
    [HarmonyPatch(typeof(Terminal), "TextPostProcess")]
    public class TerminalDisplayPatch
    {
        [HarmonyPostfix]
        private static void Postfix(Terminal __instance, ref string __result)
        {
            // Safety check
            if (string.IsNullOrEmpty(__result) || LethalCompanyProtocols.Plugin.ChosenMoonNames == null) return;

            // 1. Check if this is the Moon Catalog
            if (__result.Contains("Welcome to the exomoons catalogue"))
            {
                // Runs before the loop below reads LandingTimeManager.MoonLandingTimes, so the
                // per-moon lookups see the regenerated entries.
                LandingTimeManager.GenerateLandingTimes();

                StringBuilder sb = new StringBuilder();

                // Leading blank lines before the title.
                sb.AppendLine("\n\n\n");

                // FIXED TITLE CORE
                sb.AppendLine("<color=red>[ COMPANY TARGETS - ASSIGNED MISSIONS ]</color>");
                sb.AppendLine("---------------------------------------------------\n");

                // 2. Retrieve and aggregate levels (Moon filtering)
                SelectableLevel[] vanillaLevels = __instance.moonsCatalogueList;

                // Moons are matched by their internal name (m.name), not by PlanetName. OrderBy is
                // stable, so moons with the same score keep their catalogue order.
                var activeMoons = vanillaLevels
                    .Where(m => m != null &&
                                LethalCompanyProtocols.Plugin.ChosenMoonNames.Contains(m.name) &&
                                !LethalCompanyProtocols.Plugin.VisitedMoonNames.Contains(m.name))
                    .OrderBy(m => GetRiskScore(m.riskLevel)) // Sort by difficulty
                    .ToList();

                // Empty when every chosen moon is already visited, or when no catalogue entry
                // matches a chosen name.
                if (!activeMoons.Any())
                {
                    sb.AppendLine("<color=yellow>ALL TARGETS CLEARED.</color>\nNo further missions available.");
                }
                else
                {
                    foreach (var moon in activeMoons)
                    {
                        // Used when the moon has no entry in MoonLandingTimes.
                        string landingTime = "<color=#FFFFFF>8.0h</color>";
                        if (LandingTimeManager.MoonLandingTimes.TryGetValue(moon.name, out MoonTimeData data))
                        {
                            // 1. Color based on type
                            string colorHex;
                            // Early is cyan, Late is orange, and any other type is white.
                            if (data.Type == GameMecanicOverhaul.LandingTimeType.Early) colorHex = "#00FFFF";
                            else if (data.Type == GameMecanicOverhaul.LandingTimeType.Late) colorHex = "#FFA500";
                            else colorHex = "#FFFFFF";

                            // 2. Formatting the time into 12h format
                            // We directly use data.TargetHour (the base hour generated at the start of the round)
                            string formattedTime = LandingTimeManager.FormatTimeToClock(data.TargetHour);

                            // 3. Construction of the final string
                            landingTime = $"<color={colorHex}>{formattedTime}</color>";
                        }

                        // PlanetName is the display name, so it differs from the name used for
                        // filtering.
                        sb.AppendLine($"> <b>{moon.PlanetName.ToUpper()}</b>");

                        // Any weather except None is highlighted in yellow.
                        string weatherColor = (moon.currentWeather != LevelWeatherType.None) ? "#FFFF00" : "#FFFFFF";

                        // FIXED LAYOUT: RISK | SCRAP PRICE | WEATHER (TIME)
                        sb.AppendLine($"<size=80%><b>RISK:</b> {moon.riskLevel.PadRight(4)} | <b>SCRAP:</b> {moon.minScrap}-{moon.maxScrap} (${(int)CalculateMoonScrapAverage(moon)})</size>");
                        // The weather enum's name is printed as text, for example "None".
                        sb.AppendLine($"<size=80%><b>INFO:</b> <color={weatherColor}>{moon.currentWeather}</color> ({landingTime})</size>");
                        // These two appended lines leave spacing between moon entries.
                        sb.AppendLine(" "); 
                        sb.AppendLine("");
                    }
                }

                sb.AppendLine("---------------------------------------------------");
                sb.AppendLine("[ Type moon name to route the ship ]\n");

                // Replaces the entire page, so none of the original catalogue text remains.
                __result = sb.ToString();
            }
        }

        /// <summary>
        /// Checks letters in the order S, A, B, C, D, and the first match wins. "S+" gives 5 and
        /// "B-" gives 3. Null or empty gives 0, which sorts first. Any string without those letters
        /// gives 1, the same score as D.
        /// </summary>
        private static int GetRiskScore(string risk)
        {
            if (string.IsNullOrEmpty(risk)) return 0;
            if (risk.Contains("S")) return 5;
            if (risk.Contains("A")) return 4;
            if (risk.Contains("B")) return 3;
            if (risk.Contains("C")) return 2;
            if (risk.Contains("D")) return 1;
            return 1;
        }

        /// <summary>
        /// Monte Carlo estimate over 500 runs. Each run draws a scrap count in [minScrap,
        /// maxScrap]; the integer Random.Range excludes its upper bound, hence the +1. It then sums
        /// one weighted value per item, and the result is the mean total per run. For example, with
        /// minScrap 8 and maxScrap 12, each run draws 8 to 12 items. A null level or an empty scrap
        /// list returns 0.
        /// </summary>
        public static float CalculateMoonScrapAverage(SelectableLevel level)
        {
            if (level == null || level.spawnableScrap == null || level.spawnableScrap.Count == 0) return 0f;
            float totalSum = 0f;
            int totalWeight = 0;
            foreach (var entry in level.spawnableScrap) totalWeight += entry.rarity;

            int simulations = 500;
            for (int i = 0; i < simulations; i++)
            {
                int count = UnityEngine.Random.Range(level.minScrap, level.maxScrap + 1);
                for (int j = 0; j < count; j++) totalSum += GetWeightedRandomScrapValue(level.spawnableScrap, totalWeight);
            }
            return (totalSum / simulations);
        }

        /// <summary>
        /// Weighted pick: a roll in [0, totalWeight) is compared against running rarity sums. With
        /// rarities 10 and 30 (total 40), a roll of 25 fails 25&lt;10 and passes 25&lt;40, so the
        /// second item is chosen. Its random value is then scaled by 0.4.
        /// </summary>
        private static float GetWeightedRandomScrapValue(System.Collections.Generic.List<SpawnableItemWithRarity> pool, int totalWeight)
        {
            int randomWeight = UnityEngine.Random.Range(0, totalWeight);
            int cumulativeWeight = 0;
            foreach (var entry in pool)
            {
                cumulativeWeight += entry.rarity;
                if (randomWeight < cumulativeWeight)
                {
                    float randomValue = UnityEngine.Random.Range(entry.spawnableItem.minValue, entry.spawnableItem.maxValue);
                    return randomValue * 0.4f;
                }
            }
            // Reached only when the running sum never exceeds the roll, for example when the
            // pool's total rarity is 0.
            return 0f;
        }
    }
}
