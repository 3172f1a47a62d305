// Stand-in for the Unity engine's rendering, UI, TextMeshPro, physics, navigation and input modules,
// which can't be had here. Renderers, lights and UI are plain holders of what is set on them;
// physics treats every active collider as an axis-aligned box; there is no baked NavMesh.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Physics queries take every enabled collider whose layer bit is set in the mask and drop
    /// triggers only under Ignore. Raycast then keeps the nearest slab entry point within
    /// maxDistance, and OverlapSphere keeps each box whose closest point lies within the radius.
    /// </summary>
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public enum LightShadows { None = 0 }
    public enum LineAlignment { View = 0 }
    public enum LineTextureMode { Stretch = 0 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Bilinear = 1 }
    public enum TextureWrapMode { Clamp = 1 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader carrying the requested name, even for a name that exists
        /// nowhere, whereas Unity's Shader.Find returns null when no such shader is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public int renderQueue { get; set; }
        public Material(Shader shader) => this.shader = shader;
    }

    public class Texture2D : Object
    {
        private readonly Color[] pixels;
        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        /// <summary>
        /// The format and mip-chain arguments are ignored here and pixels are kept as Color, unlike
        /// Unity, which stores the texture in the requested format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        /// <summary>
        /// Does nothing here, while Unity's Apply uploads the pixels set so far to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// Only the texture is kept: rect, pivot and pixelsPerUnit are ignored, unlike Unity, which
        /// uses them to cut out and scale the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite { texture = texture };
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; private set; }
        public GradientAlphaKey[] alphaKeys { get; private set; }
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public class Renderer : Component
    {
        public Material material { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = Array.Empty<Vector3>();
        public bool useWorldSpace { get; set; }
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public AnimationCurve widthCurve { get; set; }
        public float widthMultiplier { get; set; }
        public Gradient colorGradient { get; set; }

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPositions(Vector3[] newPositions) => Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public int sortingOrder { get; set; }
        public Color color { get; set; }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; }
        public float range { get; set; }
        public float intensity { get; set; }
        public Color color { get; set; }
        public LightShadows shadows { get; set; }
    }

    public class Camera : Behaviour { }
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }

        public override Bounds bounds
        {
            get
            {
                // Only local scale is applied, and rotation and parent scale are ignored, unlike
                // Unity, whose bounds enclose the rotated, world-scaled box.
                Vector3 s = Vector3.Scale(size, transform.localScale);
                return new Bounds(transform.position + center, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
    }

    /// <summary>The player's capsule: 1 m wide and 2 m tall, standing on its transform.</summary>
    public class CharacterController : Collider
    {
        public override Bounds bounds => new Bounds(transform.position + Vector3.up, new Vector3(1f, 2f, 1f));

        public void Move(Vector3 motion)
        {
            // Moves by the full motion with no collision or sliding, unlike Unity's
            // CharacterController.Move.
            if (enabled) transform.position += motion;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction query) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0 &&
                !(c.isTrigger && query == QueryTriggerInteraction.Ignore));

        /// <summary>The nearest box the ray enters within maxDistance; a box holding the origin is not hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            direction = direction.normalized;
            float best = maxDistance;
            foreach (Collider c in Colliders(layerMask, queryTriggerInteraction))
            {
                Bounds b = c.bounds;
                float near = 0f, far = float.MaxValue;
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    if (Math.Abs(direction[i]) < 1e-8f)
                    {
                        if (origin[i] < b.min[i] || origin[i] > b.max[i]) near = float.MaxValue;
                        continue;
                    }
                    float t1 = (b.min[i] - origin[i]) / direction[i], t2 = (b.max[i] - origin[i]) / direction[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near > 0f && near <= far && near <= best)
                {
                    best = near;
                    hitInfo = new RaycastHit { point = origin + direction * near, distance = near, collider = c };
                }
            }
            return hitInfo.collider != null;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Colliders(layerMask, queryTriggerInteraction).Where(c =>
            {
                Bounds b = c.bounds;
                Vector3 closest = new Vector3(Math.Clamp(position.x, b.min.x, b.max.x), Math.Clamp(position.y, b.min.y, b.max.y), Math.Clamp(position.z, b.min.z, b.max.z));
                return (closest - position).sqrMagnitude <= radius * radius;
            }).ToArray();
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0 }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color { get; set; }
    }
}

namespace TMPro
{
    public enum FontStyles { Bold = 1 }
    public enum TextAlignmentOptions { Left = 4097 }

    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text { get; set; }
        public float fontSize { get; set; }
        public FontStyles fontStyle { get; set; }
        public UnityEngine.Color color { get; set; }
        public TextAlignmentOptions alignment { get; set; }
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public class NavMeshPath
    {
        public Vector3[] corners = Array.Empty<Vector3>();
    }

    /// <summary>A scene without baked NavMesh data: every query fails, as it does in Unity.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            return false;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) => false;
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>Key state that the host sets each frame.</summary>
    public class KeyControl
    {
        public bool isPressed;
        public bool wasPressedThisFrame;
    }

    public class Keyboard
    {
        public static Keyboard current { get; set; } = new Keyboard();
        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl wKey { get; } = new KeyControl();
    }

    public class InputAction
    {
        public bool triggered;
    }
}
