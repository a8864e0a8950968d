using HarmonyLib;
using UnityEngine;

namespace GameMecanicOverhaul
{
    // Utilisation de Harmony pour refuser l'affichage selon ces critères
    [HarmonyPatch(typeof(HUDManager))]
    public class HUDRemoverPatches
    {
        /// <summary>
        /// Only when the deadline has reached zero or less is a notification containing "HALT"
        /// dropped; every other notification still passes through.
        /// </summary>
        [HarmonyPatch("DisplayGlobalNotification")]
        [HarmonyPrefix]
        static bool BlockGlobalAlerts(string displayText)
        {
            // On ne bloque l'alerte que si le mot "HALT" est dedans
            if (TimeOfDay.Instance != null && TimeOfDay.Instance.daysUntilDeadline <= 0)
            {
                if (!string.IsNullOrEmpty(displayText) && displayText.Contains("HALT"))
                {
                    return false; // On stoppe uniquement l'alerte HALT
                }
            }
            return true; // On laisse passer tout le reste (Radar, etc.)
        }

        /// <summary>
        /// Returning false skips the original, so the days-left alert never shows.
        /// </summary>
        [HarmonyPatch("DisplayDaysLeft")]
        [HarmonyPrefix]
        static bool BlockDaysLeftAlert(int daysLeft)
        {
            // Supprime l'alerte du nombre de jours restants
            return false;
        }
    }
}
