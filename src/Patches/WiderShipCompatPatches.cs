/*
 * Guards two methods that the listed wider-ship add-ons can break, installed only when the setting
 * is on and at least one of those add-ons appears in Chainloader.PluginInfos. TryApplyPatches
 * decides this once, when it runs. The guards are Harmony finalizers, which run after the patched
 * method whether or not it threw. Returning null discards the exception and returning it rethrows
 * it. The QuitTerminal finalizer discards any exception and clears the flags that hold the player
 * at the terminal. The GenerateNewFloor finalizer discards only NullReferenceException.
 */
using System;
using System.Linq;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using HarmonyLib;

namespace DungeonSizeLimiter.Patches
{
    /// <summary>
    /// Guards for the wider-ship add-ons, applied only when one of them is loaded and the setting is
    /// on at launch.
    /// </summary>
    public static class WiderShipCompatPatches
    {
        /// <summary>
        /// The add-on IDs must match PluginInfos keys exactly.
        /// </summary>
        private static readonly string[] TargetAddOns =
        {
            "mborsh.WiderShipMod", "MelanieMelicious.2StoryShip", "TestAccount666.ShipWindows",
            "WhiteSpike.InteractiveTerminalAPI", "com.atomic.magnetmoved"
        };

        public static void TryApplyPatches(Harmony harmony)
        {
            try
            {
                // The loaded IDs are kept so the log can name which add-ons caused the guards to
                // be applied.
                string[] loaded = TargetAddOns.Where(Chainloader.PluginInfos.ContainsKey).ToArray();
                if (!Configuration.EnableWiderShipCompatibility.Value || loaded.Length == 0)
                {
                    Plugin.Log?.LogInfo("[WiderShipCompat] Skipped: the setting is off or no wider-ship add-on is loaded.");
                    return;
                }

                // Both finalizers are added in one try, so if either Patch throws, the error is
                // logged and the rest of startup goes on.
                harmony.Patch(AccessTools.Method(typeof(Terminal), "QuitTerminal"),
                    finalizer: new HarmonyMethod(typeof(WiderShipCompatPatches), nameof(Terminal_QuitTerminal_Finalizer)));
                harmony.Patch(AccessTools.Method(typeof(RoundManager), nameof(RoundManager.GenerateNewFloor)),
                    finalizer: new HarmonyMethod(typeof(WiderShipCompatPatches), nameof(RoundManager_GenerateNewFloor_Finalizer)));
                Plugin.Log?.LogInfo($"[WiderShipCompat] Terminal unfreeze and level generation guard applied for: {string.Join(", ", loaded)}");
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[WiderShipCompat] Could not apply patches: {ex}");
            }
        }

        /// <summary>
        /// An exception thrown inside QuitTerminal is swallowed, and the player is let out of the
        /// terminal all the same.
        /// </summary>
        public static Exception? Terminal_QuitTerminal_Finalizer(Terminal __instance, Exception __exception)
        {
            // Returning null when there was no exception leaves the normal completion untouched.
            if (__exception == null)
            {
                return null;
            }

            Plugin.Log?.LogWarning($"[WiderShipCompat] QuitTerminal failed, letting the player out anyway: {__exception.Message}");
            if (__instance != null)
            {
                // terminalInUse is cleared so the terminal can be used again.
                __instance.terminalInUse = false;
            }
            // The flag is cleared on the local player taken from GameNetworkManager, not on a
            // player read from the terminal.
            PlayerControllerB? localPlayer = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
            if (localPlayer != null)
            {
                localPlayer.inTerminalMenu = false;
            }
            // Returning null discards the exception.
            return null;
        }

        /// <summary>Only NullReferenceException is swallowed; all other exceptions still propagate.</summary>
        public static Exception? RoundManager_GenerateNewFloor_Finalizer(Exception __exception)
        {
            if (__exception is NullReferenceException)
            {
                Plugin.Log?.LogWarning($"[WiderShipCompat] Level generation guard swallowed: {__exception.Message}");
                return null;
            }
            // Returning the exception unchanged makes Harmony rethrow it.
            return __exception;
        }
    }
}
