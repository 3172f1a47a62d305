// Plays the game's side: loads the plug-in as BepInEx would, with two other add-ons of a modpack
// beside it, builds a small scene and prints what each job of the plug-in did. The settings come
// from BepInEx/config/com.veltabex.dungeonsizelimiter.cfg under the working folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using DungeonSizeLimiter;
using DungeonSizeLimiter.Radar;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Each numbered section drives one job of the plug-in and prints its result. Later sections depend
/// on the state left by earlier ones, such as the scene and the settings.
/// </summary>
static class Program
{
    /// <summary>
    /// Results are prefixed with "=&gt; " to set them apart from the section headers.
    /// </summary>
    static void Show(string what) => Console.WriteLine("=> " + what);

    static void Main()
    {
        Console.WriteLine("== 1. load");
        // The plug-in checks Chainloader.PluginInfos for wider-ship add-ons, so this entry is
        // added before loading. Otherwise those guards would be skipped.
        Chainloader.PluginInfos["mborsh.WiderShipMod"] = new PluginInfo();
        // The plug-in loads before the other add-ons patch, as it would in a real modpack.
        Host.LoadPlugin(typeof(Plugin).Assembly);
        Harmony addOns = new Harmony("example.addons");
        // The free-moons postfix goes on the same Terminal.Start that the plug-in patches. This
        // lets the price restore be tested against it.
        addOns.Patch(AccessTools.Method(typeof(Terminal), "Start"), postfix: new HarmonyMethod(typeof(OtherAddOns), nameof(OtherAddOns.FreeMoons)));
        // A throwing prefix makes QuitTerminal fail before its body runs, which is the failure
        // section 11 exercises.
        addOns.Patch(AccessTools.Method(typeof(Terminal), "QuitTerminal"), prefix: new HarmonyMethod(typeof(OtherAddOns), nameof(OtherAddOns.Broken)));
        string cfg = Path.Combine("BepInEx", "config", Plugin.PLUGIN_GUID + ".cfg");
        // A setting is counted as any line containing " = ", so comment lines without one are not
        // counted.
        Show($"{Path.GetFullPath(cfg)} holds {File.ReadAllLines(cfg).Count(l => l.Contains(" = "))} settings");
        Show($"Unity's log handler is now {Debug.unityLogger.logHandler.GetType().Name}; {Plugin.HarmonyInstance.GetPatchedMethods().Count()} methods patched; radar renderer {(PulseTrailRenderer.Instance != null ? "created" : "not created")}");

        Console.WriteLine("== 2. dungeon size clamp");
        Scene s = Host.BuildScene();
        Show($"{s.BigMoon.PlanetName}: {s.BigMoon.factorySizeMultiplier:F2} x 1.50 -> mapSizeMultiplier {s.Round.mapSizeMultiplier:F3}, DunGen LengthMultiplier {s.Round.dungeonGenerator.LengthMultiplier:F2}");
        // The multiplier is set straight on the generator, bypassing LoadNewLevel, before Generate
        // is called.
        s.Round.dungeonGenerator.LengthMultiplier = 4f;
        s.Round.dungeonGenerator.Generate();
        Show($"DunGen asked for 4.00 directly: LengthMultiplier {s.Round.dungeonGenerator.LengthMultiplier:F2}");

        Console.WriteLine("== 3. startup type cache");
        Type[] first = AccessTools.GetTypesFromAssembly(typeof(Plugin).Assembly);
        // ReferenceEquals is true only when the second call hands back the very same array, which
        // is what shows the answer came from a cache.
        Show($"{first.Length} types; second call answered from the cache: {ReferenceEquals(first, AccessTools.GetTypesFromAssembly(typeof(Plugin).Assembly))}");

        Console.WriteLine("== 4. vanilla NRE guards");
        // LateUpdate runs on the map camera created without a camera.
        UnityEngine.Object.FindObjectOfType<ManualCameraRenderer>().LateUpdate();
        Show($"ManualCameraRenderer.LateUpdate with no camera returned; SpikeRoofTrap.GetNearEntrance past a door without entrance point: {UnityEngine.Object.FindObjectOfType<SpikeRoofTrap>().GetNearEntrance()}");

        Console.WriteLine("== 5. console spam filter (only the last of three messages shows)");
        // This message enters Unity's log callbacks directly, not through Debug.
        Application.CallLogCallback("BoxCollider does not support negative scale or size.", "", LogType.Warning);
        Debug.LogWarning("The referenced script (Unknown) on this Behaviour is missing!");
        Debug.LogError("A real error from the game");

        Console.WriteLine("== 6. collider sanitizer");
        Show($"inactive tile's BoxCollider size is now {s.NegativeCollider.size}");

        Console.WriteLine("== 7. entrance radar");
        // The player is turned to face +z, where the main entrance stands 40 m ahead.
        s.Player.transform.rotation = Quaternion.LookRotation(Vector3.forward);
        Scan(s);
        // Traverse reads the HUD's non-public nodesOnScreen list.
        Show($"scan node on the HUD: {Traverse.Create(s.Hud).Field("nodesOnScreen").GetValue<List<ScanNodeProperties>>().Contains(EntranceManager.ActiveScanNode)}");
        // Sixty frames at 1/60 s each is one second. Three calls of 60, 60 and 30 frames follow
        // the two frames Scan already ran.
        Host.Frame(s, 60);
        Show($"1 s later: toast alpha {Toast().alpha:F2}, beacon light {GameObject.Find("GuidedCompany_EntranceBeacon").GetComponent<Light>().intensity:F2}");
        Host.Frame(s, 60);
        Show($"2 s later: light {GameObject.Find("GuidedCompany_EntranceBeacon").GetComponent<Light>().intensity:F2} (fading)");
        Host.Frame(s, 30);
        Show($"after PulseDuration: pulsing {PulseTrailRenderer.Instance.IsPulsing}, toast alpha {Toast().alpha:F2}");
        Scan(s);
        // The player is marked inside the facility for a single frame, partway through a new
        // pulse.
        s.Player.isInsideFactory = true;
        Host.Frame(s);
        Show($"entering the facility mid-pulse: pulsing {PulseTrailRenderer.Instance.IsPulsing}");
        s.Player.isInsideFactory = false;
        // The TargetMode setting is saved here and restored after the scan, so later sections run
        // with the configured value.
        string targetMode = Configuration.TargetMode.Value;
        Configuration.TargetMode.Value = "NearestEntrance";
        Host.Frame(s, 60);
        Scan(s);
        Host.Frame(s, 10);
        Show($"with TargetMode=NearestEntrance the toast still reads: {ToastBody().text}");
        Configuration.TargetMode.Value = targetMode;
        // The main entrance moves to 20 m and the round multiplier drops to 1. Small Moon's 0.5
        // then asks for a map size of 0.5.
        s.MainEntrance.transform.position = new Vector3(0f, 0f, 20f);
        s.Round.mapSizeMultiplier = 1f;
        s.Round.LoadNewLevel(2, s.SmallMoon);
        Show($"{s.SmallMoon.PlanetName}: {s.SmallMoon.factorySizeMultiplier:F2} x 1.00 raised -> mapSizeMultiplier {s.Round.mapSizeMultiplier:F2}; its main entrance is 20 m ahead");
        Host.Frame(s, 60);
        Scan(s);

        Console.WriteLine("== 8./9. ladders");
        // The player stands 1 m in front of the ladder, facing +z toward it.
        s.Player.transform.position = new Vector3(-10f, 0f, 0f);
        // Holding a two-handed item normally blocks ladders.
        s.Player.twoHanded = true;
        Host.Frame(s);
        Show($"facing the ladder with a two-handed item, the cursor reads '{s.Player.cursorTip.text}'");
        s.Player.Interact_performed();
        Show($"one press of E: climbing {s.Player.isClimbingLadder}");
        // Space is pressed for exactly one frame, because Frame clears it afterwards.
        Keyboard.current.spaceKey.wasPressedThisFrame = true;
        Host.Frame(s);
        Show($"Space: climbing {s.Player.isClimbingLadder}, pushed back and up to {s.Player.transform.position}");
        // W is held for 60 frames, one second of walking into the ladder, and then released.
        Keyboard.current.wKey.isPressed = true;
        Host.Frame(s, 60);
        Keyboard.current.wKey.isPressed = false;
        Show($"walking into the ladder: climbing {s.Player.isClimbingLadder}");

        Console.WriteLine("== 10. modpack fixes");
        Show($"route with inverted confirm/deny: confirm now reroutes to moon {s.InvertedRoute.terminalOptions[0].result.buyRerouteToMoon}");
        Show($"route price after a free-moons add-on set it to 0: {s.PricedRoute.itemCost}, confirm {s.PricedRoute.terminalOptions[0].result.itemCost}; inverted route {s.InvertedRoute.itemCost}, confirm {s.InvertedRoute.terminalOptions[0].result.itemCost}");
        // Loading Empty Moon triggers the scrap and monster prefixes when those fixes are on. Bolt
        // comes out at max(20, 50) = 50, Gear at 20 and Vase at 15. Relic is left out because it
        // has no spawn group. Inside monsters come out as Crawler max(30, 10) = 30 and Spider 40,
        // outside as Giant 10, daytime as Bee 5.
        s.Round.LoadNewLevel(3, s.EmptyMoon);
        Show($"{s.EmptyMoon.PlanetName} scrap: {string.Join(", ", s.EmptyMoon.spawnableScrap.Select(e => $"{e.spawnableItem.itemName} {e.rarity}"))}");
        Show($"{s.EmptyMoon.PlanetName} monsters: inside {Names(s.EmptyMoon.Enemies)}; outside {Names(s.EmptyMoon.OutsideEnemies)}; daytime {Names(s.EmptyMoon.DaytimeEnemies)}");
        // The locker prefix acts only when every player is dead.
        s.StartOfRound.allPlayersDead = true;
        s.Round.DespawnPropsAtEndOfRound(false);
        // Unity's overloaded != treats a destroyed object as null, so this shows whether each item
        // survived the despawn.
        Show($"team wipe: locker item kept {s.LockerItem != null}, ship floor item kept {s.FloorItem != null}");
        s.Player.health = 20;
        s.Player.criticallyInjured = true;
        // The player starts at 20 health and critically injured, so a heal to full is visible.
        s.StartOfRound.SetShipReadyToLand();
        Show($"back in orbit: health {s.Player.health}, critically injured {s.Player.criticallyInjured}, HUD shows {s.Hud.healthShown}");

        Console.WriteLine("== 11. wider ship compatibility");
        // Both flags are set, so it shows whether the finalizer clears them after the broken
        // prefix throws.
        s.Terminal.terminalInUse = s.Player.inTerminalMenu = true;
        s.Terminal.QuitTerminal();
        Show($"QuitTerminal broken by another add-on: terminal in use {s.Terminal.terminalInUse}, player in terminal {s.Player.inTerminalMenu}");
        // With no current level, generating a floor raises a NullReferenceException.
        s.Round.currentLevel = null;
        s.Round.GenerateNewFloor();
        Show("GenerateNewFloor with no level loaded: the NullReferenceException was swallowed");
    }

