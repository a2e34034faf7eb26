// Stand-in for Unity (UnityEngine): camera projection, renderers, materials, particles, canvas group, the Android plugin.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [field: SerializeField] public float fieldOfView { get; set; } = 60;
    }

    public static class RectTransformUtility
    {
        /// Perspective projection through the camera's transform and vertical field of view, in pixels from the bottom left.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (!cam) return worldPoint;
            var p = Quaternion.Inverse(cam.transform.rotation) * (worldPoint - cam.transform.position);
            var f = Screen.height / 2f / (float)Math.Tan(cam.fieldOfView * Math.PI / 360);
            return new Vector2(Screen.width / 2f + p.x / p.z * f, Screen.height / 2f + p.y / p.z * f);
        }
    }

    public sealed class Material : Object
    {
        public Color color { get; set; } = Color.white;
    }

    public sealed class Sprite : Object { }

    public class Renderer : Component
    {
        [SerializeField] Material[] sharedMaterials = new Material[0];
        bool instanced;

        /// As in Unity, the first read gives this renderer its own copies of the shared materials.
        public Material[] materials
        {
            get
            {
                if (!instanced) sharedMaterials = Array.ConvertAll(sharedMaterials, m => m ? new Material { name = m.name, color = m.color } : m);
                instanced = true;
                return sharedMaterials;
            }
            set => sharedMaterials = value;
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class TrailRenderer : Renderer
    {
        [field: SerializeField] public float startWidth { get; set; } = 1;
        [field: SerializeField] public float time { get; set; } = 5;
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public sealed class CanvasGroup : Behaviour
    {
        [field: SerializeField] public float alpha { get; set; } = 1;
    }

    /// Stands in for the game's Android plugin (com.jni.CallbackHelper): prints each call, shows no ad, and gameExit quits.
    public class AndroidJavaObject : IDisposable
    {
        readonly string className;
        public AndroidJavaObject(string className) { this.className = className; }

        public void CallStatic(string methodName, params object[] args)
        {
            Console.Out.WriteLine($"android: {className}.{methodName}({string.Join(", ", args)})");
            if (methodName == "gameExit") Core.quit = true;
        }

        /// No Java reference is held, so there is nothing to release.
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
