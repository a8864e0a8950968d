/*
 * Defines the three landing time options: early, normal and late.
 */
using HarmonyLib;
using UnityEngine;
using TMPro;
using BepInEx;
using BepInEx.Configuration;

namespace GameMecanicOverhaul
{
    public enum LandingTimeType { Early, Normal, Late }
}
