/*
 * Keeps three moon-run lists in step across peers through LethalNetworkAPI. The server writes
 * string and int arrays into named network variables, and each peer's change callback copies them
 * into the shared lists on Plugin; a seed change also rebuilds the landing times. A joining peer
 * asks for that state by sending RequestSync from a StartOfRound.Start prefix, and the server
 * answers by reassigning all three variables from its own lists. A separate message shows a
 * destination tip on receiving clients, and a named event triggers the jester fear effect. Init
 * must run before StartOfRound.Start, because that prefix dereferences Networking.Instance.
 */
using BepInEx.Bootstrap;
using CompanyProtocols;
using GameMecanicOverhaul;
using HarmonyLib;
using LethalNetworkAPI;
using System;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using static LethalCompanyProtocols.Plugin;
using NetworkManager = Unity.Netcode.NetworkManager;

namespace CompanyProtocols.Networking
{
    public class Networking
    {
        /// <summary>
        /// Single shared instance, set by the constructor; Init checks it so that only one is ever
        /// built.
        /// </summary>
        public static Networking Instance { get; private set; }

        // --- RÉSEAU ---
        public LNetworkVariable<string[]> ChosenMoonsVar;
        public LNetworkVariable<string[]> VisitedMoonsVar;
        public LNetworkVariable<int[]> MoonSeedsVar;

        public LNetworkMessage<string> HudAlertMsg;
        public LNetworkMessage<int> RequestSyncMsg;

        /// <summary>
        /// Connected during field initialisation, which runs before the constructor body. When the
        /// JesterFear_PopEvent event arrives, the supplied callback runs the jester fear effect;
        /// the other handler slot is left null.
        /// </summary>
        public LNetworkEvent JesterPopEvent = LNetworkEvent.Connect("JesterFear_PopEvent",
            null,
            () => JesterAIPatch.TriggerJesterFearEffect());

        public Networking()
        {
            // Assigned before the try block, so even if a connection below throws and the error is
            // only logged, Instance stays set and Init will not build a second object.
            Instance = this;
            LethalCompanyProtocols.Plugin.Log.LogInfo("[GMO Networking] Starting Initialization...");

            try
            {
                // VARIABLES
                this.ChosenMoonsVar = LNetworkVariable<string[]>.Connect("GMO_ChosenMoons", new string[0], LNetworkVariableWritePerms.Server,
                    (oldVal, newVal) =>
                    {
                        if (newVal != null)
                        {
                            LethalCompanyProtocols.Plugin.ChosenMoonNames.Clear();
                            LethalCompanyProtocols.Plugin.ChosenMoonNames = newVal.ToList();
                        }
                    });

                this.VisitedMoonsVar = LNetworkVariable<string[]>.Connect("GMO_VisitedMoons", new string[0], LNetworkVariableWritePerms.Server,
                    (oldVal, newVal) =>
                    {
                        if (newVal != null)
                        {
                            LethalCompanyProtocols.Plugin.VisitedMoonNames.Clear();
                            LethalCompanyProtocols.Plugin.VisitedMoonNames = newVal.ToList();
                        }
                    });

                this.MoonSeedsVar = LNetworkVariable<int[]>.Connect("GMO_MoonSeeds", new int[0], LNetworkVariableWritePerms.Server,
                    (oldVal, newVal) =>
                    {
                        if (newVal != null)
                        {
                            LethalCompanyProtocols.Plugin.MoonSeeds.Clear();
                            LethalCompanyProtocols.Plugin.MoonSeeds = newVal.ToList();
                            // Each peer recomputes its landing times as soon as the seed list
                            // changes, so the times follow the server's seeds.
                            LandingTimeManager.GenerateLandingTimes();
                        }
                    });

                LethalCompanyProtocols.Plugin.Log.LogInfo("[GMO Networking] Variables connected.");

                this.HudAlertMsg = LNetworkMessage<string>.Connect("GMO_HudAlert");
                this.RequestSyncMsg = LNetworkMessage<int>.Connect("GMO_RequestSync");
                LethalCompanyProtocols.Plugin.Log.LogInfo("[GMO Networking] Messages connected.");


                HudAlertMsg.OnClientReceived += (string moonName) =>
                {
                    LethalCompanyProtocols.Plugin.Log.LogInfo("[GMO NetMsg] Received HUD Alert for: " + moonName);
                    if (HUDManager.Instance != null)
                    {
                        HUDManager.Instance.DisplayTip("DESTINATION CHANGED", $"The Company deploys you on {moonName} !", true);
                    }
                    else
                    {
                        LethalCompanyProtocols.Plugin.Log.LogWarning("[GMO NetMsg] HUDManager.Instance is NULL, cannot display alert.");
                    }
                };

                // Answers a sync request by writing all three variables from the server's own
                // lists, so the change callbacks on the peers refill their copies.
                RequestSyncMsg.OnServerReceived += (val, clientId) =>
                {
                    LethalCompanyProtocols.Plugin.Log.LogInfo($"[GMO NetMsg] Server received Sync Request from Client ID: {clientId}");

                    // Only the server holds write permission on the variables, so any other peer
                    // just logs the request and does nothing.
                    if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer)
                    {
                        LethalCompanyProtocols.Plugin.Log.LogInfo("[GMO NetMsg] Processing sync for client...");
                        this.ChosenMoonsVar.Value = LethalCompanyProtocols.Plugin.ChosenMoonNames.ToArray();
                        this.VisitedMoonsVar.Value = LethalCompanyProtocols.Plugin.VisitedMoonNames.ToArray();
                        this.MoonSeedsVar.Value = LethalCompanyProtocols.Plugin.MoonSeeds.ToArray();
                    }
                    else
                    {
                        LethalCompanyProtocols.Plugin.Log.LogWarning("[GMO NetMsg] RequestSync received but this peer is not the Server.");
                    }
                };

                LethalCompanyProtocols.Plugin.Log.LogInfo("[GMO Networking] All handlers hooked successfully.");
            }
            catch (Exception e)
            {
                LethalCompanyProtocols.Plugin.Log.LogError($"[GMO Networking] CRITICAL ERROR DURING INIT: {e.Message}\n{e.StackTrace}");
            }
        }

        /// <summary>
        /// Creates the singleton once; later calls do nothing while Instance is set.
        /// </summary>
        public static void Init()
        {
            if (Instance == null)
            {
                LethalCompanyProtocols.Plugin.Log.LogInfo("[GMO Networking] Initializing Singleton...");
                new Networking();
            }
        }
    }

    // --- LIFECYCLE ---
    [HarmonyPatch(typeof(StartOfRound))]
    public class NetworkLifeCycle
    {
        [HarmonyPatch("Start"), HarmonyPrefix]
        public static void SyncOnStartHost(StartOfRound __instance)
        {
            // Runs as a prefix on StartOfRound.Start on every peer. Only a connected client sends
            // its own ID, which asks the server to push the current run state.
            if (NetworkManager.Singleton.IsConnectedClient)
            {
                Networking.Instance.RequestSyncMsg.SendServer((int)NetworkManager.Singleton.LocalClientId);
            }
        }
    }
}
