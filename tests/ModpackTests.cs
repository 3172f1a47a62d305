/*
 * Runs each modpack fix with its setting on and off. The tests compare terminal routes, moon
 * prices, scrap and monster pools, what survives a team wipe, and healing in orbit.
 */
using System;
using System.Linq;
using GameNetcodeStuff;
using HarmonyLib;
using Xunit;

public class ModpackTests : World
{
    /// <summary>
    /// Turning a fix off writes the key as false under both the ModpackFixes and Gameplay sections;
    /// leaving it on passes empty config text.
    /// </summary>
    private static string Off(string setting, bool on) => on ? "" : $"[ModpackFixes]\n{setting} = false\n[Gameplay]\n{setting} = false\n";

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void FixAllMoonsInTerminal_SwapsInvertedConfirmAndDeny(bool on)
    {
        Load(Off("FixAllMoonsInTerminal", on));
        // On the inverted route the fix swaps which option buys the reroute, moving 2 to option 0
        // and -1 to option 1; the priced route keeps 1.
        Assert.Equal(on ? 2 : -1, S.InvertedRoute.terminalOptions[0].result.buyRerouteToMoon);
        Assert.Equal(on ? -1 : 2, S.InvertedRoute.terminalOptions[1].result.buyRerouteToMoon);
        Assert.Equal(1, S.PricedRoute.terminalOptions[0].result.buyRerouteToMoon);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void RestoreNaturalMoonPrices_UndoesAnotherAddOnsStartPatch(bool on)
    {
        Load(Off("RestoreNaturalMoonPrices", on));
        // Another Harmony instance adds a postfix to Terminal.Start, and the scene is rebuilt so
        // that Start runs with it; the fix restores costs of 550 and 300 where the postfix leaves
        // 0.
        OtherAddOn.Patch(AccessTools.Method(typeof(Terminal), "Start"), postfix: new HarmonyMethod(typeof(OtherAddOns), nameof(OtherAddOns.FreeMoons)));
        S = Host.BuildScene();

        Assert.Equal(on ? 550 : 0, S.PricedRoute.itemCost);
        Assert.Equal(on ? 550 : 0, S.PricedRoute.terminalOptions[0].result.itemCost);
        Assert.Equal(on ? 300 : 0, S.InvertedRoute.terminalOptions[0].result.itemCost);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void EnableAllScrapOnAllMoons_AddsValidScrapAtItsHighestRarity(bool on)
    {
        Load(Off("EnableAllScrapOnAllMoons", on));
        S.Round.LoadNewLevel(3, S.EmptyMoon);

        string scrap = string.Join(", ", S.EmptyMoon.spawnableScrap.Select(e => $"{e.spawnableItem.itemName} {e.rarity}"));
        // With the fix on, the empty moon gets each valid scrap item at its highest rarity; with
        // it off, it gets none.
        Assert.Equal(on ? "Bolt 50, Gear 20, Vase 15" : "", scrap);
        Item vase = S.SmallMoon.spawnableScrap[1].spawnableItem;
        Assert.Equal(on ? 1 : 2, vase.spawnPositionTypes.Count);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void EnableAllMonstersOnAllMoons_FillsEachListFromTheSameListElsewhere(bool on)
    {
        Load(Off("EnableAllMonstersOnAllMoons", on));
        S.Round.LoadNewLevel(3, S.EmptyMoon);

        Func<System.Collections.Generic.List<SpawnableEnemyWithRarity>, string> names = list => string.Join(", ", list.Select(e => $"{e.enemyType.enemyName} {e.rarity}"));
        // Inside, outside and daytime lists are each filled only from lists of the same kind.
        Assert.Equal(on ? "Crawler 30, Spider 40" : "", names(S.EmptyMoon.Enemies));
        Assert.Equal(on ? "Giant 10" : "", names(S.EmptyMoon.OutsideEnemies));
        Assert.Equal(on ? "Bee 5" : "", names(S.EmptyMoon.DaytimeEnemies));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void KeepLockerItemsOnTeamWipe_KeepsOnlyLockerItems(bool on)
    {
        Load(Off("KeepLockerItemsOnTeamWipe", on));
        S.StartOfRound.allPlayersDead = true;
        S.Round.DespawnPropsAtEndOfRound(false);

        Assert.Equal(on, S.LockerItem != null);
        // The locker item's active state is checked only when it survives; the floor item is gone
        // either way.
        Assert.True(on ? S.LockerItem.gameObject.activeSelf : true);
        Assert.True(S.FloorItem == null);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void HealToFullInOrbit_HealsLivingPlayers(bool on)
    {
        Load(Off("HealToFullInOrbit", on));
        PlayerControllerB dead = new UnityEngine.GameObject("Dead Player").AddComponent<PlayerControllerB>();
        dead.isPlayerControlled = dead.isPlayerDead = true;
        dead.health = 0;
        S.StartOfRound.allPlayerScripts = new[] { S.Player, dead };
        S.Player.health = 20;
        S.Player.criticallyInjured = S.Player.bleedingHeavily = true;
        S.Hud.UpdateHealthUI(20, true);
        S.StartOfRound.SetShipReadyToLand();

        Assert.Equal(on ? 100 : 20, S.Player.health);
        Assert.Equal(!on, S.Player.criticallyInjured);
        Assert.Equal(!on, S.Player.bleedingHeavily);
        Assert.Equal(on ? 100 : 20, S.Hud.healthShown);
        // The dead player stays at 0 health, while the living player and the HUD go from 20 to
        // 100, and both injury flags clear, only with the fix on.
        Assert.Equal(0, dead.health);
    }
}
