/*
 * Finds the facility entrance door in the loaded scene and exposes it through static state used by
 * the radar. RefreshEntrances picks a door, stores its raw and NavMesh-snapped positions, sets
 * HasValidEntrance and creates a scan node above it once. GetEntrancePosition either searches for
 * the door nearest a player or falls back to the cached main door, refreshing on demand. Clear
 * resets that state and destroys the node, and it must run before a refresh that should place the
 * node at a different door. GetEntranceIconSprite draws a procedural icon and caches it.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using DungeonSizeLimiter;

namespace DungeonSizeLimiter.Radar
{
    public static class EntranceManager
    {
        /// <summary>
        /// Vector3.zero serves as the not-found value throughout this class, so a door lying
        /// exactly at the world origin is treated as missing.
        /// </summary>
        public static Vector3 MainEntrancePosition { get; private set; } = Vector3.zero;
        public static Vector3 MainEntranceNavPosition { get; private set; } = Vector3.zero;
        public static bool HasValidEntrance { get; private set; } = false;

        public static ScanNodeProperties? ActiveScanNode { get; private set; } = null;
        public static EntranceTeleport? BestEntrance { get; private set; } = null;

        /// <summary>
        /// Created only in EnsureScanNode and destroyed only in Clear.
        /// </summary>
        private static GameObject? scanNodeObject = null;

        public static void Clear()
        {
            HasValidEntrance = false;
            MainEntrancePosition = Vector3.zero;
            MainEntranceNavPosition = Vector3.zero;
            BestEntrance = null;

            if (scanNodeObject != null)
            {
                // Unity defers Destroy until the end of the frame, but the references are dropped
                // immediately, so the next EnsureScanNode builds a fresh node.
                UnityEngine.Object.Destroy(scanNodeObject);
                scanNodeObject = null;
                ActiveScanNode = null;
            }
        }

        /// <summary>
        /// Returns true and fills the cached state when a door is found. Candidates are tried in
        /// order: a building entrance with entranceId 0, then the first building entrance, then
        /// RoundManager when no building entrance exists, then a name search while the position is
        /// still zero. On failure HasValidEntrance becomes false, but MainEntrancePosition keeps
        /// its previous value.
        /// </summary>
        public static bool RefreshEntrances()
        {
            Vector3 bestPos = Vector3.zero;
            // Reset up front so a failed search cannot leave a door from an earlier scene in
            // BestEntrance.
            BestEntrance = null;

            // Find all EntranceTeleport instances
            EntranceTeleport[] entrances = UnityEngine.Object.FindObjectsOfType<EntranceTeleport>();
            EntranceTeleport? mainEntrance = null;

            if (entrances != null && entrances.Length > 0)
            {
                // 1. Look for entranceId == 0 facility door (main door)
                for (int i = 0; i < entrances.Length; i++)
                {
                    var ent = entrances[i];
                    if (ent != null && ent.isEntranceToBuilding && ent.entranceId == 0)
                    {
                        mainEntrance = ent;
                        break;
                    }
                }

                // 2. If no entranceId == 0, pick the first facility entrance door
                if (mainEntrance == null)
                {
                    for (int i = 0; i < entrances.Length; i++)
                    {
                        var ent = entrances[i];
                        if (ent != null && ent.isEntranceToBuilding)
                        {
                            mainEntrance = ent;
                            break;
                        }
                    }
                }
            }

            if (mainEntrance != null)
            {
                BestEntrance = mainEntrance;
                // Uses the door's entrancePoint transform when it is assigned, otherwise the
                // EntranceTeleport's own position.
                bestPos = mainEntrance.entrancePoint != null ? mainEntrance.entrancePoint.position : mainEntrance.transform.position;
                Plugin.Log?.LogInfo($"[EntranceRadar] Found door via EntranceTeleport '{mainEntrance.name}' (entranceId: {mainEntrance.entranceId}) at {bestPos}");
            }
            else if (RoundManager.Instance != null)
            {
                try
                {
                    // Any exception here is swallowed, leaving bestPos at zero so the name search
                    // below still runs.
                    bestPos = RoundManager.FindMainEntrancePosition(true, true);
                    Plugin.Log?.LogInfo($"[EntranceRadar] Found door via RoundManager.FindMainEntrancePosition at {bestPos}");
                }
                catch
                {
                }
            }

            if (bestPos == Vector3.zero)
            {
                // Fallback: search by GameObject names
                GameObject nameFallback = GameObject.Find("EntranceTeleportA") ?? GameObject.Find("EntranceTeleportB") ?? GameObject.Find("MainEntrance");
                if (nameFallback != null)
                {
                    bestPos = nameFallback.transform.position;
                    Plugin.Log?.LogInfo($"[EntranceRadar] Found door via GameObject search '{nameFallback.name}' at {bestPos}");
                }
            }

            if (bestPos == Vector3.zero)
            {
                Plugin.Log?.LogWarning("[EntranceRadar] Unable to find main entrance door position in this scene.");
                HasValidEntrance = false;
                return false;
            }

            MainEntrancePosition = bestPos;

            // Snap to closest NavMesh point
            if (NavMesh.SamplePosition(bestPos, out NavMeshHit navHit, 15.0f, -1))
            {
                MainEntranceNavPosition = navHit.position;
            }
            else
            {
                MainEntranceNavPosition = bestPos;
            }

            HasValidEntrance = true;
            // Must come after HasValidEntrance is set, because EnsureScanNode returns early while
            // that flag is false.
            EnsureScanNode();
            return true;
        }

        public static Vector3 GetEntrancePosition(Vector3 playerPosition)
        {
            if (Configuration.TargetMode.Value == "NearestEntrance")
            {
                // Dynamically find nearest door by distance to player
                EntranceTeleport[] entrances = UnityEngine.Object.FindObjectsOfType<EntranceTeleport>();
                if (entrances != null && entrances.Length > 0)
                {
                    EntranceTeleport? nearest = null;
                    float bestDistSqr = float.MaxValue;
                    for (int i = 0; i < entrances.Length; i++)
                    {
                        var ent = entrances[i];
                        if (ent != null && ent.isEntranceToBuilding)
                        {
                            Vector3 p = ent.entrancePoint != null ? ent.entrancePoint.position : ent.transform.position;
                            // Squared distance orders doors the same way as true distance but
                            // avoids a square root. For example, doors 3 m and 4 m away compare as
                            // 9 and 16.
                            float d = (p - playerPosition).sqrMagnitude;
                            if (d < bestDistSqr)
                            {
                                bestDistSqr = d;
                                nearest = ent;
                            }
                        }
                    }

                    if (nearest != null)
                    {
                        return nearest.entrancePoint != null ? nearest.entrancePoint.position : nearest.transform.position;
                    }
                }
            }

            // Default fallback to main cached position
            if (!HasValidEntrance)
            {
                RefreshEntrances();
            }
            return MainEntrancePosition;
        }

        public static Vector3 GetEntranceNavPosition(Vector3 playerPosition)
        {
            Vector3 ePos = GetEntrancePosition(playerPosition);
            // Samples on every call because in NearestEntrance mode the target can be a different
            // door each time. When no NavMesh point lies within 15 m, the unsnapped position is
            // returned.
            if (NavMesh.SamplePosition(ePos, out NavMeshHit hit, 15.0f, -1))
            {
                return hit.position;
            }
            return ePos;
        }

        private static void EnsureScanNode()
        {
            // Because of this early return, a later refresh that finds a different door does not
            // move the node. Only Clear followed by a refresh relocates it.
            if (scanNodeObject != null)
            {
                // Node is already active; position is static
                return;
            }

            if (!HasValidEntrance)
            {
                return;
            }

            try
            {
                scanNodeObject = new GameObject("GuidedCompany_EntranceScanNode");
                scanNodeObject.transform.position = MainEntrancePosition + Vector3.up * 1.5f;

                // NameToLayer returns -1 when no layer has that name, and the object then stays on
                // its default layer.
                int scanNodeLayer = LayerMask.NameToLayer("ScanNode");
                if (scanNodeLayer != -1)
                {
                    scanNodeObject.layer = scanNodeLayer;
                }

                // An 8 m trigger cube, so it does not block physical movement.
                BoxCollider box = scanNodeObject.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(8.0f, 8.0f, 8.0f);

                ActiveScanNode = scanNodeObject.AddComponent<ScanNodeProperties>();
                ActiveScanNode.headerText = "FACILITY MAIN ENTRANCE";
                ActiveScanNode.subText = "Entry Door";
                ActiveScanNode.nodeType = 0;
                ActiveScanNode.minRange = 0;
                // Scannable from 0 to 250 units, with no line of sight required.
                ActiveScanNode.maxRange = 250;
                ActiveScanNode.requiresLineOfSight = false;

                Plugin.Log?.LogInfo($"[EntranceRadar] Created scan node at {scanNodeObject.transform.position}");
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning($"[EntranceRadar] Could not create scan node: {e.Message}");
            }
        }

        private static Sprite? entranceIconSprite = null;

        /// <summary>
        /// Draws a 64x64 icon on the first call and returns the same Sprite afterwards. The steps
        /// are: clear to transparent, draw an orange ring with a faint halo, draw an outlined
        /// rectangle, then draw a small white block.
        /// </summary>
        public static Sprite GetEntranceIconSprite()
        {
            if (entranceIconSprite != null)
            {
                return entranceIconSprite;
            }

            int w = 64;
            int h = 64;
            Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;

            Color transparent = new Color(0, 0, 0, 0);
            Color orangeLit = new Color(1.0f, 0.45f, 0.05f, 0.95f);
            Color orangeOuter = new Color(1.0f, 0.65f, 0.2f, 0.35f);

            // Clears every pixel so the areas the shapes below never touch stay fully transparent.
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    tex.SetPixel(x, y, transparent);
                }
            }

            // 31.5 is the midpoint between pixel indices 0 and 63, which keeps the ring symmetric
            // in both axes.
            Vector2 center = new Vector2(w / 2.0f - 0.5f, h / 2.0f - 0.5f);
            float outerRadius = 26.0f;
            float innerRadius = 21.0f;

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), center);
                    if (dist >= innerRadius && dist <= outerRadius)
                    {
                        // Alpha ramps over one pixel at each ring edge. At dist 21.5 the nearer
                        // edge is 0.5 away, giving half opacity. From dist 22 to 25 the ring is
                        // fully lit.
                        float edgeBlend = Mathf.Clamp01(Mathf.Min(dist - innerRadius, outerRadius - dist) / 1.0f);
                        tex.SetPixel(x, y, Color.Lerp(transparent, orangeLit, edgeBlend));
                    }
                    else if (dist >= innerRadius - 2.5f && dist <= outerRadius + 2.5f)
                    {
                        tex.SetPixel(x, y, orangeOuter);
                    }
                }
            }

            // The rectangle spans x 23–39 and y 16–45. Its farthest corner, (23,16), is about 17.7
            // px from the centre, inside the halo's 18.5 inner edge, so it never overwrites the
            // ring.
            for (int y = 16; y <= 45; y++)
            {
                for (int x = 23; x <= 39; x++)
                {
                    // The border is three pixels wide on the sides and top (x 23–25, x 37–39, y
                    // 43–45) but two at the bottom (y 16–17). The interior gets a faint fill.
                    if (x <= 25 || x >= 37 || y >= 43 || y <= 17)
                    {
                        tex.SetPixel(x, y, orangeLit);
                    }
                    else
                    {
                        tex.SetPixel(x, y, new Color(1.0f, 0.5f, 0.1f, 0.25f));
                    }
                }
            }

            // A 3x3 white block covering x 27–29 and y 28–30, drawn last so it sits on top of the
            // faint interior.
            for (int y = -1; y <= 1; y++)
            {
                for (int x = -1; x <= 1; x++)
                {
                    tex.SetPixel(28 + x, 29 + y, Color.white);
                }
            }

            // Apply uploads the SetPixel changes. Without it, the edits do not show when the
            // sprite is rendered.
            tex.Apply();

            // A centred pivot and 64 pixels per unit make the sprite one world unit across.
            entranceIconSprite = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 64.0f);
            return entranceIconSprite;
        }
    }
}
