/*
 * Plays the end-of-round report on an existing GMO_UIElements panel as a coroutine. It clears rows
 * left from the last report, writes a title with the days left before the deadline, hides the HUD
 * and chat, types out scrap totals with a letter grade and casualty fines, then adds one row per
 * registered player and per indoor and outdoor enemy name with short pauses between them. All
 * figures come from static counters and lists on Plugin, so these must be filled before the
 * sequence starts. The onComplete callback receives false at the start and true once the continue
 * button is shown.
 */
using GameMecanicOverhaul;
using LethalCompanyProtocols;
using System;
using System.Collections;
using System.Text;
using TMPro;
using UnityEngine;
using static LethalCompanyProtocols.Plugin;

namespace GameMecanicOverhaul
{
    public static class GMO_Animations
    {
        public static IEnumerator TerminalSequence(GMO_UIElements ui, EndOfGameStats stats, Action<bool> onComplete)
        {
            onComplete(false);
            ui.GeneralStatsText.text = "";
            ui.TitleText.text = "ESTABLISHING CONNECTION...";

            // Destroy removes objects at the end of the frame, and the half-second wait below
            // gives that time to happen before new rows are added.
            foreach (Transform child in ui.PlayerListContent) UnityEngine.Object.Destroy(child.gameObject);
            foreach (Transform child in ui.IndoorContent) UnityEngine.Object.Destroy(child.gameObject);
            foreach (Transform child in ui.OutdoorContent) UnityEngine.Object.Destroy(child.gameObject);

            ui.IndoorTitle.text = "INDOOR (0)";
            ui.OutdoorTitle.text = "OUTDOOR (0)";

            yield return new WaitForSeconds(0.5f);

            // With the overhaul on, days left are chosen moons plus one minus visited moons: 3
            // chosen and 1 visited gives 3; otherwise remaining deadline time over day length is
            // rounded up, so 1.4 becomes 2.
            if (Plugin.EnableGameCoreOverhaul.Value) ui.TitleText.text = $"MISSION REPORT | {Plugin.ChosenMoonNames.Count + 1 - Plugin.VisitedMoonNames.Count} DAYS UNTIL DEADLINE";
            else ui.TitleText.text = $"MISSION REPORT | {Mathf.CeilToInt(TimeOfDay.Instance.timeUntilDeadline / TimeOfDay.Instance.totalTime)} DAYS UNTIL DEADLINE";

            HUDManager.Instance.HideHUD(true);
            HUDManager.Instance.chatTextField.gameObject.SetActive(false);

            float totalScrapInLevel = Plugin.totalScrapSurLune;
            float collectedScrapValue = Plugin.collectedScrapSurLune;
            // A level with no scrap value gets a ratio of 0 instead of dividing by zero.
            float ratio = totalScrapInLevel > 0 ? collectedScrapValue / totalScrapInLevel : 0f;
            int collectedCount = Plugin.collectedNB;
            int totalCount = Plugin.allNB;
            string grade = "D";
            // Only S uses an inclusive bound: collecting 600 of 800 gives exactly 0.75, which is
            // not above 0.75, so the grade is B.
            if (ratio >= 0.95f) grade = "S"; else if (ratio > 0.75f) grade = "A"; else if (ratio > 0.5f) grade = "B"; else if (ratio > 0.25f) grade = "C";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"<color=#FF720D>SECTOR:</color> {RoundManager.Instance.currentLevel.PlanetName}");
            sb.AppendLine($"<color=#FF720D>ITEMS RETRIEVED:</color> {collectedCount} / {totalCount}");
            sb.AppendLine($"<color=#FF720D>SCRAP COLLECTED:</color> {collectedScrapValue}$ / {totalScrapInLevel}$");
            sb.AppendLine($"<color=#FF720D>CREW EFFICIENCY:</color> {ratio * 100:F0}%");
            sb.AppendLine("");
            sb.AppendLine("");
            sb.AppendLine($"<size=150%>GRADE: <color=#FFFFFF>[ {grade} ]</color></size>");
            sb.AppendLine("");
            if (Plugin.TeamsPenalty > 0)
            {
                sb.AppendLine($"<color=red>CASUALTY FINES:</color> -{Plugin.TeamsPenalty}$");
            }
            else
            {
                sb.AppendLine("<color=green>CASUALTY FINES:</color> NONE");
            }
            // Yielding the nested enumerator makes the coroutine wait until the whole block has
            // been typed.
            yield return Type(ui.GeneralStatsText, sb.ToString());
            yield return new WaitForSeconds(0.3f);

            TMP_FontAsset font = HUDManager.Instance.weightCounter.font;
            foreach (var entry in Plugin.PlayersRegistry)
            {
                PlayerData pData = entry.Value;
                string pName = pData.PlayerName;
                string status = "ACTIVE";
                bool isDead = !pData.IsAlive;
                if (isDead)
                {
                    status = "DECEASED (" + pData.CauseOfDeath + ")";
                }
                else
                {
                    // Health of 20 or less is critical, 21 to 75 is injured, and above that is
                    // stable; 50 HP shows as INJURED (50HP).
                    if (pData.Health <= 20) status = $"CRITICAL ({pData.Health}HP)";
                    else if (pData.Health <= 75) status = $"INJURED ({pData.Health}HP)";
                    else status = $"STABLE ({pData.Health}HP)";
                }
                ui.CreatePlayerRow(pName, status, isDead, font);
                yield return new WaitForSeconds(0.15f);
            }

            ui.IndoorTitle.text = $"INDOOR ({Plugin.IndoorEnemyNames.Count})";
            foreach (string enemy in Plugin.IndoorEnemyNames)
            {
                ui.CreateSimpleRow(ui.IndoorContent, "> " + enemy.ToUpper(), new Color(1f, 0.6f, 0f), font);
                yield return new WaitForSeconds(0.05f);
            }

            ui.OutdoorTitle.text = $"OUTDOOR ({Plugin.OutdoorEnemyNames.Count})";
            foreach (string enemy in Plugin.OutdoorEnemyNames)
            {
                ui.CreateSimpleRow(ui.OutdoorContent, "> " + enemy.ToUpper(), new Color(1f, 0.6f, 0f), font);
                yield return new WaitForSeconds(0.05f);
            }

            yield return new WaitForSeconds(3f);
            ui.BtnObj.SetActive(true);
            onComplete(true);

        }

        /// <summary>
        /// Reveals one character every 0.01 s. The string length also counts rich-text tags, while
        /// textInfo.characterCount counts only rendered characters, so the loop can stop early once
        /// everything visible is shown.
        /// </summary>
        private static IEnumerator Type(TextMeshProUGUI el, string t)
        {
            el.text = t;
            el.maxVisibleCharacters = 0;
            int total = t.Length;
            while (el.maxVisibleCharacters < total)
            {
                el.maxVisibleCharacters++;
                yield return new WaitForSeconds(0.01f);
                if (el.maxVisibleCharacters >= el.textInfo.characterCount) break;
            }
            // A very large limit makes sure the full text stays visible, whichever condition ended
            // the loop.
            el.maxVisibleCharacters = 99999;
        }
    }
}
