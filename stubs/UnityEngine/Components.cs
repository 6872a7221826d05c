// Stand-in for Unity's built-in components (AudioSource, Animation, Animator, Camera, renderers, ParticleSystem, colliders) and Physics2D, LayerMask: they keep their values; nothing is drawn, heard or simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = true; }
        public void PlayOneShot(AudioClip clip) { }
    }

    public class Animation : Behaviour
    {
        public WrapMode wrapMode { get; set; }
        public bool Play(PlayMode mode) { return true; }
        public void Rewind() { }
    }

    public enum WrapMode { Default = 0, Loop = 2 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public void Play(string stateName) { }
    }

    // An orthographic camera over the whole screen (Screen.width x Screen.height), looking along its forward axis.
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 1f;

        public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
        public Vector3 ViewportToScreenPoint(Vector3 v) { return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z); }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float aspect = (float)Screen.width / Screen.height;
            Vector3 local = new Vector3((v.x - 0.5f) * 2f * orthographicSize * aspect, (v.y - 0.5f) * 2f * orthographicSize, v.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float aspect = (float)Screen.width / Screen.height;
            return ViewportToScreenPoint(new Vector3(local.x / (2f * orthographicSize * aspect) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, local.z));
        }
    }

    public class Renderer : Component
    {
        Material shared;
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Material sharedMaterial { get { return shared; } set { shared = value; } }
        public Material material { get { return shared ?? (shared = new Material { name = name }); } set { shared = value; } }
    }

    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }
    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    // No particles are ever alive.
    public class ParticleSystem : Component
    {
        public bool enableEmission { get; set; } = true;
        public void Play() { }
        public void Stop() { }
        public void Emit(int count) { }
        public bool IsAlive() { return false; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Collider2D : Behaviour { }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    // No 2D physics: rays hit nothing.
    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return new RaycastHit2D(); }
    }

    public struct LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }, { "Pets", 8 },
        };
        public static int NameToLayer(string layerName) { return layerName != null && layers.TryGetValue(layerName, out int layer) ? layer : -1; }
    }
}
