/*
 * Binds every setting the plugin reads to BepInEx config entries, grouped into sections for
 * dungeon size, optimization, modpack fixes, gameplay, the entrance radar and ladders. The entries
 * are static properties that stay null until Init runs, so Init must be called once at startup
 * before any code reads a .Value. Init also parses the radar's hex colour string into a Unity
 * Color and caches it in TrailColor, so consumers never parse it themselves. Each Bind call
 * supplies a default and a description that are written into the generated config file.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace DungeonSizeLimiter
{
    public static class Configuration
    {
        // ==========================================
        // CORE DUNGEON SIZE LIMITING
        // ==========================================
        public static ConfigEntry<float> MaxDungeonSizeMultiplier { get; private set; } = null!;
        /// <summary>
        /// Lower bound paired with MaxDungeonSizeMultiplier. Init binds these floats with defaults
        /// of 0.8 and 1.35 but attaches no acceptable-value range, so readers receive whatever the
        /// config file holds.
        /// </summary>
        public static ConfigEntry<float> MinDungeonSizeMultiplier { get; private set; } = null!;
        public static ConfigEntry<bool> SanitizeBoxColliders { get; private set; } = null!;
        public static ConfigEntry<bool> SuppressHarmlessConsoleSpam { get; private set; } = null!;
        public static ConfigEntry<bool> AccelerateStartupTypeCache { get; private set; } = null!;

        // ==========================================
        // MODPACK FIXES & TERMINAL INTEGRITY
        // ==========================================
        public static ConfigEntry<bool> FixAllMoonsInTerminal { get; private set; } = null!;
        public static ConfigEntry<bool> RestoreNaturalMoonPrices { get; private set; } = null!;
        public static ConfigEntry<bool> EnableAllScrapOnAllMoons { get; private set; } = null!;
        public static ConfigEntry<bool> EnableAllMonstersOnAllMoons { get; private set; } = null!;
        public static ConfigEntry<bool> KeepLockerItemsOnTeamWipe { get; private set; } = null!;
        public static ConfigEntry<bool> HealToFullInOrbit { get; private set; } = null!;

        // ==========================================
        // WIDER SHIP + 2STORY SHIP + SHIPWINDOWS COMPAT
        // ==========================================
        public static ConfigEntry<bool> EnableWiderShipCompatibility { get; private set; } = null!;

        // ==========================================
        // ENTRANCE RADAR
        // ==========================================
        public static ConfigEntry<bool> EnableEntranceRadar { get; private set; } = null!;
        /// <summary>
        /// Stored as text so users can edit it in the config file. Init converts it once into
        /// TrailColor, and that parsed property is what drawing code should read.
        /// </summary>
        public static ConfigEntry<string> TrailColorHex { get; private set; } = null!;
        public static ConfigEntry<float> PulseDuration { get; private set; } = null!;
        public static ConfigEntry<float> PulseSpeed { get; private set; } = null!;
        public static ConfigEntry<float> TrailWidth { get; private set; } = null!;
        public static ConfigEntry<float> HeightOffset { get; private set; } = null!;
        /// <summary>
        /// A free-form string rather than an enum. EntranceManager.GetEntrancePosition compares it
        /// exactly and case-sensitively with "NearestEntrance", so every other value, typos
        /// included, selects the main entrance.
        /// </summary>
        public static ConfigEntry<string> TargetMode { get; private set; } = null!;

        // ==========================================
        // TWO-HANDED LADDERS & HL1 CLIMBING
        // ==========================================
        public static ConfigEntry<bool> EnableTwoHandedLadders { get; private set; } = null!;
        public static ConfigEntry<bool> EnableAutoLadderClimb { get; private set; } = null!;
        public static ConfigEntry<float> LadderBoostForce { get; private set; } = null!;

        /// <summary>
        /// Creates or loads each entry. For every section/key pair, Bind returns the value already
        /// in the config file when the key exists and writes the given default only when it is
        /// missing, so user edits survive restarts.
        /// </summary>
        public static void Init(ConfigFile cfg)
        {
            // Plugin's startup banner echoes this value with two decimals, e.g. "1.35x".
            MaxDungeonSizeMultiplier = cfg.Bind("DungeonSize", "MaxDungeonSizeMultiplier", 1.35f,
                "Maximum allowed dungeon size multiplier across ALL moons and interiors. Vanilla moons are usually 1.0 - 1.3. Modded moons often push 2.5 - 4.0 which causes timeouts, desyncs, and crashes. Default 1.35 keeps generation fast, stable, and perfectly playable.");
                
            MinDungeonSizeMultiplier = cfg.Bind("DungeonSize", "MinDungeonSizeMultiplier", 0.8f,
                "Minimum allowed dungeon size multiplier.");

            SanitizeBoxColliders = cfg.Bind("Optimization", "SanitizeBoxColliders", true,
                "Automatically fixes negative-scaled BoxColliders in custom dungeon prefabs (such as Deep Sewers) to prevent Unity from printing thousands of collision warnings and lagging the main thread.");

            SuppressHarmlessConsoleSpam = cfg.Bind("Optimization", "SuppressHarmlessConsoleSpam", true,
                "Silences harmless Unity asset warnings (missing editor scripts, non-readable NavMesh source meshes, null PlayOneShot clips, HarmonyX soft-dependency warnings) while keeping all genuine errors visible.");

            AccelerateStartupTypeCache = cfg.Bind("Optimization", "AccelerateStartupTypeCache", true,
                "Caches Harmony AccessTools.GetTypesFromAssembly results in memory so 110+ mods do not repeatedly throw ReflectionTypeLoadExceptions during startup.");

            FixAllMoonsInTerminal = cfg.Bind("ModpackFixes", "FixAllMoonsInTerminal", true,
                "Fixes DawnLib's inverted confirm/deny terminalOptions on LethalLevelLoader custom moons, fixes CrackedTerminal scrollbar/mousewheel, and ensures all moons appear and route properly.");

            RestoreNaturalMoonPrices = cfg.Bind("ModpackFixes", "RestoreNaturalMoonPrices", true,
                "Neutralizes FreeMoons overrides and restores natural moon routing prices across vanilla and custom LLL/DawnLib moons.");

            EnableAllScrapOnAllMoons = cfg.Bind("ModpackFixes", "EnableAllScrapOnAllMoons", true,
                "Repairs custom scrap items with null ItemGroup entries and ensures all valid floor scrap items can spawn across all moons and interiors.");

            EnableAllMonstersOnAllMoons = cfg.Bind("ModpackFixes", "EnableAllMonstersOnAllMoons", true,
                "Ensures all valid Inside, Outside, and Daytime monsters can spawn across all moons and interiors.");

            KeepLockerItemsOnTeamWipe = cfg.Bind("Gameplay", "KeepLockerItemsOnTeamWipe", true,
                "Preserves scrap items stored inside the ship's Storage Locker when all players die on a moon (items outside the locker on the ship floor are still lost on team wipe).");

            HealToFullInOrbit = cfg.Bind("Gameplay", "HealToFullInOrbit", true,
                "Restores all surviving players to 100 HP and clears critical injuries/bleeding upon returning to orbit.");

            EnableWiderShipCompatibility = cfg.Bind("Gameplay", "EnableWiderShipCompatibility", true,
                "Fixes WiderShipMod + 2StoryShip + ShipWindows compatibility: resolves 'Can't exit terminal' lockup, pre-initializes window materials, re-aligns magnet switch to new wider wall, and guards level generation.");

            // Plugin.Awake checks this flag once at startup to decide whether to create the pulse
            // trail renderer.
            EnableEntranceRadar = cfg.Bind("EntranceRadar", "EnableEntranceRadar", true,
                "Enables RMB scanner facility radar trail, camera-facing floating billboard icon, and bottom-right visor distance HUD.");

            TrailColorHex = cfg.Bind("EntranceRadar", "TrailColorHex", "#FF6A00",
                "Hex color code for the orange pulse trail (default: #FF6A00 high-vis orange).");

            PulseDuration = cfg.Bind("EntranceRadar", "PulseDuration", 2.5f,
                "Duration of the pulse animation in seconds (matches scan duration).");

            PulseSpeed = cfg.Bind("EntranceRadar", "PulseSpeed", 45f,
                "Speed at which the pulse wave travels along the path in meters per second.");

            TrailWidth = cfg.Bind("EntranceRadar", "TrailWidth", 0.24f,
                "Width of the trail in meters.");

            HeightOffset = cfg.Bind("EntranceRadar", "HeightOffset", 0.25f,
                "Vertical offset in meters above terrain to prevent clipping/z-fighting.");

            TargetMode = cfg.Bind("EntranceRadar", "TargetMode", "MainEntrance",
                "Entrance target mode: 'MainEntrance' or 'NearestEntrance'.");

            // ColorUtility.TryParseHtmlString accepts forms such as #RRGGBB, #RRGGBBAA or a Unity
            // colour name. The colour is taken only here, so editing TrailColorHex later in a
            // session leaves TrailColor unchanged until Init runs again.
            if (ColorUtility.TryParseHtmlString(TrailColorHex.Value, out Color parsedColor))
            {
                TrailColor = parsedColor;
            }
            else
            {
                // Fallback for an unparsable string, equal to the default #FF6A00: 0xFF/255 = 1.0,
                // 0x6A/255 = 106/255 ≈ 0.42 and 0x00 = 0.0, with full alpha.
                TrailColor = new Color(1.0f, 0.42f, 0.0f, 1.0f);
            }

            EnableTwoHandedLadders = cfg.Bind("Ladders", "EnableTwoHandedLadders", true,
                "Enables climbing all ladders while carrying two-handed scrap, big engines, or drills.");

            EnableAutoLadderClimb = cfg.Bind("Ladders", "EnableAutoLadderClimb", true,
                "Enables Half-Life 1 style ladder climbing: walking into a ladder climbs automatically; pressing Space jumps off.");

            LadderBoostForce = cfg.Bind("Ladders", "LadderBoostForce", 4.5f,
                "Horizontal push force when jumping off a ladder with Space.");
        }

        /// <summary>
        /// Its initializer is the same orange as the parse fallback, so code that reads it before
        /// Init still gets a usable colour. It is a plain property rather than a ConfigEntry, so it
        /// is never written to the config file.
        /// </summary>
        public static Color TrailColor { get; private set; } = new Color(1.0f, 0.42f, 0.0f, 1.0f);
    }
}
