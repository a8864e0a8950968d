/*
 * Counts the scrap on a moon when the ship lands, and later works out how much of it reached the
 * ship. Two postfixes on the landing event both rescan, but each scan resets first, so the second
 * replaces the first instead of adding to it. The scan records eligible item instance IDs and
 * totals in static fields and Plugin counters. CalculateCollectedScrap sums only those recorded
 * items that are now in the ship, and the host posts the indoor and outdoor counts to chat.
 */
using GameNetcodeStuff;
using HarmonyLib;
using LethalCompanyProtocols;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;

namespace GameMecanicOverhaul
{
    [HarmonyPatch(typeof(StartOfRound))]
    public class ScrapMessager
    {
        [HarmonyPatch("OnShipLandedMiscEvents")]
        [HarmonyPostfix]
        private static void Postfix()
        {
            ScrapTracker.ScanMapForPotentialScrap();

            if (StartOfRound.Instance.IsHost)
            {
                ScrapTracker.SendChatMessage();
            }
        }
    }


    [HarmonyPatch(typeof(StartOfRound))]
    public class ScrapScan
    {
        [HarmonyPatch("OnShipLandedMiscEvents")]
        [HarmonyPostfix]
        private static void Postfix()
        {
            ScrapTracker.ScanMapForPotentialScrap();
        }
    }


    public class ScrapTracker
    {
        /// <summary>
        /// Item names are matched exactly and case-sensitively; these items are never counted, even
        /// when they carry a scrap value.
        /// </summary>
        private static readonly string[] excludedItems = { "Knife", "Shotgun", "Key" };
        private static int interiorCount = 0;
        private static int exteriorCount = 0;
        /// <summary>
        /// Instance IDs from the last scan; only these count as collected, so items already aboard
        /// at landing are never credited.
        /// </summary>
        private static HashSet<int> _trackedScrapIds = new HashSet<int>();

        public static void ScanMapForPotentialScrap()
        {
            ResetTracker();

            var scrapList = GameObject.FindObjectsOfType<GrabbableObject>();
            foreach (var obj in scrapList)
            {
                if (IsValidTargetScrap(obj))
                {
                    _trackedScrapIds.Add(obj.GetInstanceID());
                    Plugin.totalScrapSurLune += obj.scrapValue;
                    Plugin.allNB++;

                    // Items named Hive or Egg count as outdoor scrap; every other eligible item
                    // counts as indoor.
                    if (!obj.itemProperties.itemName.Equals("Hive") && !obj.itemProperties.itemName.Equals("Egg"))
                    {
                        interiorCount++;
                    }
                    else
                    {
                        exteriorCount++;
                    }
                }
            }
        }

        public static void CalculateCollectedScrap()
        {
            // Collected totals are rebuilt from zero on each call, so repeated calls give the
            // current state and not a running sum.
            Plugin.collectedScrapSurLune = 0;
            Plugin.collectedNB = 0;

            var currentShipScrap = GameObject.FindObjectsOfType<GrabbableObject>()
                .Where(obj => IsInShip(obj));

            foreach (var obj in currentShipScrap)
            {
                if (_trackedScrapIds.Contains(obj.GetInstanceID()))
                {
                    Plugin.collectedScrapSurLune += obj.scrapValue;
                    Plugin.collectedNB++;
                }
            }
        }

        private static void ResetTracker()
        {
            Plugin.totalScrapSurLune = 0;
            Plugin.allNB = 0;
            Plugin.collectedScrapSurLune = 0;
            Plugin.collectedNB = 0;
            interiorCount = 0;
            exteriorCount = 0;
            _trackedScrapIds.Clear();
        }

        private static bool IsValidTargetScrap(GrabbableObject obj)
        {
            if (obj == null || obj.itemProperties == null) return false;

            return obj.scrapValue > 0
                && !excludedItems.Contains(obj.itemProperties.itemName)
                && !IsInShip(obj);
        }
        public static bool IsInShip(GrabbableObject obj)
        {
            if (obj == null) return false;

            return obj.isInShipRoom || obj.isInElevator;
        }

        public static void SendChatMessage()
        {
            var hudManager = HUDManager.Instance;
            var player = GameNetworkManager.Instance?.localPlayerController;

            // Nothing is posted when the HUD or the local player is missing, or on the level named
            // CompanyBuildingLevel; a count of zero gets no chat line.
            if (hudManager == null || player == null || TimeOfDay.Instance.currentLevel.name.Equals("CompanyBuildingLevel")) return;

            if (interiorCount > 0) hudManager.AddTextToChatOnServer($"Indoor Scrap : {interiorCount}", -1);
            if (exteriorCount > 0) hudManager.AddTextToChatOnServer($"Outdoor Scrap : {exteriorCount}", -1);
        }
    }
}
