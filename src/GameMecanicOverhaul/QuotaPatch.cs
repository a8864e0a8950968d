/*
 * Replaces the game's profit-quota calculation with one based on a random set of moons. On the
 * server, the SetNewProfitQuota prefix adjusts the run multiplier and has GenerateRandomMoons pick
 * the moons. It then prices the quota from their scrap averages, rolls seeds, saves, publishes the
 * lists through the Networking variables and sends the quota to clients. On receiving that RPC, a
 * postfix runs a timed HUD sequence that refreshes the deadline and shows a custom quota panel.
 */
using BepInEx.Configuration;
using CompanyProtocols.Networking;
using CompanyProtocols.TerminalPatches;
using HarmonyLib;
using LethalCompanyProtocols;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace GameMecanicOverhaul
{
    [HarmonyPatch(typeof(TimeOfDay), "SetNewProfitQuota")]
    public static class QuotaPatch
    {
        [HarmonyPrefix]
        public static bool Prefix(TimeOfDay __instance)
        {
            if (NetworkManager.Singleton == null) return true;

            // Clients fall through to return false, so they never run the original calculation and
            // instead wait for the server's RPC.
            if (NetworkManager.Singleton.IsServer)
            {
                if (__instance == null || StartOfRound.Instance == null) return true;

                // Any quota met so far raises the multiplier by the configured increment; a count
                // of zero, as after ResetShip, puts it back to the base value.
                bool hasFulfilledQuota = __instance.timesFulfilledQuota > 0;

                if (hasFulfilledQuota)
                {
                    Plugin.CurrentRunMultiplier += Plugin.MultiplierIncrement.Value;
                }
                else
                {
                    Plugin.CurrentRunMultiplier = Plugin.BaseMultiplier.Value;
                }


                if (!GenerateRandomMoons())
                    return true;

                float totalScrapValue = 0f;
                int moonsMatched = 0;

                foreach (string moonName in Plugin.ChosenMoonNames)
                {
                    // Chosen names are matched to levels by exact name; a name with no matching
                    // level is skipped and not counted.
                    var level = StartOfRound.Instance.levels?.FirstOrDefault(l => l != null && l.name == moonName);
                    if (level == null) continue;

                    float moonMultiplier = 1f;
                    string configKey = level.name?.Trim().Replace(" ", "");
                    if (!string.IsNullOrEmpty(configKey))
                    {
                        // Uses the same section, key and range as MoonMultiplierManager, so this
                        // reads the moon's configured multiplier, or binds it with default 1 if it
                        // does not exist yet.
                        var moonMultiplierConfig = Plugin.Instance.Config.Bind(
                            "MoonsConfigList", configKey, 1f,
                            new ConfigDescription(
                                "MoonMultiplier for " + configKey,
                                new AcceptableValueRange<float>(0.1f, 10f)));
                        moonMultiplier = moonMultiplierConfig.Value;
                    }

                    float rawAverage = TerminalDisplayPatch.CalculateMoonScrapAverage(level) * moonMultiplier;
                    totalScrapValue += rawAverage;
                    moonsMatched++;
                }

                if (moonsMatched > 0)
                {
                    // Worked example: averages of 200, 300 and 400 give a total of 900, and 900 /
                    // 3 = 300; with a run multiplier of 1.5 the scaled value is 450.
                    float averageMoonValue = totalScrapValue / 3f;
                    float scaledValue = averageMoonValue * Plugin.CurrentRunMultiplier;
                    float luckModifier = 0f;

                    if (Plugin.UseQuotaLuck.Value)
                    {
                        __instance.CalculateLuckValue();
                        luckModifier = __instance.luckValue;
                    }

                    // Luck takes its fraction off the scaled value, and the result is rounded and
                    // kept at 0 or more: 450 with a luck of 0.1 gives 405.
                    __instance.profitQuota = Mathf.Max(0, Mathf.RoundToInt(scaledValue - (luckModifier * scaledValue)));
                }

                // If no chosen moon matched, the profit quota keeps its previous value, but the
                // fulfilled amount is still reset.
                __instance.quotaFulfilled = 0;

                int totalMoonsToGenerate = Plugin.ChosenMoonNames.Count;



                // Seeds are rolled here, one per chosen moon, each from 1000 to 999998, and these
                // are the seeds that get saved and published.
                Plugin.MoonSeeds.Clear();
                for (int i = 0; i < totalMoonsToGenerate; i++)
                {
                    Plugin.MoonSeeds.Add(UnityEngine.Random.Range(1000, 999999));
                }
                Plugin.SaveData();

                if (Networking.Instance != null)
                {
                    Networking.Instance.ChosenMoonsVar.Value = Plugin.ChosenMoonNames.ToArray();
                    Networking.Instance.VisitedMoonsVar.Value = Plugin.VisitedMoonNames.ToArray();
                    Networking.Instance.MoonSeedsVar.Value = Plugin.MoonSeeds.ToArray();
                }


                // The deadline argument is 0; the client-side sequence later recomputes the days
                // from the moon lists through RunDeadlineLogic.
                __instance.SyncNewProfitQuotaClientRpc(__instance.profitQuota, 0, __instance.timesFulfilledQuota);
            }

            return false;
        }


        /// <summary>
        /// Picks the moons for the next quota and stores them in the plugin lists. It returns false
        /// when there are no levels or no usable moon, so the caller can fall back to the game's
        /// logic.
        /// </summary>
        public static bool GenerateRandomMoons()
        {
            int minMoons;
            int maxMoons;

            if (StartOfRound.Instance == null || StartOfRound.Instance.levels == null)
            {
                return false;
            }

            // The previous selection is copied before it is overwritten, so PreventLastQuotaMoons
            // can leave it out; an empty list keeps the older record.
            if (Plugin.ChosenMoonNames != null && Plugin.ChosenMoonNames.Count > 0)
            {

                Plugin.LastQuotaMoonNames = new List<string>(Plugin.ChosenMoonNames);
            }

            if (Plugin.EnableVariableMoons.Value)
            {
                minMoons = Plugin.MinMoons.Value;
                maxMoons = Plugin.MaxMoons.Value;

                // A bound of zero or less, or a maximum below the minimum, falls back to exactly 3
                // moons.
                if (minMoons <= 0 || maxMoons <= 0 || maxMoons < minMoons)
                {
                    minMoons = 3;
                    maxMoons = 3;
                }

            }
            else
            {
                minMoons = 3;
                maxMoons = 3;
            }

            // Exclusions are a comma-separated list matched as case-insensitive substrings: "abc,
            // xyz" removes every level whose name contains abc or xyz in any case.
            string[] excludedConfig = (Plugin.ExcludedMoons.Value ?? string.Empty)
                .Split(',')
                .Select(s => s.Trim())
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .ToArray();

            // Levels that are null, have levelID 3 or have no name are dropped, and levels with
            // the same name collapse to the first one.
            List<SelectableLevel> moonsToUse = StartOfRound.Instance.levels
                .Where(l => l != null
                    && l.levelID != 3
                    && !string.IsNullOrWhiteSpace(l.name)
                    && !excludedConfig.Any(ex => l.name.IndexOf(ex, StringComparison.OrdinalIgnoreCase) >= 0))

                .GroupBy(l => l.name)
                .Select(g => g.First())
                .ToList();

            if (moonsToUse.Count == 0)
            {
                return false;
            }

            List<SelectableLevel> candidatesForGeneration = moonsToUse
                .Where(l => !(Plugin.PreventLastQuotaMoons.Value && Plugin.LastQuotaMoonNames != null && Plugin.LastQuotaMoonNames.Contains(l.name)))
                .ToList();

            // If leaving out last quota's moons leaves fewer than the minimum, the full pool is
            // used again, so repeats are allowed instead of a short list.
            if (candidatesForGeneration.Count < minMoons)
            {
                candidatesForGeneration = new List<SelectableLevel>(moonsToUse);
            }

            if (candidatesForGeneration.Count == 0) return false;

            // Both bounds are capped by the pool size and kept at 1 or more: a minimum of 2, a
            // maximum of 5 and 4 candidates give a range of 2 to 4.
            int effectiveMin = Mathf.Min(minMoons, candidatesForGeneration.Count);
            int effectiveMax = Mathf.Min(maxMoons, candidatesForGeneration.Count);

            effectiveMin = Mathf.Clamp(effectiveMin, 1, candidatesForGeneration.Count);
            effectiveMax = Mathf.Clamp(effectiveMax, effectiveMin, candidatesForGeneration.Count);

            int quotaCount;
            if (effectiveMin == effectiveMax)
            {
                quotaCount = effectiveMin;
            }
            else
            {
                // Unity's integer Random.Range excludes its upper bound, hence the +1 so that
                // effectiveMax can be drawn.
                quotaCount = UnityEngine.Random.Range(effectiveMin, effectiveMax + 1);
            }

            quotaCount = Mathf.Clamp(quotaCount, 1, candidatesForGeneration.Count);

            List<string> selected = new List<string>();
            // Each pick is removed from the pool, so one quota never names the same moon twice.
            for (int i = 0; i < quotaCount && candidatesForGeneration.Count > 0; i++)
            {
                int rndIndex = UnityEngine.Random.Range(0, candidatesForGeneration.Count);
                selected.Add(candidatesForGeneration[rndIndex].name);
                candidatesForGeneration.RemoveAt(rndIndex);
            }

            if (selected.Count == 0)
            {
                return false;
            }

            Plugin.ChosenMoonNames.Clear();
            Plugin.ChosenMoonNames.AddRange(selected);

            Plugin.VisitedMoonNames.Clear();
            Plugin.MoonSeeds.Clear();
            for (int i = 0; i < selected.Count; i++)
            {
                Plugin.MoonSeeds.Add(UnityEngine.Random.Range(1000, 999999));
            }

            if (Networking.Instance != null)
            {
                Networking.Instance.ChosenMoonsVar.Value = Plugin.ChosenMoonNames.ToArray();
                Networking.Instance.VisitedMoonsVar.Value = Plugin.VisitedMoonNames.ToArray();
                Networking.Instance.MoonSeedsVar.Value = Plugin.MoonSeeds.ToArray();
            }

            return true;
        }


        /// <summary>
        /// Runs wherever the quota RPC executes. It marks a new quota as displaying, hides the
        /// reached-quota animation and starts the custom sequence on HUDManager.
        /// </summary>
        [HarmonyPatch(typeof(TimeOfDay), "SyncNewProfitQuotaClientRpc")]
        public static class SyncQuotaClientPatch
        {
            [HarmonyPostfix]
            public static void Postfix(TimeOfDay __instance)
            {
                if (HUDManager.Instance == null || StartOfRound.Instance == null) return;

                HUDManager.Instance.displayingNewQuota = true;

                if (HUDManager.Instance.reachedProfitQuotaAnimator != null)
                {
                    HUDManager.Instance.reachedProfitQuotaAnimator.SetBool("display", false);
                }

                HUDManager.Instance.StartCoroutine(CustomHUDManager.CustomSequence(HUDManager.Instance));
            }
        }

        /// <summary>
        /// Owns a quota panel and text that are built on first use, cached in static fields and
        /// reused for later quotas.
        /// </summary>
        public static class CustomHUDManager
        {
            private static TMPro.TextMeshProUGUI customHudText;
            private static GameObject customHudPanel;

            /// <summary>
            /// A timed sequence of about 11 seconds: after 4 seconds it recomputes the deadline,
            /// after 2 more it shows the panel for 5 seconds, then it clears displayingNewQuota,
            /// which was raised when the RPC arrived.
            /// </summary>
            public static IEnumerator CustomSequence(HUDManager hudManager)
            {
                yield return new WaitForSeconds(4.0f);
                if (TimeOfDay.Instance != null)
                {
                    ForceDeadlineDisplayPatch.RunDeadlineLogic(TimeOfDay.Instance);
                }

                yield return new WaitForSeconds(2.0f);

                yield return hudManager.StartCoroutine(ShowSeparateHUD(hudManager));

                if (HUDManager.Instance != null)
                {
                    HUDManager.Instance.displayingNewQuota = false;
                }
            }

            private static IEnumerator ShowSeparateHUD(HUDManager hudManager)
            {
                if (TimeOfDay.Instance == null) yield break;

                // In Unity, == null is also true for destroyed objects, so a panel lost together
                // with its parent is built again.
                if (customHudText == null || customHudPanel == null)
                {
                    CreateCustomHUDObject(hudManager);
                }

                PlayQuotaSound(hudManager);

                int quota = TimeOfDay.Instance.profitQuota;
                int daysLeft = TimeOfDay.Instance.quotaVariables.deadlineDaysAmount;

                if (customHudText != null)
                {
                    customHudText.text = $"PROFIT QUOTA\n${quota}\n\nDays left: {daysLeft}";
                }

                if (customHudPanel != null) customHudPanel.SetActive(true);
                if (customHudText != null) customHudText.gameObject.SetActive(true);


                yield return new WaitForSeconds(5.0f);


                if (customHudPanel != null) customHudPanel.SetActive(false);
                if (customHudText != null) customHudText.gameObject.SetActive(false);
            }

            private static void PlayQuotaSound(HUDManager hudManager)
            {
                if (hudManager != null && hudManager.UIAudio != null && hudManager.newProfitQuotaSFX != null)
                {
                    hudManager.UIAudio.PlayOneShot(hudManager.newProfitQuotaSFX);
                }
            }

            private static void CreateCustomHUDObject(HUDManager hudManager)
            {
                // Without the game's quota text or HUD container nothing is built and the fields
                // stay null, so ShowSeparateHUD only plays the sound.
                if (hudManager.newProfitQuotaText != null && hudManager.HUDContainer != null)
                {
                    customHudPanel = new GameObject("CustomQuotaPanel", typeof(RectTransform), typeof(CanvasRenderer), typeof(UnityEngine.UI.Image));
                    customHudPanel.transform.SetParent(hudManager.HUDContainer.transform, false);

                    RectTransform panelRect = customHudPanel.GetComponent<RectTransform>();
                    // A 320 by 220 panel centred in the HUD container, with a 75 percent opaque
                    // black background.
                    panelRect.sizeDelta = new Vector2(320f, 220f);
                    panelRect.anchoredPosition = Vector2.zero;
                    panelRect.anchorMin = new Vector2(0.5f, 0.5f);
                    panelRect.anchorMax = new Vector2(0.5f, 0.5f);
                    panelRect.pivot = new Vector2(0.5f, 0.5f);

                    UnityEngine.UI.Image panelImage = customHudPanel.GetComponent<UnityEngine.UI.Image>();
                    panelImage.color = new Color(0, 0, 0, 0.75f);

                    // Cloning the game's quota text keeps its look; the copy is then restyled and
                    // stretched over the panel with a 10 unit inset on every side.
                    GameObject textObj = GameObject.Instantiate(hudManager.newProfitQuotaText.gameObject, customHudPanel.transform);
                    textObj.name = "CustomQuotaSeparateText";

                    customHudText = textObj.GetComponent<TMPro.TextMeshProUGUI>();
                    customHudText.alignment = TMPro.TextAlignmentOptions.Center;
                    customHudText.fontSize = 38f;
                    customHudText.enableWordWrapping = false;

                    RectTransform textRect = textObj.GetComponent<RectTransform>();
                    textRect.anchoredPosition = Vector2.zero;

                    textRect.anchorMin = new Vector2(0f, 0f);
                    textRect.anchorMax = new Vector2(1f, 1f);
                    textRect.offsetMin = new Vector2(10f, 10f);
                    textRect.offsetMax = new Vector2(-10f, -10f);
                }
            }
        }
    }
}
