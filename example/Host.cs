// The host's part, which BepInEx and the game play for real: loading the plug-in, a small scene of
// the game and its frames.
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Holds the objects BuildScene creates so that Program can read and change them later. BuildScene
/// sets every field.
/// </summary>
public class Scene
{
    public RoundManager Round;
    public StartOfRound StartOfRound;
    public HUDManager Hud;
    public PlayerControllerB Player;
    public Terminal Terminal;
    public SelectableLevel BigMoon, SmallMoon, EmptyMoon;
    public BoxCollider NegativeCollider;
    public EntranceTeleport MainEntrance, FireExit;
    public InteractTrigger Ladder;
    public GrabbableObject LockerItem, FloorItem;
    public TerminalNode InvertedRoute, PricedRoute;
}

public static class Host
{
    /// <summary>
    /// Set on the first LoadPlugin call and kept for later calls.
    /// </summary>
    private static UnityLogSource unityLogSource;

    /// <summary>As BepInEx's chainloader: the plug-in class is found by its attribute and added to a manager object.</summary>
    public static BaseUnityPlugin LoadPlugin(Assembly pluginAssembly)
    {
        // ??= creates the UnityLogSource only once, however often LoadPlugin is called.
        unityLogSource ??= new UnityLogSource();
        // First throws InvalidOperationException when no type carries BepInPlugin. When several
        // types do, the first one GetTypes returns is used.
        System.Type pluginType = pluginAssembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
        // AddComponent with a Type returns a Component, so the result is cast back to
        // BaseUnityPlugin.
        return (BaseUnityPlugin)new GameObject("BepInEx_Manager").AddComponent(pluginType);
    }

