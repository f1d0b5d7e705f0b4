// Stand-in for Unity's UnityEngine components (not the engine): they hold what scripts set; no rendering, physics or sound.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }
    public class AudioClip : Object { }
    public class Material : Object { public Color color = Color.white; public Texture mainTexture; }
    public enum FontStyle { Normal, Bold }

    public class Renderer : Component
    {
        Material shared;
        [NonSerialized] bool own;
        // Like Unity, the first use of .material gives this renderer its own copy.
        public Material material
        {
            get { if (!own) { shared = shared ? (Material)shared.Dup() : new Material(); own = true; } return shared; }
            set { shared = value; own = true; }
        }
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; }
    public class TrailRenderer : Renderer { }
    public class LineRenderer : Renderer
    {
        public Vector3[] positions = new Vector3[2];
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int i, Vector3 p) => positions[i] = p;
    }
    public class TextMesh : Component { public string text = ""; public Color color = Color.white; }

    public enum CollisionDetectionMode { Discrete, Continuous }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool useGravity = true;
        public float maxAngularVelocity = 7;
        public CollisionDetectionMode collisionDetectionMode;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// Sets the rotation at once; Unity moves the body to it in the next physics step.
        /// </summary>
        public void MoveRotation(Quaternion r) => rotation = r;
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        /// <summary>
        /// Zero-size box at the position here; a real Unity collider gives the world bounds of its
        /// shape.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }
    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        /// <summary>
        /// Rotation is ignored: the box is scaled but not turned, unlike Unity, whose bounds
        /// enclose the rotated box.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
    }
    public class SphereCollider : Collider { }
    public struct ContactPoint
    {
        public Vector3 point, normal;
        public ContactPoint(Vector3 point, Vector3 normal) { this.point = point; this.normal = normal; }
    }
    // A contact the host or a test reports, e.g. ball.SendMessage("OnCollisionStay", new Collision(ground, contact)).
    public class Collision
    {
        public Collider collider; public ContactPoint[] contacts;
        public Collision(Collider collider, params ContactPoint[] contacts) { this.collider = collider; this.contacts = contacts; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public struct AnimatorStateInfo { public float length; }
    public class Animator : Behaviour
    {
        public List<string> triggers = new List<string>();   // stand-in: every trigger set, in order
        public float stateLength = 1;                        // stand-in: length reported for the current state
        public string lastTrigger => triggers.LastOrDefault();
        public void SetTrigger(string name) => triggers.Add(name);
        /// <summary>
        /// Does nothing here; Unity starts a blend to the named state.
        /// </summary>
        public void CrossFade(string name, float t) { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { length = stateLength };
    }
    public class Animation : Behaviour
    {
        public int playCount;
        public bool Play() => Play("default");
        /// <summary>
        /// Always true here; Unity returns false when no clip of that name can play.
        /// </summary>
        public bool Play(string name) { playCount++; return true; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip lastClip; public int playCount;   // stand-in: the last clip played and how many
        public static int clipsAtPoint;
        public void PlayOneShot(AudioClip c, float volumeScale = 1) { lastClip = c; playCount++; }
        public static void PlayClipAtPoint(AudioClip c, Vector3 p, float volume = 1) => clipsAtPoint++;
    }

    // Plays on creation for `duration` seconds unless it loops.
    public class ParticleSystem : Component
    {
        public float duration = 1; public bool loop;
        [NonSerialized] float from = Time.time;
        public bool isPlaying => loop || Time.time < from + duration;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public static Camera main
        {
            get
            {
                var all = Object.FindObjectsOfType<Camera>().Where(c => c.enabled);
                // Falls back to any enabled camera; Unity gives null when no enabled camera has
                // the MainCamera tag.
                return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
            }
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            var f = Screen.height / 2f / MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            return new Vector3(Screen.width / 2f + l.x / l.z * f, Screen.height / 2f + l.y / l.z * f, l.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(p.x * Screen.width, p.y * Screen.height, p.z);
    }

    public class Canvas : Behaviour { }

    public class RectOffset { public int top, bottom; }

    public static class RectTransformUtility
    {
        // No layout: the rectangle sits at the transform's position, in screen pixels.
        public static bool RectangleContainsScreenPoint(RectTransform rt, Vector2 p, Camera cam = null)
        {
            // cam is ignored here; Unity uses it for canvases that are not screen-space overlay.
            var r = rt.rect; var s = rt.lossyScale; Vector2 c = rt.position;
            return new Rect(c.x + r.x * s.x, c.y + r.y * s.y, r.width * s.x, r.height * s.y).Contains(p);
        }
    }
}