    /// <summary>
    /// Presses the scan, runs two frames, then prints the trail's last point, the beacon and the
    /// toast text.
    /// </summary>
    static void Scan(Scene s)
    {
        s.Hud.PingScan_performed();
        Host.Frame(s, 2);
        // positionCount - 1 is the last point of the trail. This expects the trail to have at
        // least one point.
        LineRenderer trail = PulseTrailRenderer.Instance.GetComponent<LineRenderer>();
        GameObject beacon = GameObject.Find("GuidedCompany_EntranceBeacon");
        Show($"scan: trail of {trail.positionCount} points ending at {trail.GetPosition(trail.positionCount - 1)}, beacon at {beacon.transform.position}, light {beacon.GetComponent<Light>().intensity:F2}, toast '{ToastBody().text}'");
    }

    /// <summary>
    /// GameObject.Find finds only active objects by name, so the toast must exist and be active
    /// when this is called.
    /// </summary>
    static CanvasGroup Toast() => GameObject.Find("GuidedCompany_BottomRightToast").GetComponent<CanvasGroup>();
    static TextMeshProUGUI ToastBody() => GameObject.Find("ToastBody").GetComponent<TextMeshProUGUI>();
    /// <summary>
    /// Lists each monster as its name followed by its rarity.
    /// </summary>
    static string Names(List<SpawnableEnemyWithRarity> list) => string.Join(", ", list.Select(e => $"{e.enemyType.enemyName} {e.rarity}"));
}
