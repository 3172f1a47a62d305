/*
 * Draws a temporary guide from the local player to the main entrance: a tapered, view-aligned line
 * trail, a floating icon with a point light above the door, and a bottom-right HUD toast showing
 * the distance. TriggerPulse checks the player's state, throttles repeat presses, gets door and
 * NavMesh positions from EntranceManager, builds a Catmull-Rom path with ComputeSmoothPath and
 * switches the visuals on. Outside code must call Tick every frame to run the toast fade and,
 * while pulsing, to pin the trail to the player, bob the icon, refresh the distance and fade
 * everything out. One persistent instance is kept in Instance, and StopPulse hides all three
 * visuals.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.AI;

namespace DungeonSizeLimiter.Radar
{
    public class PulseTrailRenderer : MonoBehaviour
    {
        /// <summary>
        /// Set by GetOrCreate and Awake; OnDestroy clears it only when it still points at this
        /// component.
        /// </summary>
        public static PulseTrailRenderer Instance { get; private set; }

        /// <summary>
        /// True from a successful TriggerPulse until StopPulse runs.
        /// </summary>
        public bool IsPulsing => isPulsing;

        private LineRenderer lineRenderer;
        private Material trailMaterial;
        private Material iconMaterial;

        private GameObject entranceBeacon;
        private SpriteRenderer beaconSpriteRenderer;
        private Light entranceLight;

        // Bottom-right toast UI
        private GameObject toastPanelObj;
        private CanvasGroup toastCanvasGroup;
        private TextMeshProUGUI toastHeaderText;
        private TextMeshProUGUI toastBodyText;
        /// <summary>
        /// Counts down in UpdateToastTimer; while positive the toast fades in, and once it reaches
        /// zero the toast fades out even if the pulse is still running.
        /// </summary>
        private float toastTimer = 0f;
        private float toastDuration = 3.2f;

        /// <summary>
        /// Control points for the spline; both lists are cleared and refilled on each path build,
        /// so their capacities are only starting sizes.
        /// </summary>
        private readonly List<Vector3> rawWaypoints = new List<Vector3>(64);
        /// <summary>
        /// Dense output of ComputeSmoothPath, copied into the LineRenderer.
        /// </summary>
        private readonly List<Vector3> waypoints = new List<Vector3>(160);

        private float pulseStartTime = -1f;
        private bool isPulsing = false;

        /// <summary>
        /// Starts at -1 so the first trigger passes the 0.35 s throttle.
        /// </summary>
        private float lastTriggerTime = -1.0f;

        /// <summary>
        /// Door position raised 1.8 m; the beacon bobs around this point.
        /// </summary>
        private Vector3 currentEntranceBasePos = Vector3.zero;
        /// <summary>
        /// Door chosen at trigger time; the live distance in the toast is measured to it.
        /// </summary>
        private Vector3 pulseDoorPosition = Vector3.zero;
        private float normalizedIconScale = 1.0f;

        /// <summary>
        /// Returns the existing instance or builds a hidden object kept across scene loads.
        /// AddComponent runs Awake at once, which sets Instance and builds the trail and beacon
        /// before this method assigns the same component again.
        /// </summary>
        public static PulseTrailRenderer GetOrCreate()
        {
            if (Instance != null)
            {
                return Instance;
            }

            GameObject go = new GameObject("DungeonSizeLimiter_PulseTrailRenderer");
            Object.DontDestroyOnLoad(go);
            go.hideFlags = HideFlags.HideAndDontSave; // prevent developer-mode hierarchy clutter
            Instance = go.AddComponent<PulseTrailRenderer>();
            return Instance;
        }

        private void Awake()
        {
            // A second component destroys its own object so only one instance drives the visuals.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            Object.DontDestroyOnLoad(gameObject);
            gameObject.hideFlags = HideFlags.HideAndDontSave;
            SetupComponents();
            Plugin.Log?.LogInfo("[EntranceRadar] PulseTrailRenderer (Icon Billboard + Smooth Transparent Trail + Bottom-Right UI) ready.");
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void SetupComponents()
        {
            gameObject.layer = LayerMask.NameToLayer("Default");

            // ---------- 1. Continuous Geometry Trail ----------
            lineRenderer = gameObject.GetComponent<LineRenderer>();
            if (lineRenderer == null)
            {
                lineRenderer = gameObject.AddComponent<LineRenderer>();
            }

            // World space is needed because the waypoints are world positions; View alignment
            // turns the ribbon toward the camera.
            lineRenderer.useWorldSpace = true;
            lineRenderer.numCornerVertices = 8;
            lineRenderer.numCapVertices = 8;
            lineRenderer.alignment = LineAlignment.View;
            lineRenderer.textureMode = LineTextureMode.Stretch;
            lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lineRenderer.receiveShadows = false;

            // Tapered width curve along the trail
            AnimationCurve widthCurve = new AnimationCurve(
                new Keyframe(0.0f, 0.08f),
                new Keyframe(0.15f, 0.24f),
                new Keyframe(0.50f, 0.28f),
                new Keyframe(0.85f, 0.22f),
                new Keyframe(1.0f, 0.12f)
            );
            lineRenderer.widthCurve = widthCurve;
            // Falls back to 0.24 when the config entry is missing.
            lineRenderer.widthMultiplier = Configuration.TrailWidth != null ? Configuration.TrailWidth.Value : 0.24f;

            // Transparent shader for the trail
            Shader trailShader = Shader.Find("Sprites/Default") ?? Shader.Find("Particles/Standard Unlit") ?? Shader.Find("Unlit/Transparent");
            if (trailShader != null)
            {
                trailMaterial = new Material(trailShader);
                // Queue 3100 draws the trail after the standard transparent queue (3000), and the
                // icon at 3150 draws after the trail.
                trailMaterial.renderQueue = 3100;
                lineRenderer.material = trailMaterial;
            }

            // Alpha is zero at both ends so the trail fades out at the player and at the door.
            // SetAlpha rebuilds the same keys with the middle alphas scaled.
            Gradient grad = new Gradient();
            Color baseColor = Configuration.TrailColor;
            grad.SetKeys(
                new GradientColorKey[]
                {
                    new GradientColorKey(new Color(1f, 0.85f, 0.5f), 0.0f),
                    new GradientColorKey(baseColor, 0.35f),
                    new GradientColorKey(new Color(1f, 0.35f, 0.0f), 0.75f),
                    new GradientColorKey(baseColor, 1.0f)
                },
                new GradientAlphaKey[]
                {
                    new GradientAlphaKey(0.0f, 0.0f),
                    new GradientAlphaKey(0.55f, 0.2f),
                    new GradientAlphaKey(0.7f, 0.5f),
                    new GradientAlphaKey(0.55f, 0.8f),
                    new GradientAlphaKey(0.0f, 1.0f)
                }
            );
            lineRenderer.colorGradient = grad;
            // Kept hidden until TriggerPulse has a path.
            lineRenderer.enabled = false;

            // ---------- 2. Icon Billboard Beacon ----------
            CreateEntranceBeacon();
        }

        private void CreateEntranceBeacon()
        {
            // Prevents a second beacon when setup runs again.
            if (entranceBeacon != null) return;

            entranceBeacon = new GameObject("GuidedCompany_EntranceBeacon");
            Object.DontDestroyOnLoad(entranceBeacon);
            entranceBeacon.hideFlags = HideFlags.HideAndDontSave;

            beaconSpriteRenderer = entranceBeacon.AddComponent<SpriteRenderer>();
            beaconSpriteRenderer.sprite = EntranceManager.GetEntranceIconSprite();
            beaconSpriteRenderer.sortingOrder = 3000; // Render high on top of backgrounds
            
            Shader iconShader = Shader.Find("Sprites/Default") ?? Shader.Find("Unlit/Transparent");
            if (iconShader != null)
            {
                iconMaterial = new Material(iconShader);
                iconMaterial.renderQueue = 3150;
                beaconSpriteRenderer.material = iconMaterial;
            }

            Color c = Configuration.TrailColor;
            beaconSpriteRenderer.color = new Color(c.r, c.g, c.b, 0.95f);

            // The icon is drawn at 1.5 times its sprite size.
            entranceBeacon.transform.localScale = Vector3.one * 1.5f;

            // Warm point light at the beacon
            entranceLight = entranceBeacon.AddComponent<Light>();
            entranceLight.type = LightType.Point;
            entranceLight.range = 8.0f;
            entranceLight.intensity = 1.8f;
            entranceLight.color = new Color(1f, 0.55f, 0.1f);
            entranceLight.shadows = LightShadows.None;

            // Stays inactive until a pulse places it.
            entranceBeacon.SetActive(false);
        }

        public void TriggerPulse()
        {
            if (!Configuration.EnableEntranceRadar.Value)
            {
                return;
            }

            GameNetcodeStuff.PlayerControllerB localPlayer = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
            if (localPlayer == null || localPlayer.isPlayerDead)
            {
                return;
            }

            // Being inside the facility cancels any pulse already showing.
            if (localPlayer.isInsideFactory)
            {
                StopPulse();
                return;
            }

            // Ignores presses less than 0.35 s apart, e.g. last at 10.0 s, a press at 10.2 s is
            // dropped and one at 10.4 s is accepted. The time is recorded before the entrance
            // lookup, so a failed lookup still starts the cooldown.
            if (Time.time - lastTriggerTime < 0.35f)
            {
                return;
            }
            lastTriggerTime = Time.time;

            // Entrances are looked up again only when none is known yet.
            if (!EntranceManager.HasValidEntrance)
            {
                if (!EntranceManager.RefreshEntrances())
                {
                    Plugin.Log?.LogWarning("[EntranceRadar] No entrance found in current level.");
                    return;
                }
            }

            Vector3 playerPos = localPlayer.thisPlayerBody != null ? localPlayer.thisPlayerBody.position : localPlayer.transform.position;
            // The door position is the visible target; the nav position is where the NavMesh path
            // ends before the door is appended.
            Vector3 entrancePosBase = EntranceManager.GetEntrancePosition(playerPos);
            Vector3 navPos = EntranceManager.GetEntranceNavPosition(playerPos);

            // If within 3m of the entrance door, consider the player already arrived safely.
            if (Vector3.Distance(playerPos, entrancePosBase) < 3.0f)
            {
                StopPulse();
                return;
            }

            ComputeSmoothPath(playerPos, navPos, entrancePosBase);

            if (waypoints.Count < 2)
            {
                Plugin.Log?.LogWarning("[EntranceRadar] Path computation returned insufficient waypoints.");
                return;
            }

            // positionCount has to be set before SetPositions so the renderer holds exactly the
            // new points.
            lineRenderer.positionCount = waypoints.Count;
            lineRenderer.SetPositions(waypoints.ToArray());
            lineRenderer.enabled = true;

            currentEntranceBasePos = entrancePosBase + Vector3.up * 1.8f;
            if (entranceBeacon != null)
            {
                entranceBeacon.transform.position = currentEntranceBasePos;
                entranceBeacon.SetActive(true);
            }

            // Stored so the toast keeps measuring to this door while the pulse lasts.
            pulseDoorPosition = entrancePosBase;
            pulseStartTime = Time.time;
            isPulsing = true;

            // Bottom-right toast
            ShowBottomRightToast(Vector3.Distance(playerPos, entrancePosBase));
            Plugin.Log?.LogInfo($"[EntranceRadar] Radar pulse active: {waypoints.Count} Catmull-Rom points smoothly mapped to {entrancePosBase}.");
        }

        /// <summary>
        /// Can be called when no pulse is active; each visual is null-checked before it is hidden.
        /// </summary>
        public void StopPulse()
        {
            isPulsing = false;
            if (lineRenderer != null) lineRenderer.enabled = false;
            if (entranceBeacon != null) entranceBeacon.SetActive(false);
            HideBottomRightToast();
        }

        /// <summary>
        /// Computes a smooth Catmull-Rom curve from the player to the entrance door,
        /// following NavMesh corners where a path exists and a straight ground-projected line otherwise.
        /// </summary>
        private void ComputeSmoothPath(Vector3 start, Vector3 endNav, Vector3 finalDoor)
        {
            rawWaypoints.Clear();
            waypoints.Clear();

            // 1) Get raw waypoints via NavMesh corners
            Vector3 sampledStart = start;
            // CalculatePath needs its start on the NavMesh, so the player position is snapped to
            // the nearest mesh point within 6 m when one exists.
            if (NavMesh.SamplePosition(start, out NavMeshHit sHit, 6.0f, NavMesh.AllAreas))
            {
                sampledStart = sHit.position;
            }

            NavMeshPath navPath = new NavMeshPath();
            // On success the control points are the raw player position, every corner, then the
            // door, so the trail begins at the player even when the first corner is the snapped
            // start.
            if (NavMesh.CalculatePath(sampledStart, endNav, NavMesh.AllAreas, navPath) && navPath.corners != null && navPath.corners.Length >= 2)
            {
                rawWaypoints.Add(start);
                for (int i = 0; i < navPath.corners.Length; i++)
                {
                    rawWaypoints.Add(navPath.corners[i]);
                }
                rawWaypoints.Add(finalDoor);
            }
            else
            {
                // Without a path, 14 steps give the start, 13 interior points at t = 1/14 … 13/14
                // and the door, 15 control points in all. Each interior point is dropped to the
                // ground by a ray cast from 15 m above over 40 m; a mask of -1 tests all layers.
                rawWaypoints.Add(start);
                int steps = 14;
                for (int i = 1; i < steps; i++)
                {
                    float t = (float)i / steps;
                    Vector3 p = Vector3.Lerp(start, finalDoor, t);
                    if (Physics.Raycast(p + Vector3.up * 15f, Vector3.down, out RaycastHit groundHit, 40f, StartOfRound.Instance != null ? StartOfRound.Instance.collidersAndRoomMaskAndDefault : -1))
                    {
                        p = groundHit.point;
                    }
                    rawWaypoints.Add(p);
                }
                rawWaypoints.Add(finalDoor);
            }

            // 2) Resolve the Catmull-Rom curve from player to door
            float floorHeight = Configuration.HeightOffset != null ? Configuration.HeightOffset.Value : 0.25f;
            // The result holds (control points − 1) × 6 + 1 positions; the 15 fallback control
            // points give 14 × 6 + 1 = 85.
            int subSteps = 6; // 6 Catmull-Rom interpolation steps per control segment

            for (int i = 0; i < rawWaypoints.Count - 1; i++)
            {
                // At the first and last segment the end point is repeated as its own neighbour so
                // the curve still passes through both ends.
                Vector3 p0 = (i == 0) ? rawWaypoints[0] : rawWaypoints[i - 1];
                Vector3 p1 = rawWaypoints[i];
                Vector3 p2 = rawWaypoints[i + 1];
                Vector3 p3 = (i + 2 < rawWaypoints.Count) ? rawWaypoints[i + 2] : p2;

                for (int s = 0; s < subSteps; s++)
                {
                    // t runs 0, 1/6 … 5/6; t = 1 is left out because the next segment starts at
                    // that same point with t = 0.
                    float t = (float)s / subSteps;
                    Vector3 sp = CatmullRom(p0, p1, p2, p3, t);

                    // Raycast-project the spline point onto the surface below
                    if (Physics.Raycast(sp + Vector3.up * 4.0f, Vector3.down, out RaycastHit gHit, 8f, StartOfRound.Instance != null ? StartOfRound.Instance.collidersAndRoomMaskAndDefault : -1, QueryTriggerInteraction.Ignore))
                    {
                        sp.y = gHit.point.y + floorHeight;
                    }
                    else
                    {
                        sp.y += floorHeight;
                    }

                    waypoints.Add(sp);
                }
            }
            // The last point is the door raised 0.2 m, not the floor offset, closing the trail at
            // the door itself.
            waypoints.Add(finalDoor + Vector3.up * 0.2f);
        }

        /// <summary>
        /// Uniform Catmull-Rom: at t = 0 the terms reduce to p1 and at t = 1 to p2, so each segment
        /// joins the next exactly.
        /// </summary>
        private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            return 0.5f * (
                (2.0f * p1) +
                (-p0 + p2) * t +
                (2.0f * p0 - 5.0f * p1 + 4.0f * p2 - p3) * t2 +
                (-p0 + 3.0f * p1 - 3.0f * p2 + p3) * t3
            );
        }

        /// <summary>
        /// The toast timer advances every frame, pulse or not, so the toast can finish fading after
        /// the trail has gone.
        /// </summary>
        public void Tick(GameNetcodeStuff.PlayerControllerB localPlayer)
        {
            UpdateToastTimer();

            if (isPulsing)
            {
                UpdatePulseVisuals(localPlayer);
            }
        }

        private void UpdatePulseVisuals(GameNetcodeStuff.PlayerControllerB localPlayer)
        {
            if (!isPulsing) return;
            // Death or entering the facility during a pulse ends it at once.
            if (localPlayer == null || localPlayer.isPlayerDead || localPlayer.isInsideFactory)
            {
                StopPulse();
                return;
            }

            // Falls back to 2.5 s when the config entry is missing.
            float duration = Configuration.PulseDuration != null ? Configuration.PulseDuration.Value : 2.5f;
            float elapsed = Time.time - pulseStartTime;

            if (elapsed >= duration)
            {
                StopPulse();
                return;
            }

            Vector3 playerPos = localPlayer.thisPlayerBody != null ? localPlayer.thisPlayerBody.position : localPlayer.transform.position;
            // Only the first trail point follows the player; the rest of the path stays as
            // computed at trigger time.
            if (lineRenderer != null && lineRenderer.positionCount > 0 && waypoints.Count > 0)
            {
                // Pin trail start to the player
                lineRenderer.SetPosition(0, playerPos + Vector3.up * 0.28f);
            }

            // 1) Billboard bob, facing away from the active camera
            if (entranceBeacon != null && entranceBeacon.activeSelf)
            {
                // Bobs ±0.07 m with a period of about 2.6 s (2π / 2.4).
                float bob = Mathf.Sin(Time.time * 2.4f) * 0.07f;
                entranceBeacon.transform.position = currentEntranceBasePos + Vector3.up * bob;

                // Uses the round's active camera when there is one, otherwise the player's
                // gameplay camera.
                Camera activeCam = StartOfRound.Instance != null && StartOfRound.Instance.activeCamera != null
                    ? StartOfRound.Instance.activeCamera
                    : localPlayer.gameplayCamera;

                if (activeCam != null)
                {
                    Vector3 lookDir = entranceBeacon.transform.position - activeCam.transform.position;
                    // Skips rotation when the camera is almost at the beacon, where the direction
                    // would be near zero length.
                    if (lookDir.sqrMagnitude > 0.001f)
                    {
                        entranceBeacon.transform.rotation = Quaternion.LookRotation(lookDir.normalized, Vector3.up);
                    }
                }
            }

            // 2) Live distance in the toast
            if (toastBodyText != null && EntranceManager.HasValidEntrance)
            {
                // The live distance is to the door chosen when the pulse started.
                float remainingDist = Vector3.Distance(playerPos, pulseDoorPosition);
                toastBodyText.text = $"Main Entrance: {Mathf.RoundToInt(remainingDist)}m";
            }

            // 3) Fast fade-in, then linear decay to 0 at t = duration, starting at 2 s or, for a
            // shorter pulse, 0.5 s before its end
            float inAlpha = Mathf.Clamp01(elapsed / 0.25f);
            float fadeStart = Mathf.Min(2.0f, duration - 0.5f);
            float outAlpha = elapsed < fadeStart ? 1.0f : Mathf.Clamp01(1.0f - (elapsed - fadeStart) / (duration - fadeStart));
            float alpha = inAlpha * outAlpha;

            SetAlpha(alpha);
        }

        /// <summary>
        /// A full gradient is built and reassigned on every call; TrailColor is read again each
        /// time, so colour changes show up during a pulse.
        /// </summary>
        private void SetAlpha(float alpha)
        {
            Color baseC = Configuration.TrailColor;
            Gradient g = new Gradient();
            g.SetKeys(
                new GradientColorKey[]
                {
                    new GradientColorKey(new Color(1f, 0.85f, 0.5f), 0.0f),
                    new GradientColorKey(baseC, 0.35f),
                    new GradientColorKey(new Color(1f, 0.35f, 0.0f), 0.75f),
                    new GradientColorKey(baseC, 1.0f)
                },
                new GradientAlphaKey[]
                {
                    new GradientAlphaKey(0.0f, 0.0f),
                    new GradientAlphaKey(0.55f * alpha, 0.2f),
                    new GradientAlphaKey(0.7f * alpha, 0.5f),
                    new GradientAlphaKey(0.55f * alpha, 0.8f),
                    new GradientAlphaKey(0.0f, 1.0f)
                }
            );
            if (lineRenderer != null) lineRenderer.colorGradient = g;

            if (beaconSpriteRenderer != null)
            {
                beaconSpriteRenderer.color = new Color(baseC.r, baseC.g, baseC.b, 0.95f * alpha);
            }
            if (entranceLight != null)
            {
                // The light dims together with the trail, from 1.8 at full alpha down to 0.
                entranceLight.intensity = 1.8f * alpha;
            }
        }

        // ---------- Bottom-right toast ----------
        private void EnsureToastUI()
        {
            // Built once and reused. If the HUD is not ready, nothing is built and the next pulse
            // tries again.
            if (toastPanelObj != null) return;

            if (HUDManager.Instance == null) return;

            // Parent to the HUD container, falling back to any canvas in the scene.
            Transform parent = HUDManager.Instance.HUDContainer != null ? HUDManager.Instance.HUDContainer.transform : null;
            if (parent == null)
            {
                // Falls back to the first Canvas found when the HUD container is missing.
                Canvas canvas = Object.FindObjectOfType<Canvas>();
                if (canvas != null)
                {
                    parent = canvas.transform;
                }
            }
            if (parent == null) return;

            try
            {
                toastPanelObj = new GameObject("GuidedCompany_BottomRightToast");
                toastPanelObj.transform.SetParent(parent, false);
                RectTransform rt = toastPanelObj.AddComponent<RectTransform>();
                
                // Anchored and pivoted at the bottom-right corner, 28 px in from the right and 32
                // px up, sized 230 × 54.
                rt.anchorMin = new Vector2(1, 0);
                rt.anchorMax = new Vector2(1, 0);
                rt.pivot = new Vector2(1, 0);
                rt.anchoredPosition = new Vector2(-28f, 32f);
                rt.sizeDelta = new Vector2(230f, 54f);

                Image panelImg = toastPanelObj.AddComponent<Image>();
                panelImg.color = new Color(0.02f, 0.03f, 0.04f, 0.82f); // Dark translucent panel

                toastCanvasGroup = toastPanelObj.AddComponent<CanvasGroup>();
                // Starts invisible; UpdateToastTimer fades it in.
                toastCanvasGroup.alpha = 0f;

                // Header text
                GameObject headerObj = new GameObject("ToastHeader");
                headerObj.transform.SetParent(toastPanelObj.transform, false);
                RectTransform hRect = headerObj.AddComponent<RectTransform>();
                // The header fills the top half of the panel and the body the bottom half, each
                // with small side padding.
                hRect.anchorMin = new Vector2(0, 0.5f);
                hRect.anchorMax = new Vector2(1, 1);
                hRect.offsetMin = new Vector2(12, 0);
                hRect.offsetMax = new Vector2(-10, -4);
                toastHeaderText = headerObj.AddComponent<TextMeshProUGUI>();
                toastHeaderText.text = "[!] FACILITY RADAR";
                toastHeaderText.fontSize = 13;
                toastHeaderText.fontStyle = FontStyles.Bold;
                toastHeaderText.color = new Color(1f, 0.55f, 0.1f, 1f); // Glowing amber
                toastHeaderText.alignment = TextAlignmentOptions.Left;

                // Body text
                GameObject bodyObj = new GameObject("ToastBody");
                bodyObj.transform.SetParent(toastPanelObj.transform, false);
                RectTransform bRect = bodyObj.AddComponent<RectTransform>();
                bRect.anchorMin = new Vector2(0, 0);
                bRect.anchorMax = new Vector2(1, 0.5f);
                bRect.offsetMin = new Vector2(12, 4);
                bRect.offsetMax = new Vector2(-10, 0);
                toastBodyText = bodyObj.AddComponent<TextMeshProUGUI>();
                toastBodyText.text = "Tracking Entrance...";
                toastBodyText.fontSize = 12;
                toastBodyText.color = new Color(0.92f, 0.92f, 0.95f, 0.95f);
                toastBodyText.alignment = TextAlignmentOptions.Left;
            }
            catch (System.Exception ex)
            {
                Plugin.Log?.LogWarning("[EntranceRadar] Could not create bottom-right toast UI: " + ex.Message);
            }
        }

        private void ShowBottomRightToast(float distance)
        {
            EnsureToastUI();
            // Does nothing when the toast could not be built.
            if (toastCanvasGroup == null) return;

            if (toastBodyText != null)
            {
                toastBodyText.text = $"Main Entrance: {Mathf.RoundToInt(distance)}m";
            }
            // A new trigger restarts the full 3.2 s display.
            toastTimer = toastDuration;
        }

        private void HideBottomRightToast()
        {
            // Hides the toast at once rather than letting it fade.
            toastTimer = 0f;
            if (toastCanvasGroup != null)
            {
                toastCanvasGroup.alpha = 0f;
            }
        }

        private void UpdateToastTimer()
        {
            if (toastCanvasGroup == null) return;

            if (toastTimer > 0f)
            {
                toastTimer -= Time.deltaTime;
                // Fades in at 6 alpha per second, about 0.17 s from 0 to 1; fading out at 3 per
                // second takes about 0.33 s.
                toastCanvasGroup.alpha = Mathf.MoveTowards(toastCanvasGroup.alpha, 1f, Time.deltaTime * 6.0f);
            }
            else
            {
                toastCanvasGroup.alpha = Mathf.MoveTowards(toastCanvasGroup.alpha, 0f, Time.deltaTime * 3.0f);
            }
        }
    }
}
