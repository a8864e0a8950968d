/*
 * After the ship is reset, every peer empties the moon lists, and then only the server restores
 * the base multiplier, zeroes timesFulfilledQuota and calls SetNewProfitQuota. The QuotaPatch
 * prefix then sees zero fulfilments and an empty moon list, so it keeps the base multiplier and
 * rolls fresh moons without recording any previous ones.
 */
using CompanyProtocols.Networking;
using HarmonyLib;
using LethalCompanyProtocols;
using Unity.Netcode;
using UnityEngine;

namespace GameMecanicOverhaul
{
    [HarmonyPatch(typeof(StartOfRound), "ResetShip")]
    public static class ForceResetQuotaOnFiredPatch
    {
        [HarmonyPostfix]
        public static void Postfix()
        {
            if (NetworkManager.Singleton == null) return;

            // On vide TOUJOURS les listes au reset (Local)
            if (Plugin.ChosenMoonNames != null) Plugin.ChosenMoonNames.Clear();
            if (Plugin.VisitedMoonNames != null) Plugin.VisitedMoonNames.Clear();
            if (Plugin.MoonSeeds != null) Plugin.MoonSeeds.Clear();

            // Si on n'est pas serveur, on s'arrête là. 
            if (!NetworkManager.Singleton.IsServer) return;

            Plugin.CurrentRunMultiplier = Plugin.BaseMultiplier.Value;

            if (TimeOfDay.Instance != null)
            {
                TimeOfDay.Instance.timesFulfilledQuota = 0;
                TimeOfDay.Instance.SetNewProfitQuota();
            }
        }
    }
}