    /// <summary>
    /// Makes a GameObject at a world position, optionally under a parent, and returns its T.
    /// GetComponent comes first because some components already exist on every GameObject:
    /// Add&lt;Transform&gt; returns the object's own transform rather than adding a second one.
    /// </summary>
    private static T Add<T>(string name, Vector3 position, Transform parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        // A null parent leaves the object at the scene root.
        go.transform.SetParent(parent);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// Null groups passed here stay in spawnPositionTypes as null entries. Vase and Relic below are
    /// built this way so that IsValidFloorScrap has nulls to strip.
    /// </summary>
    private static Item Scrap(string name, params ItemGroup[] groups) => new Item { itemName = name, isScrap = true, spawnPositionTypes = groups.ToList() };
    private static SpawnableItemWithRarity Spawn(Item item, int rarity) => new SpawnableItemWithRarity { spawnableItem = item, rarity = rarity };
    private static SpawnableEnemyWithRarity Spawn(string enemy, int rarity) => new SpawnableEnemyWithRarity { enemyType = Enemy(enemy), rarity = rarity };
    private static readonly System.Collections.Generic.Dictionary<string, EnemyType> enemies = new();
    /// <summary>
    /// Each name maps to one cached EnemyType, so "Crawler" on two moons is the same object.
    /// AddMissing compares enemy keys by reference, so without the cache it would treat them as two
    /// monsters.
    /// </summary>
    private static EnemyType Enemy(string name) => enemies.TryGetValue(name, out EnemyType e) ? e : enemies[name] = new EnemyType { enemyName = name };

    private static CompatibleNoun Noun(string word, TerminalNode result) => new CompatibleNoun { noun = new TerminalKeyword { word = word }, result = result };
    /// <summary>
    /// Options are built in the order confirm then deny, so index 0 is confirm. FreeMoons relies on
    /// that index.
    /// </summary>
    private static TerminalNode Route(int cost, TerminalNode confirm, TerminalNode deny) =>
        new TerminalNode { itemCost = cost, terminalOptions = new[] { Noun("confirm", confirm), Noun("deny", deny) } };

    /// <summary>
    /// Three moons, a generated floor holding a collider of negative size, a ground, a main entrance
    /// 40 m ahead of the local player and a fire exit 25 m away, a ladder, the ship's terminal and
    /// its storage locker, and then the first moon is loaded.
    /// </summary>
    public static Scene BuildScene()
    {
        Scene s = new Scene();
        ItemGroup floor = new ItemGroup { itemSpawnTypeName = "GeneralItemClass" };
        // Vase keeps one real group once its null is removed. Relic has only nulls, so it ends
        // with none and is not valid floor scrap.
        Item bolt = Scrap("Bolt", floor), gear = Scrap("Gear", floor), vase = Scrap("Vase", null, floor), relic = Scrap("Relic", null, null);
        // Program prints this 2 times the round's 1.5 as the asked-for map size of 3.
        s.BigMoon = new SelectableLevel { PlanetName = "Big Moon", factorySizeMultiplier = 2f };
        // Bolt has rarity 20 here and 50 on Small Moon. When pools are merged, the higher value,
        // 50, is the one carried to other moons.
        s.BigMoon.spawnableScrap.AddRange(new[] { Spawn(bolt, 20), Spawn(gear, 20), Spawn(relic, 30) });
        s.BigMoon.Enemies.Add(Spawn("Crawler", 30));
        s.BigMoon.OutsideEnemies.Add(Spawn("Giant", 10));
        s.BigMoon.DaytimeEnemies.Add(Spawn("Bee", 5));
        s.SmallMoon = new SelectableLevel { PlanetName = "Small Moon", factorySizeMultiplier = 0.5f };
        s.SmallMoon.spawnableScrap.AddRange(new[] { Spawn(bolt, 50), Spawn(vase, 15) });
        s.SmallMoon.Enemies.AddRange(new[] { Spawn("Crawler", 10), Spawn("Spider", 40) });
        // Empty Moon has no scrap and no monsters of its own, so anything it spawns must come from
        // the other moons' lists.
        s.EmptyMoon = new SelectableLevel { PlanetName = "Empty Moon" };

        Transform systems = new GameObject("Systems").transform;
        Transform generation = Add<Transform>("LevelGeneration", Vector3.zero, systems);
        Transform root = Add<Transform>("LevelGenerationRoot", Vector3.zero, generation);
        // Nested under Systems/LevelGeneration/LevelGenerationRoot, like a tile of a generated
        // floor.
        s.NegativeCollider = Add<BoxCollider>("Tile", new Vector3(0f, -30f, 0f), root);
        s.NegativeCollider.size = new Vector3(-2f, 1f, -3f);
        // The tile is inactive, so its negative size has to be found on an object that is switched
        // off.
        s.NegativeCollider.gameObject.SetActive(false);

        // A 1 m thick box centred at y = -0.5, whose top face lies at y = 0, under the entrances
        // and the player.
        Add<BoxCollider>("Ground", new Vector3(0f, -0.5f, 0f)).size = new Vector3(200f, 1f, 200f);

        s.MainEntrance = Add<EntranceTeleport>("EntranceTeleportA", new Vector3(0f, 0f, 40f));
        s.MainEntrance.isEntranceToBuilding = true;
        // The main entrance uses its own transform as its entrance point.
        s.MainEntrance.entrancePoint = s.MainEntrance.transform;
        // The fire exit's entrance point is missing, as on some modded moons.
        s.FireExit = Add<EntranceTeleport>("EntranceTeleportB", new Vector3(25f, 0f, 0f));
        s.FireExit.isEntranceToBuilding = true;
        s.FireExit.entranceId = 1;
        // Placed far from both doors, so GetNearEntrance has to look past the fire exit, which has
        // no entrance point.
        Add<SpikeRoofTrap>("SpikeRoofTrap", new Vector3(-50f, 0f, -50f));
        // No camera is assigned, so calling LateUpdate reaches the missing camera.
        Add<ManualCameraRenderer>("MapCamera", Vector3.zero);

        // The ladder stands 1 m in front of the spot Program later moves the player to, (-10, 0,
        // 0).
        s.Ladder = Add<InteractTrigger>("Ladder", new Vector3(-10f, 0f, 1f));
        s.Ladder.hoverTip = "Climb : [E]";
        s.Ladder.holdInteraction = true;
        BoxCollider ladderBox = s.Ladder.gameObject.AddComponent<BoxCollider>();
        ladderBox.isTrigger = true;
        ladderBox.center = new Vector3(0f, 2f, 0f);
        // With its centre 2 m up and a height of 4 m, the trigger spans y = 0 to 4 around the
        // ladder.
        ladderBox.size = new Vector3(1f, 4f, 0.3f);

        s.Hud = Add<HUDManager>("HUD", Vector3.zero);
        // The container must exist before the player, because the player's cursorTip text is
        // attached to it.
        s.Hud.HUDContainer = new GameObject("HUDContainer");
        s.Player = Add<PlayerControllerB>("Player", Vector3.zero);
        // HealToFullInOrbit skips players that are not player-controlled, so this flag decides
        // whether the player is healed.
        s.Player.IsOwner = s.Player.isPlayerControlled = true;
        s.Player.thisPlayerBody = s.Player.transform;
        s.Player.thisController = s.Player.gameObject.AddComponent<CharacterController>();
        s.Player.cursorTip = s.Hud.HUDContainer.AddComponent<TextMeshProUGUI>();
        // The QuitTerminal finalizer clears inTerminalMenu on this local player.
        Add<GameNetworkManager>("GameNetworkManager", Vector3.zero).localPlayerController = s.Player;

        s.StartOfRound = Add<StartOfRound>("StartOfRound", Vector3.zero);
        // The scrap and monster prefixes read this array as the pool of every moon. The index of
        // each level matches the numbers passed to LoadNewLevel.
        s.StartOfRound.levels = new[] { s.BigMoon, s.SmallMoon, s.EmptyMoon };
        s.StartOfRound.allPlayerScripts = new[] { s.Player };

        Transform closet = new GameObject("StorageCloset").transform;
        // Only this item sits under a StorageCloset, so IsInLocker matches it and not FloorItem.
        s.LockerItem = Add<GrabbableObject>("Locker Bolt", Vector3.zero, closet);
        s.FloorItem = Add<GrabbableObject>("Floor Gear", Vector3.zero);
        s.LockerItem.itemProperties = bolt;
        s.FloorItem.itemProperties = gear;
        s.LockerItem.isInShipRoom = s.FloorItem.isInShipRoom = true;

        // One cancel node serves as the deny of the priced route and the confirm of the inverted
        // route.
        TerminalNode cancel = new TerminalNode();
        s.PricedRoute = Route(550, new TerminalNode { buyRerouteToMoon = 1, itemCost = 550 }, cancel);
        // The inverted route has confirm and deny swapped: its deny option holds the node that
        // reroutes to moon 2.
        s.InvertedRoute = Route(300, cancel, new TerminalNode { buyRerouteToMoon = 2, itemCost = 300 });
        s.Terminal = Add<Terminal>("Terminal", Vector3.zero);
        s.Terminal.terminalNodes = new TerminalNodesList();
        // Both routes are nouns of a single "route" keyword, which is where RouteNouns looks.
        s.Terminal.terminalNodes.allKeywords.Add(new TerminalKeyword { word = "route", compatibleNouns = new[] { Noun("small", s.PricedRoute), Noun("empty", s.InvertedRoute) } });
        // Start runs only after the keyword list is filled, so the Start patches see both routes.
        s.Terminal.Start();

        // RoundManager is created after StartOfRound, so the LoadNewLevel prefixes find
        // StartOfRound.Instance with its levels set.
        s.Round = Add<RoundManager>("RoundManager", Vector3.zero);
        s.Round.mapSizeMultiplier = 1.5f;
        s.Round.LoadNewLevel(1, s.BigMoon);
        return s;
    }

    /// <summary>One frame of the game: the local player's and the HUD's Update; this frame's presses end with it.</summary>
    public static void Frame(Scene s, int frames = 1)
    {
        for (int i = 0; i < frames; i++)
        {
            // A fixed 1/60 s step makes 60 frames exactly one second of game time.
            Time.deltaTime = 1f / 60f;
            Time.time += Time.deltaTime;
            s.Player.Update();
            s.Hud.Update();
            // The presses are cleared after both Updates, so a press set before Frame counts for
            // one frame only.
            Keyboard.current.spaceKey.wasPressedThisFrame = false;
            s.Player.playerActions.Movement.Jump.triggered = false;
        }
    }
}

/// <summary>Patches that other add-ons of a modpack put on the game.</summary>
public static class OtherAddOns
{
    /// <summary>A free-moons add-on's Start patch: every route and its confirm node cost nothing.</summary>
    public static void FreeMoons(Terminal __instance)
    {
        // Every noun of every keyword is zeroed, not only route nouns.
        foreach (CompatibleNoun route in __instance.terminalNodes.allKeywords.SelectMany(k => k.compatibleNouns))
        {
            route.result.itemCost = 0;
            // Option 0 is assumed to be confirm. On a route whose options are swapped, this zeroes
            // the cancel node instead.
            route.result.terminalOptions[0].result.itemCost = 0;
        }
    }

    /// <summary>A prefix that breaks the method it patches.</summary>
    public static void Broken() => throw new System.InvalidOperationException("broken by another add-on");
}
