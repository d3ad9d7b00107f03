// Stand-in for the Unity engine (see README.md): the built-in components that the game's scripts use.
// Nothing is rendered: sprites and clips are named placeholders, and the audio sources print what they play.
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Gives the built-in components just enough state for the game's scripts. The camera maps
    /// points through a fixed orthographic scale, clicks find colliders by containment, and the
    /// other classes mostly hold values.
    /// </summary>
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    /// <summary>An orthographic camera of size 5 looking down -z; a screen point maps plainly to the world.</summary>
    public class Camera : Behaviour
    {
        private const float OrthographicSize = 5f;

        /// <summary>
        /// Unlike Unity, which returns the first enabled camera tagged MainCamera, this stub
        /// ignores tags and returns the first enabled camera on an active object.
        /// </summary>
        public static Camera main => EngineHost.LiveObjects().Select(go => go.GetComponent<Camera>())
            .FirstOrDefault(c => c != null && c.enabled && c.gameObject.activeInHierarchy);

        [SerializeField] private Rect _rect = new Rect(0, 0, 1, 1);
        public Rect rect { get => _rect; set => _rect = value; }
        public float depth { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; } = -1;
        public int targetDisplay { get; set; }

        private static float PixelsPerUnit => Screen.height / (2f * OrthographicSize);

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) / PixelsPerUnit, c.y + (p.y - Screen.height / 2f) / PixelsPerUnit, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var c = transform.position;
            return new Vector3((w.x - c.x) * PixelsPerUnit + Screen.width / 2f, (w.y - c.y) * PixelsPerUnit + Screen.height / 2f, w.z - c.z);
        }
    }

    public class Sprite : Object
    {
        /// <summary>A placeholder: a sprite with a name and no pixels.</summary>
        public Sprite(string name) => this.name = name;
    }

    public class SpriteRenderer : Behaviour
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private int _sortingOrder;
        public Sprite sprite { get => _sprite; set => _sprite = value; }
        public int sortingOrder { get => _sortingOrder; set => _sortingOrder = value; }
    }

    public abstract class Collider2D : Behaviour
    {
        internal abstract bool OverlapPoint(Vector2 p);
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 _size = new Vector2(1, 1);
        public Vector2 size { get => _size; set => _size = value; }

        internal override bool OverlapPoint(Vector2 p)
        {
            var local = transform.InverseTransformPoint(p);
            return System.Math.Abs(local.x) <= size.x / 2f && System.Math.Abs(local.y) <= size.y / 2f;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        /// <summary>A cast of zero length reports the enabled collider that contains the origin.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => new RaycastHit2D
        {
            collider = EngineHost.LiveObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.Components.OfType<Collider2D>())
                .FirstOrDefault(c => c.enabled && c.OverlapPoint(origin)),
        };
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;
        [SerializeField] private bool _interactable = true;
        [SerializeField] private bool _blocksRaycasts = true;
        public float alpha { get => _alpha; set => _alpha = value; }
        public bool interactable { get => _interactable; set => _interactable = value; }
        public bool blocksRaycasts { get => _blocksRaycasts; set => _blocksRaycasts = value; }
    }

    public class AudioClip : Object
    {
        /// <summary>A placeholder: a clip with a name and no samples.</summary>
        public AudioClip(string name) => this.name = name;
    }

    /// <summary>The stand-in's speaker: it keeps its clip and playing state, and prints what it plays.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float volume { get; set; } = 1f;

        public void Play()
        {
            if (clip == null) return;
            isPlaying = true;
            EngineHost.Output.WriteLine($"[speaker] play '{clip.name}'{(loop ? " (loop)" : "")}");
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            if (oneShot != null) EngineHost.Output.WriteLine($"[speaker] play '{oneShot.name}' once");
        }

        public void Stop()
        {
            if (isPlaying && clip != null) EngineHost.Output.WriteLine($"[speaker] stop '{clip.name}'");
            isPlaying = false;
        }
    }
}
