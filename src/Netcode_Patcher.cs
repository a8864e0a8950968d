/*
 * Three Harmony patch groups. EnemyCalculator records the names of living enemies, split into
 * indoor and outdoor, just before the ship-departure handler runs. ClockPatch rewrites the HUD
 * clock every frame in 12-hour form with exact minutes. JesterAIPatch detects each Jester entering
 * behaviour state 2: the server broadcasts a pop event, and while the Jester runs in that state
 * the local camera shakes in time with its movement.
 */
using HarmonyLib;
using GameNetcodeStuff;
using System;
using System.Runtime.CompilerServices;

using UnityEngine;

/// <summary>
/// A prefix, so the scan runs before the game's own ShipHasLeft code.
/// </summary>
[HarmonyPatch(typeof(StartOfRound), "ShipHasLeft")]

public class EnemyCalculator
{
    [HarmonyPrefix]
    private static void Prefix()
    {
        // Cleared first, so each departure replaces the previous lists. Two enemies of the same
        // type add the same name twice.
        LethalCompanyProtocols.Plugin.IndoorEnemyNames.Clear();
        LethalCompanyProtocols.Plugin.OutdoorEnemyNames.Clear();

        EnemyAI[] enemies = UnityEngine.Object.FindObjectsOfType<EnemyAI>();

        foreach (EnemyAI enemy in enemies)
        {
            // Dead enemies are left out of both lists.
            if(enemy.isEnemyDead)
            {
                continue;
            }
            string enemyName = enemy.enemyType.enemyName;

            if (enemy.isOutside)

            {
                LethalCompanyProtocols.Plugin.OutdoorEnemyNames.Add(enemyName);
            }
            else
            {
                LethalCompanyProtocols.Plugin.IndoorEnemyNames.Add(enemyName);
            }
        }
    }
}

[HarmonyPatch(typeof(HUDManager))]
public class ClockPatch
{
    [HarmonyPatch("Update")]
    [HarmonyPostfix]
    private static void UpdateClockFluidly()
    {
        // Skips the update when the clock is missing or fully transparent.
        if (TimeOfDay.Instance == null || HUDManager.Instance?.clockNumber == null) return;
        if (HUDManager.Instance.Clock.canvasGroup.alpha <= 0f) return;

        float rawNormalized = TimeOfDay.Instance.normalizedTimeOfDay;
        // 1080 minutes is the 18 hours from 6 AM to midnight. A value of 0.5 gives 540 minutes,
        // which is hour 15, minute 0, shown as "3:00 PM".
        int gameMinutesSince6AM = (int)(rawNormalized * 1080f);
        int displayHour = (gameMinutesSince6AM / 60) + 6;
        int displayMinute = gameMinutesSince6AM % 60;

        // A normalized time of 1.0 gives 1080 minutes, hour 24, which is shown as midnight.
        if (displayHour >= 24)
        {
            HUDManager.Instance.clockNumber.text = "12:00 AM";
        }
        else
        {
            string ampm = (displayHour >= 12) ? "PM" : "AM";
            int hourDisplay = displayHour % 12;
            // Hours 12 and 0 modulo 12 display as 12, so noon reads "12:00 PM".
            if (hourDisplay == 0) hourDisplay = 12;

            HUDManager.Instance.clockNumber.text = $"{hourDisplay}:{displayMinute:00} {ampm}";
        }
    }
}

[HarmonyPatch(typeof(JesterAI), "Update")] // Cible spécifique
public class JesterAIPatch
{
    /// <summary>
    /// Each Jester keeps its own previous state, so with several Jesters each pop is seen once.
    /// </summary>
    private static readonly ConditionalWeakTable<JesterAI, StrongBox<int>> previousStateCache = new ConditionalWeakTable<JesterAI, StrongBox<int>>();
    /// <summary>
    /// A single countdown shared by every Jester instance.
    /// </summary>
    private static float footstepTimer = 0f;

    /// <summary>
    /// Acts only on a living, controlled local player: it raises fear to 0.8 and applies a big
    /// camera shake.
    /// </summary>
    public static void TriggerJesterFearEffect()
    {
        PlayerControllerB localPlayer = GameNetworkManager.Instance.localPlayerController;

        if (localPlayer != null && localPlayer.isPlayerControlled && !localPlayer.isPlayerDead)
        {
            localPlayer.JumpToFearLevel(0.8f, true);
            HUDManager.Instance.ShakeCamera(ScreenShakeType.Big);
        }
    }

    /// <summary>
    /// Closer than 8 units gives a big shake; from 8 up to maxDistance gives a small one; farther
    /// away gives none. For example, at distance 12 with maxDistance 30, the shake is small.
    /// </summary>
    public static void ShakeCameraByDistance(Vector3 jesterPosition, float maxDistance = 25f)
    {
        PlayerControllerB localPlayer = GameNetworkManager.Instance.localPlayerController;

        if (localPlayer == null || !localPlayer.isPlayerControlled || localPlayer.isPlayerDead)
        {
            return;
        }

        float distance = Vector3.Distance(localPlayer.transform.position, jesterPosition);

        if (distance <= maxDistance)
        {
            if (distance < 8f)
            {
                HUDManager.Instance.ShakeCamera(ScreenShakeType.Big);
            }
            else
            {
                HUDManager.Instance.ShakeCamera(ScreenShakeType.Small);
            }
        }
    }

    [HarmonyPostfix]
    static void Postfix(JesterAI __instance)
    {
        // The first time a Jester is seen its stored state is -1, so being in state 2 on that
        // first frame still counts as a change.
        StrongBox<int> previousState = previousStateCache.GetValue(__instance, _ => new StrongBox<int>(-1));
        if (__instance.currentBehaviourStateIndex == 2 && previousState.Value != 2)
        {
            // Only the server raises the event; clients react when they receive it.
            if (__instance.IsServer)
            {
                CompanyProtocols.Networking.Networking.Instance.JesterPopEvent.InvokeClients();
            }
        }

        // Stored after the comparison, so the next frame compares against this frame's state.
        previousState.Value = __instance.currentBehaviourStateIndex;

        if (__instance.currentBehaviourStateIndex == 2 && !__instance.isEnemyDead)
        {
            float speed = __instance.agent.velocity.magnitude;

            if (speed > 0.5f)
            {
                // The countdown drains faster at higher speed. At speed 4 it drains 1.8 per
                // second, so 0.35 runs out in about 0.19 seconds. At speed 1 it drains 0.45 per
                // second, taking about 0.78 seconds.
                footstepTimer -= Time.deltaTime * (speed * 0.45f);

                if (footstepTimer <= 0f)
                {
                    // Passes a 30-unit range instead of the default 25.
                    ShakeCameraByDistance(__instance.transform.position, 30f);
                    footstepTimer = 0.35f;
                }
            }
        }
    }

}
