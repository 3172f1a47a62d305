/*
 * Six optional repairs for a large modpack, each installed at launch through TryPatch. A fix is
 * installed only when its setting is on, and a fix that fails to install is logged rather than
 * thrown. Terminal.Start gets a route repair plus a price record prefix and restore postfix that
 * bracket every other add-on's Start patches through naturalPrices. Two prefixes on LoadNewLevel
 * fill the incoming moon's scrap and monster lists from every moon's lists through AddMissing. A
 * prefix and postfix on DespawnPropsAtEndOfRound share hiddenLockerItems, so each pair must run
 * around the same call. A SetShipReadyToLand postfix heals the players in orbit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace DungeonSizeLimiter.Patches
{
    /// <summary>
    /// Fixes for what other add-ons of a large modpack break. Each fix is patched in only when its
    /// setting is on at launch, so turning one on later does nothing until a restart.
    /// </summary>
    public static class ModpackFixes
    {
        /// <summary>The cost of each route node and the nodes under its options as it was before any add-on's Start patch ran.</summary>
        private static readonly Dictionary<TerminalNode, int> naturalPrices = new Dictionary<TerminalNode, int>();
        /// <summary>
        /// Filled by the despawn prefix and emptied by the postfix on the same despawn call.
        /// </summary>
        private static readonly List<GrabbableObject> hiddenLockerItems = new List<GrabbableObject>();

        public static void TryApplyDynamicPatches(Harmony harmony)
        {
            // Both fixes on Terminal.Start share this lookup, and both LoadNewLevel prefixes share
            // the other.
            MethodInfo terminalStart = AccessTools.Method(typeof(Terminal), "Start");
            MethodInfo loadNewLevel = AccessTools.Method(typeof(RoundManager), "LoadNewLevel");

            TryPatch(harmony, nameof(Configuration.FixAllMoonsInTerminal), Configuration.FixAllMoonsInTerminal.Value, terminalStart, null, Fix(nameof(Terminal_Start_FixRoutes_Postfix)));
            // The prices are read before every other Start patch and put back after all of them.
            TryPatch(harmony, nameof(Configuration.RestoreNaturalMoonPrices), Configuration.RestoreNaturalMoonPrices.Value, terminalStart,
                Fix(nameof(Terminal_Start_RecordPrices_Prefix), Priority.First), Fix(nameof(Terminal_Start_RestorePrices_Postfix), Priority.Last));
            TryPatch(harmony, nameof(Configuration.EnableAllScrapOnAllMoons), Configuration.EnableAllScrapOnAllMoons.Value, loadNewLevel, Fix(nameof(RoundManager_LoadNewLevel_Scrap_Prefix)), null);
            TryPatch(harmony, nameof(Configuration.EnableAllMonstersOnAllMoons), Configuration.EnableAllMonstersOnAllMoons.Value, loadNewLevel, Fix(nameof(RoundManager_LoadNewLevel_Monsters_Prefix)), null);
            TryPatch(harmony, nameof(Configuration.KeepLockerItemsOnTeamWipe), Configuration.KeepLockerItemsOnTeamWipe.Value, AccessTools.Method(typeof(RoundManager), "DespawnPropsAtEndOfRound"),
                Fix(nameof(RoundManager_DespawnProps_Prefix)), Fix(nameof(RoundManager_DespawnProps_Postfix)));
            TryPatch(harmony, nameof(Configuration.HealToFullInOrbit), Configuration.HealToFullInOrbit.Value, AccessTools.Method(typeof(StartOfRound), "SetShipReadyToLand"),
                null, Fix(nameof(StartOfRound_SetShipReadyToLand_Postfix)));
        }

        /// <summary>
        /// A priority of -1 leaves Harmony's default ordering, and only the price pair passes First
        /// and Last.
        /// </summary>
        private static HarmonyMethod Fix(string name, int priority = -1) => new HarmonyMethod(AccessTools.Method(typeof(ModpackFixes), name), priority);

        /// <summary>
        /// A null prefix or postfix is simply not installed, so one call can add either side alone
        /// or both.
        /// </summary>
        private static void TryPatch(Harmony harmony, string fix, bool enabled, MethodInfo target, HarmonyMethod? prefix, HarmonyMethod? postfix)
        {
            if (!enabled)
            {
                // Log? lets this run before the plug-in's logger is set.
                Plugin.Log?.LogInfo($"[ModpackFixes] {fix} is turned off; not applied.");
                return;
            }

            try
            {
                harmony.Patch(target, prefix, postfix);
                Plugin.Log?.LogInfo($"[ModpackFixes] Applied {fix} to {target.DeclaringType.Name}.{target.Name}.");
            }
            catch (Exception ex)
            {
                // The exception is caught here, so a failing fix does not stop the fixes after it
                // from being tried.
                Plugin.Log?.LogError($"[ModpackFixes] Could not apply {fix}: {ex}");
            }
        }

        /// <summary>Every noun of the terminal's "route" keyword whose route node is set.</summary>
        private static IEnumerable<CompatibleNoun> RouteNouns(Terminal terminal)
        {
            // A terminal without nodes or keywords yields no routes instead of throwing.
            if (terminal == null || terminal.terminalNodes == null || terminal.terminalNodes.allKeywords == null)
            {
                return Enumerable.Empty<CompatibleNoun>();
            }
            // Only keywords whose word is exactly "route" count. Null nouns and nouns without a
            // result node are dropped.
            return terminal.terminalNodes.allKeywords
                .Where(k => k != null && k.word == "route" && k.compatibleNouns != null)
                .SelectMany(k => k.compatibleNouns)
                .Where(n => n != null && n.result != null);
        }

        /// <summary>
        /// Returns null when the node has no options or none uses that word.
        /// </summary>
        private static CompatibleNoun? Option(TerminalNode node, string word) =>
            node.terminalOptions?.FirstOrDefault(o => o != null && o.noun != null && o.noun.word == word);

        public static void Terminal_Start_FixRoutes_Postfix(Terminal __instance)
        {
            try
            {
                int repaired = 0;
                foreach (CompatibleNoun route in RouteNouns(__instance))
                {
                    CompatibleNoun? confirm = Option(route.result, "confirm");
                    CompatibleNoun? deny = Option(route.result, "deny");
                    // Inverted: confirming goes nowhere and denying buys the trip.
                    if (confirm?.result != null && deny?.result != null && confirm.result.buyRerouteToMoon < 0 && deny.result.buyRerouteToMoon >= 0)
                    {
                        (confirm.result, deny.result) = (deny.result, confirm.result);
                        repaired++;
                    }
                }
                Plugin.Log?.LogInfo($"[ModpackFixes] Repaired {repaired} terminal route(s) with inverted confirm/deny.");
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[ModpackFixes] Error repairing terminal routes: {ex}");
            }
        }

        public static void Terminal_Start_RecordPrices_Prefix(Terminal __instance)
        {
            try
            {
                // Clear drops nodes recorded from an earlier Start, so a later terminal restores
                // only its own routes.
                naturalPrices.Clear();
                foreach (CompatibleNoun route in RouteNouns(__instance))
                {
                    // A node reached from several routes is written again with the same cost, so
                    // it is stored once.
                    naturalPrices[route.result] = route.result.itemCost;
                    // Options or option results that are missing are skipped.
                    foreach (CompatibleNoun option in (route.result.terminalOptions ?? new CompatibleNoun[0]).Where(o => o?.result != null))
                    {
                        naturalPrices[option.result] = option.result.itemCost;
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[ModpackFixes] Error recording moon prices: {ex}");
            }
        }

        /// <summary>
        /// Priority.Last makes this run after all other Start postfixes.
        /// </summary>
        public static void Terminal_Start_RestorePrices_Postfix()
        {
            int restored = 0;
            foreach (KeyValuePair<TerminalNode, int> price in naturalPrices)
            {
                // Only changed costs are rewritten and counted. For example, the priced route
                // recorded 550, set to 0 by a free-moons postfix, is put back to 550 and counted
                // once.
                if (price.Key.itemCost != price.Value)
                {
                    price.Key.itemCost = price.Value;
                    restored++;
                }
            }
            Plugin.Log?.LogInfo($"[ModpackFixes] Restored {restored} natural moon price(s).");
        }

        public static void RoundManager_LoadNewLevel_Scrap_Prefix(SelectableLevel newLevel)
        {
            try
            {
                // Without StartOfRound there is no list of moons to draw from, so the moon is left
                // as it is.
                if (newLevel == null || StartOfRound.Instance == null) return;
                // The new level's own list is among the sources. The l? operator gives a null for
                // each missing level, and AddMissing then skips it.
                int added = AddMissing(newLevel.spawnableScrap, StartOfRound.Instance.levels.Select(l => l?.spawnableScrap),
                    e => e.spawnableItem, e => e.rarity, IsValidFloorScrap, (item, rarity) => new SpawnableItemWithRarity { spawnableItem = item, rarity = rarity });
                Plugin.Log?.LogInfo($"[ModpackFixes] {newLevel.PlanetName}: added {added} scrap item(s) from other moons.");
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[ModpackFixes] Error widening the scrap pool: {ex}");
            }
        }

        public static void RoundManager_LoadNewLevel_Monsters_Prefix(SelectableLevel newLevel)
        {
            try
            {
                // Without StartOfRound there is no list of moons to draw from, so the moon is left
                // as it is.
                if (newLevel == null || StartOfRound.Instance == null) return;
                SelectableLevel[] levels = StartOfRound.Instance.levels;
                // The three pools are merged separately, so an outside monster is never added to
                // the inside list.
                int added = AddMissingEnemies(newLevel.Enemies, levels.Select(l => l?.Enemies))
                    + AddMissingEnemies(newLevel.OutsideEnemies, levels.Select(l => l?.OutsideEnemies))
                    + AddMissingEnemies(newLevel.DaytimeEnemies, levels.Select(l => l?.DaytimeEnemies));
                Plugin.Log?.LogInfo($"[ModpackFixes] {newLevel.PlanetName}: added {added} monster(s) from other moons.");
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[ModpackFixes] Error widening the monster pools: {ex}");
            }
        }

        /// <summary>Drops the null spawn position types; scrap with at least one left is valid floor scrap.</summary>
        private static bool IsValidFloorScrap(Item item)
        {
            // Items not marked as scrap, or with no group list, are never added.
            if (!item.isScrap || item.spawnPositionTypes == null) return false;
            // The nulls are removed from the Item itself. Since moons share the same Item objects,
            // the list stays cleaned everywhere.
            item.spawnPositionTypes.RemoveAll(group => group == null);
            return item.spawnPositionTypes.Count > 0;
        }

        /// <summary>
        /// Every monster type is accepted as a key.
        /// </summary>
        private static int AddMissingEnemies(List<SpawnableEnemyWithRarity> target, IEnumerable<List<SpawnableEnemyWithRarity>> sources) =>
            AddMissing(target, sources, e => e.enemyType, e => e.rarity, enemy => true, (enemy, rarity) => new SpawnableEnemyWithRarity { enemyType = enemy, rarity = rarity });

        /// <summary>
        /// Adds to target each valid key of the source lists that it lacks, with the highest rarity
        /// that key has in any of them. Returns how many were added.
        /// </summary>
        private static int AddMissing<T, TKey>(List<T> target, IEnumerable<List<T>?> sources, Func<T, TKey> keyOf, Func<T, int> rarityOf,
            Func<TKey, bool> isValid, Func<TKey, int, T> create) where T : class where TKey : class
        {
            // A null target list means nothing can be added, so the count is 0.
            if (target == null) return 0;
            Dictionary<TKey, int> best = new Dictionary<TKey, int>();
            // Null source lists are skipped before flattening, and null entries are skipped just
            // below.
            foreach (T entry in sources.Where(list => list != null).SelectMany(list => list!))
            {
                TKey? key = entry == null ? null : keyOf(entry);
                if (key == null || !isValid(key)) continue;
                // For a repeated key, the highest rarity is kept: Bolt seen at 20 and then 50
                // stores 50.
                best[key] = best.TryGetValue(key, out int rarity) ? Math.Max(rarity, rarityOf(entry!)) : rarityOf(entry!);
            }

            int added = 0;
            foreach (KeyValuePair<TKey, int> pair in best)
            {
                // Keys are compared by reference because TKey is a class. An entry the target
                // already has keeps its own rarity, even a lower one.
                if (!target.Exists(e => e != null && keyOf(e) == pair.Key))
                {
                    target.Add(create(pair.Key, pair.Value));
                    added++;
                }
            }
            return added;
        }

        /// <summary>On a team wipe, locker items are hidden from the despawn, which sees active objects only.</summary>
        public static void RoundManager_DespawnProps_Prefix()
        {
            // Clearing first means a normal round, which returns early, leaves nothing for the
            // postfix to re-enable.
            hiddenLockerItems.Clear();
            try
            {
                // Only a team wipe hides items, and on other round ends the despawn runs
                // unchanged.
                if (StartOfRound.Instance == null || !StartOfRound.Instance.allPlayersDead) return;
                foreach (GrabbableObject item in UnityEngine.Object.FindObjectsOfType<GrabbableObject>())
                {
                    if (IsInLocker(item.transform))
                    {
                        // Deactivating the item keeps it out of the despawn. It is recorded so the
                        // postfix can switch it back on.
                        item.gameObject.SetActive(false);
                        hiddenLockerItems.Add(item);
                    }
                }
                Plugin.Log?.LogInfo($"[ModpackFixes] Team wipe: kept {hiddenLockerItems.Count} item(s) in the storage locker.");
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[ModpackFixes] Error protecting locker items: {ex}");
            }
        }

        public static void RoundManager_DespawnProps_Postfix()
        {
            foreach (GrabbableObject item in hiddenLockerItems)
            {
                // Unity's null check skips items destroyed while they were hidden.
                if (item != null) item.gameObject.SetActive(true);
            }
            hiddenLockerItems.Clear();
        }

        private static bool IsInLocker(Transform transform)
        {
            // The walk checks the object itself, then each parent up to the root, matching the
            // exact name "StorageCloset".
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (t.name == "StorageCloset") return true;
            }
            return false;
        }

        public static void StartOfRound_SetShipReadyToLand_Postfix()
        {
            try
            {
                if (StartOfRound.Instance == null || StartOfRound.Instance.allPlayerScripts == null) return;
                int healed = 0;
                foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
                {
                    // Missing, uncontrolled and dead players are left as they are.
                    if (player == null || !player.isPlayerControlled || player.isPlayerDead) continue;
                    player.health = 100;
                    player.criticallyInjured = false;
                    player.bleedingHeavily = false;
                    healed++;
                }
                if (HUDManager.Instance != null)
                {
                    // The HUD is set to 100 even when no player was healed.
                    HUDManager.Instance.UpdateHealthUI(100, false);
                }
                Plugin.Log?.LogInfo($"[ModpackFixes] Back in orbit: healed {healed} player(s) to full.");
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[ModpackFixes] Error healing players in orbit: {ex}");
            }
        }
    }
}
