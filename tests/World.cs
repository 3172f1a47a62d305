using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using DungeonSizeLimiter;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// Harmony patches and the stand-ins' statics are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test loads the plug-in afresh, as the host does, into a new scene.</summary>
public abstract class World
{
    private static readonly ILogHandler unityHandler = Debug.unityLogger.logHandler;
    protected static readonly string CfgPath = Path.Combine("BepInEx", "config", Plugin.PLUGIN_GUID + ".cfg");
    protected readonly StringWriter Log = new StringWriter();
    protected readonly Harmony OtherAddOn = new Harmony("tests.other-add-on");
    protected Scene S;

    static World() => Environment.CurrentDirectory = Directory.CreateTempSubdirectory("dsl-tests").FullName;

    /// <summary>Loads with the given lines in the cfg file, and the given add-ons in the chainloader.</summary>
    protected Scene Load(string cfg = "", params string[] addOns)
    {
        Plugin.HarmonyInstance?.UnpatchAll(Plugin.PLUGIN_GUID);
        OtherAddOn.UnpatchAll(OtherAddOn.Id);
        foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>()) UnityEngine.Object.Destroy(go);
        Debug.unityLogger.logHandler = unityHandler;
        Keyboard.current = new Keyboard();
        Chainloader.PluginInfos.Clear();
        foreach (string addOn in addOns) Chainloader.PluginInfos[addOn] = new PluginInfo();
        Time.time += 5f;
        Directory.CreateDirectory(Path.GetDirectoryName(CfgPath));
        File.WriteAllText(CfgPath, cfg);
        Console.SetOut(Log);
        Host.LoadPlugin(typeof(Plugin).Assembly);
        return S = Host.BuildScene();
    }

    /// <summary>Another add-on's patch that makes the method throw.</summary>
    protected void Break(Type type, string method) =>
        OtherAddOn.Patch(AccessTools.Method(type, method), prefix: new HarmonyMethod(typeof(OtherAddOns), nameof(OtherAddOns.Broken)));

    /// <summary>The local player at the given place, facing along +z.</summary>
    protected void PlacePlayer(float x, float z)
    {
        S.Player.transform.position = new Vector3(x, 0f, z);
        S.Player.transform.rotation = Quaternion.LookRotation(Vector3.forward);
    }
}
