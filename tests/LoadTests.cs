/*
 * Checks a full load: every setting is written to the config file, edits are read back, the log
 * handler is replaced, patches are applied, the radar exists only when enabled, and the banner
 * reports each feature.
 */
using System.IO;
using System.Linq;
using DungeonSizeLimiter;
using DungeonSizeLimiter.Patches;
using DungeonSizeLimiter.Radar;
using UnityEngine;
using Xunit;

public class LoadTests : World
{
    [Fact]
    public void Load_WritesEverySettingReadsEditsAppliesPatchesAndPrintsBanner()
    {
        Load("[DungeonSize]\nMaxDungeonSizeMultiplier = 2.5\n[ModpackFixes]\nRestoreNaturalMoonPrices = false\n");

        string cfg = File.ReadAllText(CfgPath);
        // Each setting is written as one key = value line, 22 in all.
        Assert.Equal(22, cfg.Split('\n').Count(l => l.Contains(" = ")));
        // The edited value is kept in the file beneath its default-value comment.
        Assert.Contains("# Default value: 1.35\nMaxDungeonSizeMultiplier = 2.5", cfg);
        Assert.Contains("TargetMode = MainEntrance", cfg);
        Assert.Equal(2.5f, Configuration.MaxDungeonSizeMultiplier.Value);
        Assert.IsType<FilteredLogHandler>(Debug.unityLogger.logHandler);
        // The attribute patches and the modpack fixes; the wider-ship ones need a wider-ship add-on.
        Assert.Equal(16, Plugin.HarmonyInstance.GetPatchedMethods().Count());
        Assert.NotNull(PulseTrailRenderer.Instance);
        string log = Log.ToString();
        // The 2.5 read from the config is printed with two decimals.
        Assert.Contains("Dungeon Size Clamped to 2.50x", log);
        Assert.Contains("Natural Moon Prices & Team-Wipe Locker Protection: DISABLED", log);
        Assert.Contains("Universal Scrap (265+) & Monster (138+) Dynamic Pools: ENABLED", log);
    }

    [Fact]
    public void Load_WithRadarOff_CreatesNoRenderer()
    {
        Load("[EntranceRadar]\nEnableEntranceRadar = false\n");
        Host.Frame(S);

        Assert.Null(PulseTrailRenderer.Instance);
        Assert.Contains("Entrance Radar (RMB scan trail + door beacon): DISABLED", Log.ToString());
    }
}
