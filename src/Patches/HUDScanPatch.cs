/*
 * Connects the entrance radar to the game's HUD scan. A postfix on the player's Update feeds the
 * local owning player to PulseTrailRenderer every frame. A postfix on the HUD's Update reads the
 * private playerPingingScan field and starts a radar pulse, at most once every 0.45 seconds. While
 * the renderer reports IsPulsing, the HUD treats EntranceManager.ActiveScanNode as visible, and
 * that node is added to nodesOnScreen when the player is outside the factory. Each hook does
 * nothing when EnableEntranceRadar is off.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using GameNetcodeStuff;
using DungeonSizeLimiter.Radar;

namespace DungeonSizeLimiter.Patches
{
    [HarmonyPatch]
    public static class HUDScanPatch
    {
        /// <summary>
        /// Starts at -1 so that the first scan seen after startup always passes the 0.45-second gap
        /// test.
        /// </summary>
        private static float lastScanTime = -1f;
        private static bool loggedHeartbeat = false;

        [HarmonyPatch(typeof(PlayerControllerB), "Update")]
        [HarmonyPostfix]
        public static void PlayerUpdate_Postfix(PlayerControllerB __instance)
        {
            try
            {
                if (!Configuration.EnableEntranceRadar.Value) return;
                // IsOwner limits the radar to the locally controlled player; other players'
                // controllers also run Update.
                if (__instance == null || !__instance.IsOwner) return;

                if (!loggedHeartbeat && __instance.isPlayerControlled)
                {
                    loggedHeartbeat = true;
                    Plugin.Log?.LogInfo("[EntranceRadar] PlayerControllerB.Update hook verified active on local player!");
                }

                PulseTrailRenderer renderer = PulseTrailRenderer.GetOrCreate();
                if (renderer != null)
                {
                    renderer.Tick(__instance);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogWarning("[EntranceRadar] PlayerUpdate_Postfix error: " + ex.Message);
            }
        }

        [HarmonyPatch(typeof(HUDManager), "Update")]
        [HarmonyPostfix]
        public static void HUDUpdate_Postfix(HUDManager __instance)
        {
            try
            {
                if (!Configuration.EnableEntranceRadar.Value) return;
                if (__instance == null) return;

                // Read by name through reflection. Example: a pulse fired at Time.time 10.0 blocks
                // further pulses until after 10.45, even if the field stays above 0.05 the whole
                // time.
                float playerPingingScan = Traverse.Create(__instance).Field("playerPingingScan").GetValue<float>();
                if (playerPingingScan > 0.05f && Time.time - lastScanTime > 0.45f)
                {
                    lastScanTime = Time.time;
                    Plugin.Log?.LogInfo("[EntranceRadar] HUDManager.playerPingingScan active -> triggering radar pulse!");
                    PulseTrailRenderer.GetOrCreate()?.TriggerPulse();
                }
            }
            catch { }
        }

        [HarmonyPatch(typeof(HUDManager), "NodeIsNotVisible")]
        [HarmonyPrefix]
        public static bool NodeIsNotVisible_Prefix(HUDManager __instance, ScanNodeProperties node, ref bool __result)
        {
            if (!Configuration.EnableEntranceRadar.Value) return true;
            // The override applies only to the radar's own node and only while a pulse is running;
            // every other node goes through the original visibility check.
            if (node != null && node == EntranceManager.ActiveScanNode && PulseTrailRenderer.Instance != null && PulseTrailRenderer.Instance.IsPulsing)
            {
                __result = false; // Force node visible
                return false;
            }
            return true;
        }

        [HarmonyPatch(typeof(HUDManager), "AssignNewNodes")]
        [HarmonyPostfix]
        public static void AssignNewNodes_Postfix(HUDManager __instance, PlayerControllerB playerScript)
        {
            try
            {
                if (!Configuration.EnableEntranceRadar.Value) return;
                // Players inside the factory never have the node added.
                if (__instance == null || playerScript == null || playerScript.isInsideFactory) return;

                if (PulseTrailRenderer.Instance != null && PulseTrailRenderer.Instance.IsPulsing && EntranceManager.ActiveScanNode != null)
                {
                    List<ScanNodeProperties> nodesOnScreen = Traverse.Create(__instance).Field("nodesOnScreen").GetValue<List<ScanNodeProperties>>();
                    // The Contains check keeps the node from being added twice when AssignNewNodes
                    // runs repeatedly.
                    if (nodesOnScreen != null && !nodesOnScreen.Contains(EntranceManager.ActiveScanNode))
                    {
                        nodesOnScreen.Add(EntranceManager.ActiveScanNode);
                    }
                }
            }
            catch { }
        }
    }
}
