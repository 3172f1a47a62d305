/*
 * Harmony patches that make startup type scanning cheaper and make dungeon generation and some
 * game code more tolerant of bad input. A prefix on AccessTools.GetTypesFromAssembly replaces the
 * original with a per-assembly cache that keeps whatever types did load and drops those that
 * failed. Two finalizers swallow NullReferenceException from a camera renderer's LateUpdate and a
 * spike trap's GetNearEntrance. Before a new floor is generated, the radar's entrance cache is
 * cleared and mapSizeMultiplier is rescaled so that the level factor times the multiplier stays
 * within the configured minimum and maximum, and DunGen's LengthMultiplier is capped at that same
 * maximum. Unity log messages that FilteredLogHandler flags are dropped, and negative BoxCollider
 * sizes under the generated level root are made positive.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using BepInEx.Bootstrap;
using System.Reflection;
using BepInEx.Logging;

namespace DungeonSizeLimiter.Patches
{
    [HarmonyPatch]
    public static class DungeonSizePatches
    {
        /// <summary>
        /// Holds the type array computed for each assembly; every later caller receives that same
        /// array instance. All access goes through a lock on the dictionary itself.
        /// </summary>
        private static readonly Dictionary<Assembly, Type[]> cachedAssemblyTypes = new Dictionary<Assembly, Type[]>();
        /// <summary>
        /// Lets the cache message below be logged only once per process.
        /// </summary>
        private static bool loggedCacheHeartbeat = false;

        [HarmonyPatch(typeof(AccessTools), nameof(AccessTools.GetTypesFromAssembly))]
        [HarmonyPrefix]
        public static bool AccessTools_GetTypesFromAssembly_Prefix(Assembly assembly, ref Type[] __result)
        {
            if (assembly == null)
            {
                __result = Type.EmptyTypes;
                return false;
            }

            // A config entry that is not bound yet (null) still lets caching proceed; only an
            // explicit false falls back to the original method.
            if (Configuration.AccelerateStartupTypeCache != null && !Configuration.AccelerateStartupTypeCache.Value)
            {
                return true;
            }

            // The lock is released before GetTypes runs, so the reflection scan happens outside
            // the lock.
            lock (cachedAssemblyTypes)
            {
                if (cachedAssemblyTypes.TryGetValue(assembly, out Type[] cached))
                {
                    __result = cached;
                    return false;
                }
            }

            Type[] safeTypes;
            try
            {
                safeTypes = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // ReflectionTypeLoadException.Types has a null slot for each type that failed to
                // load; those slots are filtered out, so [A, null, B] becomes [A, B].
                Type[] loaded = ex.Types;
                if (loaded == null)
                {
                    safeTypes = Type.EmptyTypes;
                }
                else
                {
                    List<Type> valid = new List<Type>(loaded.Length);
                    for (int i = 0; i < loaded.Length; i++)
                    {
                        if (loaded[i] != null)
                        {
                            valid.Add(loaded[i]);
                        }
                    }
                    safeTypes = valid.ToArray();
                }
            }
            catch
            {
                // Any other failure yields an empty array. It is cached like a normal result, so
                // that assembly is not scanned again.
                safeTypes = Type.EmptyTypes;
            }

            lock (cachedAssemblyTypes)
            {
                // The indexer is used rather than Add, so if another thread cached the same
                // assembly in the meantime, this call overwrites that entry instead of throwing.
                cachedAssemblyTypes[assembly] = safeTypes;
            }

            if (!loggedCacheHeartbeat)
            {
                loggedCacheHeartbeat = true;
                Plugin.Log?.LogInfo("[DungeonSizeLimiter] Startup Type-Cache active (eliminated redundant ReflectionTypeLoadException scans across assemblies).");
            }

            __result = safeTypes;
            return false;
        }

        [HarmonyPatch(typeof(ManualCameraRenderer), "LateUpdate")]
        [HarmonyFinalizer]
        public static Exception ManualCameraRenderer_LateUpdate_Finalizer(Exception __exception)
        {
            if (__exception is NullReferenceException)
            {
                return null;
            }
            return __exception;
        }

        [HarmonyPatch(typeof(SpikeRoofTrap), "GetNearEntrance")]
        [HarmonyFinalizer]
        public static Exception SpikeRoofTrap_GetNearEntrance_Finalizer(Exception __exception, ref bool __result)
        {
            if (__exception is NullReferenceException)
            {
                // When the exception is suppressed, the method reports false, not whatever
                // __result held at the moment it threw.
                __result = false;
                return null;
            }
            return __exception;
        }

        [HarmonyPatch(typeof(RoundManager), nameof(RoundManager.GenerateNewFloor))]
        [HarmonyPrefix]
        public static void RoundManager_GenerateNewFloor_Prefix(RoundManager __instance)
        {
            try
            {
                // A new floor means a new level, so the radar's cached entrance belongs to the last one.
                Radar.EntranceManager.Clear();

                if (__instance == null || __instance.currentLevel == null)
                {
                    return;
                }

                // The floor of 0.05 keeps baseSize positive for the divisions below. Example:
                // factorySizeMultiplier 2.0 and mapSizeMultiplier 1.5 give finalSize 3.0; with a
                // max of 2.5, mapSizeMultiplier becomes 2.5 / 2.0 = 1.25, so the product is
                // exactly 2.5.
                float baseSize = Mathf.Max(__instance.currentLevel.factorySizeMultiplier, 0.05f);
                float finalSize = baseSize * __instance.mapSizeMultiplier;
                float maxAllowed = Configuration.MaxDungeonSizeMultiplier.Value;
                float minAllowed = Configuration.MinDungeonSizeMultiplier.Value;

                if (finalSize > maxAllowed)
                {
                    float oldMult = __instance.mapSizeMultiplier;
                    __instance.mapSizeMultiplier = maxAllowed / baseSize;
                    Plugin.Log?.LogInfo($"[DungeonSizeLimiter] Clamped {__instance.currentLevel.PlanetName} dungeon multiplier: {finalSize:F2} -> {maxAllowed:F2} (mapSizeMultiplier: {oldMult:F2} -> {__instance.mapSizeMultiplier:F2})");
                }
                else if (finalSize < minAllowed)
                {
                    float oldMult = __instance.mapSizeMultiplier;
                    __instance.mapSizeMultiplier = minAllowed / baseSize;
                    Plugin.Log?.LogInfo($"[DungeonSizeLimiter] Raised {__instance.currentLevel.PlanetName} dungeon multiplier: {finalSize:F2} -> {minAllowed:F2} (mapSizeMultiplier: {oldMult:F2} -> {__instance.mapSizeMultiplier:F2})");
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[DungeonSizeLimiter] Error in GenerateNewFloor prefix: {ex}");
            }
        }

        [HarmonyPatch(typeof(DunGen.DungeonGenerator), nameof(DunGen.DungeonGenerator.Generate))]
        [HarmonyPrefix]
        public static void DunGen_Generate_Prefix(DunGen.DungeonGenerator __instance)
        {
            try
            {
                if (__instance == null)
                {
                    return;
                }

                float maxAllowed = Configuration.MaxDungeonSizeMultiplier.Value;
                if (__instance.LengthMultiplier > maxAllowed)
                {
                    Plugin.Log?.LogInfo($"[DungeonSizeLimiter] Clamping DunGen.LengthMultiplier: {__instance.LengthMultiplier:F2} -> {maxAllowed:F2}");
                    __instance.LengthMultiplier = maxAllowed;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[DungeonSizeLimiter] Error in DunGen Generate prefix: {ex}");
            }
        }

        [HarmonyPatch(typeof(UnityLogSource), "OnUnityLogMessageReceived")]
        [HarmonyPrefix]
        public static bool UnityLogSource_OnUnityLogMessageReceived_Prefix(string message, LogType type)
        {
            // Returning false stops the original handler from receiving the message, so it is not
            // passed on by this log source.
            if (FilteredLogHandler.ShouldSuppressMessage(type, message))
            {
                return false;
            }
            return true;
        }

        [HarmonyPatch(typeof(RoundManager), "GeneratedFloorPostProcessing")]
        [HarmonyPostfix]
        public static void RoundManager_GeneratedFloorPostProcessing_Postfix()
        {
            try
            {
                if (!Configuration.SanitizeBoxColliders.Value)
                {
                    return;
                }

                // The root is found by its full hierarchy path; if that object is missing, nothing
                // is changed.
                GameObject root = GameObject.Find("Systems/LevelGeneration/LevelGenerationRoot");
                if (root == null)
                {
                    return;
                }

                // Passing true includes colliders on inactive objects.
                BoxCollider[] colliders = root.GetComponentsInChildren<BoxCollider>(true);
                if (colliders == null || colliders.Length == 0)
                {
                    return;
                }

                int fixedCount = 0;
                for (int i = 0; i < colliders.Length; i++)
                {
                    BoxCollider box = colliders[i];
                    if (box == null)
                    {
                        continue;
                    }

                    Vector3 size = box.size;
                    // Each negative axis is replaced by its absolute value, so (-2, 3, -1) becomes
                    // (2, 3, 1). A collider counts once, however many of its axes were negative.
                    if (size.x < 0f || size.y < 0f || size.z < 0f)
                    {
                        box.size = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z));
                        fixedCount++;
                    }
                }

                if (fixedCount > 0)
                {
                    Plugin.Log?.LogInfo($"[DungeonSizeLimiter] Sanitized {fixedCount} negative-scale BoxColliders in generated dungeon floor.");
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as a warning with the message only, not the stack trace.
                Plugin.Log?.LogWarning($"[DungeonSizeLimiter] PostProcessing sanitizer notice: {ex.Message}");
            }
        }
    }
}
