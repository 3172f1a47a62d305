/*
 * Checks the dungeon-size clamp, the box-collider size sanitizer, the assembly type cache and the
 * null-reference guards. Each test starts from Load, with config text when a setting is changed,
 * and then reads the scene objects in S.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class DungeonTests : World
{
    [Fact]
    public void Clamp_LowersBigMoonToCapAndCapsDunGen()
    {
        Load();
        Assert.Equal(0.675f, S.Round.mapSizeMultiplier, 3);
        Assert.Equal(1.35f, S.Round.dungeonGenerator.LengthMultiplier, 3);

        // A length set above the cap before generation is back at 1.35, the default maximum, once
        // Generate returns.
        S.Round.dungeonGenerator.LengthMultiplier = 4f;
        S.Round.dungeonGenerator.Generate();
        Assert.Equal(1.35f, S.Round.dungeonGenerator.LengthMultiplier, 3);
    }

    [Fact]
    public void Clamp_RaisesSmallMoonToMinimum()
    {
        Load();
        S.Round.mapSizeMultiplier = 1f;
        S.Round.LoadNewLevel(2, S.SmallMoon);
        Assert.Equal(1.6f, S.Round.mapSizeMultiplier, 3);
    }

    [Fact]
    public void Clamp_LeavesMoonWithinBoundsAndFloorsFactorAt005()
    {
        Load();
        S.EmptyMoon.factorySizeMultiplier = 1f;
        S.Round.mapSizeMultiplier = 1.2f;
        S.Round.LoadNewLevel(2, S.EmptyMoon);
        Assert.Equal(1.2f, S.Round.mapSizeMultiplier, 3);

        // A factory factor of 0 is floored at 0.05, so the map multiplier is capped at 1.35 / 0.05
        // = 27 instead of being left at 100.
        S.EmptyMoon.factorySizeMultiplier = 0f;
        S.Round.mapSizeMultiplier = 100f;
        S.Round.LoadNewLevel(3, S.EmptyMoon);
        Assert.Equal(27f, S.Round.mapSizeMultiplier, 3);
    }

    [Theory]
    [InlineData("", 2f)]
    [InlineData("[Optimization]\nSanitizeBoxColliders = false\n", -2f)]
    public void Sanitizer_FixesNegativeInactiveColliderUnlessOff(string cfg, float sizeX)
    {
        Load(cfg);
        // With the sanitizer on, the inactive collider's size reads (2, 1, 3); with it off, the
        // negative size (-2, 1, -3) is left alone.
        Assert.Equal(new Vector3(sizeX, 1f, 3f * Math.Sign(sizeX)), S.NegativeCollider.size);
    }

    /// <summary>An assembly some of whose types fail to load.</summary>
    private class PartlyBrokenAssembly : Assembly
    {
        public int Scans;
        public override string FullName => "PartlyBroken";
        public override Type[] GetTypes()
        {
            Scans++;
            // Each call fails but still hands back int, null and string, and the null slot must
            // not reach callers.
            throw new ReflectionTypeLoadException(new[] { typeof(int), null, typeof(string) }, new Exception[] { new TypeLoadException() });
        }
    }

    [Theory]
    [InlineData("", 1)]
    [InlineData("[Optimization]\nAccelerateStartupTypeCache = false\n", 2)]
    public void TypeCache_ScansOnceLeavingOutFailedTypesUnlessOff(string cfg, int scans)
    {
        Load(cfg);
        PartlyBrokenAssembly assembly = new PartlyBrokenAssembly();

        Assert.Equal(new[] { typeof(int), typeof(string) }, AccessTools.GetTypesFromAssembly(assembly));
        Assert.Equal(new[] { typeof(int), typeof(string) }, AccessTools.GetTypesFromAssembly(assembly));
        // Two lookups cost one scan with the cache on and two with it off.
        Assert.Equal(scans, assembly.Scans);
    }

    [Fact]
    public void NreGuards_SwallowNullReferenceButNotOtherExceptions()
    {
        Load();
        ManualCameraRenderer mapCamera = UnityEngine.Object.FindObjectOfType<ManualCameraRenderer>();
        SpikeRoofTrap trap = UnityEngine.Object.FindObjectOfType<SpikeRoofTrap>();

        mapCamera.LateUpdate();
        Assert.False(trap.GetNearEntrance());

        // Once both methods throw InvalidOperationException, the guards let it through, so only
        // null references are swallowed.
        Break(typeof(ManualCameraRenderer), "LateUpdate");
        Break(typeof(SpikeRoofTrap), "GetNearEntrance");
        Assert.Throws<InvalidOperationException>(() => mapCamera.LateUpdate());
        Assert.Throws<InvalidOperationException>(() => trap.GetNearEntrance());
    }
}
