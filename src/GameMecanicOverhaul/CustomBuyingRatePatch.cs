/*
 * Replaces the game's daily buying-rate roll with a fixed rate of 1.0. The server sets the rate
 * and pushes it to clients, clients skip the original, and with no NetworkManager the original
 * runs.
 */
using HarmonyLib;
using Unity.Netcode;

namespace GameMecanicOverhaul
{
    [HarmonyPatch(typeof(TimeOfDay), "SetBuyingRateForDay")]
    public static class CustomBuyingRatePatch
    {
        [HarmonyPrefix]
        public static bool Prefix(TimeOfDay __instance)
        {
            if (NetworkManager.Singleton == null) return true;
            if (!NetworkManager.Singleton.IsServer) return false; 

            if (StartOfRound.Instance != null)
            {
                StartOfRound.Instance.companyBuyingRate = 1.0f;

                StartOfRound.Instance.SyncCompanyBuyingRateClientRpc(1.0f);
            }

            return false; 
        }
    }
}
