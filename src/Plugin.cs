/*
 * Plugin entry point that BepInEx instantiates. Awake publishes the instance and its logger as
 * statics and binds the configuration. Inside a single try block it then wraps Unity's log
 * handler, applies the Harmony patches, runs the optional dynamic patch sets, creates the radar
 * renderer when that feature is enabled, and prints a summary banner. An exception at any step in
 * the try block skips the remaining steps and is logged as one error.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using DungeonSizeLimiter.Patches;

namespace DungeonSizeLimiter
{
    /// <summary>
    /// Soft dependencies only affect load order: an installed plugin from this list loads before
    /// this one, and a missing one does not stop this plugin from loading.
    /// </summary>
    [BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
    [BepInDependency("com.github.teamxiaolan.dawnlib", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("CrackedTerminal", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("polic72.LCR2", BepInDependency.DependencyFlags.SoftDependency)]
    // ========================================================
    // WIDER SHIP + 2STORY SHIP + SHIPWINDOWS COMPAT & UNFREEZE
    // ========================================================
    [BepInDependency("mborsh.WiderShipMod", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("MelanieMelicious.2StoryShip", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("TestAccount666.ShipWindows", BepInDependency.DependencyFlags.SoftDependency)]
    // ========================================================
    // INTERACTIVE TERMINAL API COMPATIBILITY & STUCK-FIX
    // ========================================================
    [BepInDependency("WhiteSpike.InteractiveTerminalAPI", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.atomic.magnetmoved", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PLUGIN_GUID = "com.veltabex.dungeonsizelimiter";
        public const string PLUGIN_NAME = "DungeonSizeLimiter";
        public const string PLUGIN_VERSION = "1.1.0";
        public const string PLUGIN_AUTHOR = "Veltabex";

        public static Plugin Instance { get; private set; } = null!;
        /// <summary>
        /// A static copy of the instance's BepInEx logger, so static helpers such as
        /// EntranceManager can log. It is null until Awake assigns it, and callers elsewhere guard
        /// it with ?.
        /// </summary>
        public new static ManualLogSource Log { get; private set; } = null!;
        public static Harmony HarmonyInstance { get; private set; } = null!;

        private void Awake()
        {
            Instance = this;
            Log = base.Logger;

            // Must run before everything below, because the entries stay null until Init binds
            // them and the radar check and banner read their values.
            Configuration.Init(base.Config);

            try
            {
                // Install Filtered Unity Log Handler to silence BoxCollider negative-scale spam
                if (UnityEngine.Debug.unityLogger != null && UnityEngine.Debug.unityLogger.logHandler != null)
                {
                    // The current handler is passed to the replacement, which then receives all
                    // later Unity log calls. This step runs whenever a handler exists and does not
                    // consult SuppressHarmlessConsoleSpam.
                    UnityEngine.Debug.unityLogger.logHandler = new FilteredLogHandler(UnityEngine.Debug.unityLogger.logHandler);
                    Log.LogInfo("Installed FilteredLogHandler to silence BoxCollider negative-scale spam.");
                }

                    HarmonyInstance = new Harmony(PLUGIN_GUID);
                    // PatchAll applies every attribute-declared Harmony patch in this assembly.
                    // The two Try… calls that follow add their patches through the same instance.
                    HarmonyInstance.PatchAll();

                    // MODPACK FIXES
                    ModpackFixes.TryApplyDynamicPatches(HarmonyInstance);

                    // WIDERSHIP + 2STORY + SHIPWINDOWS
                    WiderShipCompatPatches.TryApplyPatches(HarmonyInstance);

                    // PULSATING TRAIL & DISTANCE HUD INITIALIZATION
                    if (Configuration.EnableEntranceRadar.Value)
                    {
                        Radar.PulseTrailRenderer.GetOrCreate();
                        Log.LogInfo("Entrance Radar module initialized.");
                    }

                Log.LogInfo("================================================================================");
                Log.LogInfo($"{PLUGIN_NAME} v{PLUGIN_VERSION} by {PLUGIN_AUTHOR} ALL-IN-ONE CORE LOADED SUCCESSFULLY!");
                Log.LogInfo($"  [+] Dungeon Size Clamped to {Configuration.MaxDungeonSizeMultiplier.Value:F2}x");
              Log.LogInfo($"  [+] Facility Entrance Radar (RMB scan trail + door beacon): {(Configuration.EnableEntranceRadar.Value ? "ENABLED" : "DISABLED")}");
                Log.LogInfo($"  [+] Two-Handed Ladder & HL1 Auto-Climbing: {(Configuration.EnableTwoHandedLadders.Value ? "ENABLED" : "DISABLED")}");
                Log.LogInfo($"  [+] WiderShip + 2StoryShip + ShipWindows Terminal Unfreeze: {(Configuration.EnableWiderShipCompatibility.Value ? "ENABLED" : "DISABLED")}");
                Log.LogInfo($"  [+] 55-Moon CrackedTerminal & Scrollbar Fix: {(Configuration.FixAllMoonsInTerminal.Value ? "ENABLED" : "DISABLED")}");
                // Shows ENABLED only when both toggles are true, so turning off either one reports
                // the pair as DISABLED. The next line follows the same rule.
                Log.LogInfo($"  [+] Natural Moon Prices & Team-Wipe Locker Protection: {(Configuration.RestoreNaturalMoonPrices.Value && Configuration.KeepLockerItemsOnTeamWipe.Value ? "ENABLED" : "DISABLED")}");
                Log.LogInfo($"  [+] Universal Scrap (265+) & Monster (138+) Dynamic Pools: {(Configuration.EnableAllScrapOnAllMoons.Value && Configuration.EnableAllMonstersOnAllMoons.Value ? "ENABLED" : "DISABLED")}");
                Log.LogInfo("================================================================================");
            }
            catch (System.Exception ex)
            {
                // The banner sits inside the try, so a failed step produces no success banner,
                // only this error with the full exception text.
                Log.LogError($"Failed to patch: {ex}");
            }
        }
    }
}
