// A plain stand-in for the Unity engine, not Unity: what src/ and example/ call, with physics and microphone.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using M = System.Math;

namespace UnityEngine;

public class Object {
    internal bool destroyed;
    public static implicit operator bool(Object o) => o != null && !o.destroyed;
    public static T FindObjectOfType<T>() => FindObjectsOfType<T>().FirstOrDefault();
    public static T[] FindObjectsOfType<T>() => Engine.scene.Where(o => o.activeSelf).SelectMany(o => o.components)
        .OfType<T>().Where(c => c is not Behaviour { enabled: false }).ToArray();

    /// <summary>
    /// Unlike Unity, which applies the rotation it is given, this stub ignores the rotation and
    /// copies each component shallowly with MemberwiseClone.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
        var transform = new Transform { position = position, localScale = original.transform.localScale };
        var copy = new GameObject { tag = original.tag, layer = original.layer, transform = transform };
        foreach (var c in original.components) copy.Add((Component)c.MemberwiseClone());
        return copy;
    }

    /// <summary>
    /// Unity delays destruction until the end of the frame. This stub sends OnDestroy, marks the
    /// object destroyed and removes it from the scene at once.
    /// </summary>
    public static void Destroy(GameObject obj) {
        foreach (var c in obj.components) (c as MonoBehaviour)?.Send("OnDestroy");
        foreach (var o in obj.components.Append<Object>(obj)) o.destroyed = true;
        Engine.scene.Remove(obj);
    }
}

public class GameObject : Object {
    public string tag = "Untagged";
    public int layer;
    public Transform transform = new();
    public bool activeSelf { get; private set; } = true;
    internal List<Component> components = new();
    public GameObject() { Engine.scene.Add(this); }
    public void SetActive(bool value) => activeSelf = value;
    public bool CompareTag(string value) => tag == value;
    public T AddComponent<T>() where T : Component, new() => Add(new T());
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    internal T Add<T>(T c) where T : Component { c.gameObject = this; components.Add(c); return c; }
}

public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Transform { public Vector3 position, localScale = new(1, 1, 1); }
public class Behaviour : Component { public bool enabled = true; }
public class Camera : Behaviour { public float orthographicSize, aspect; }
public class Rigidbody2D : Component { public Vector2 velocity; internal Collider2D[] touching = { }; }
public class Collider2D : Component { }
public class Collision2D { public GameObject gameObject; }
public struct Quaternion { public static Quaternion identity; }

public class MonoBehaviour : Behaviour {
    public void StartCoroutine(IEnumerator routine) { if (routine.MoveNext()) Engine.coroutines.Add(routine); }
    internal bool live => enabled && gameObject.activeSelf && !destroyed;

    // Calls a message such as Update by name, as Unity does.
    internal void Send(string message, params object[] args) {
        if (live) GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
    }
}

public struct LayerMask { public int value; public static implicit operator int(LayerMask mask) => mask.value; }

public struct Vector2 { public float x, y; public Vector2(float x, float y) => (this.x, this.y) = (x, y); }

public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => new(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.z, b.z, t));
    public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
}

public static class Mathf {
    public static float Lerp(float a, float b, float t) => a + (b - a) * M.Clamp(t, 0f, 1f);
    public static float Abs(float f) => M.Abs(f);
}

public static class Random { public static float Range(float min, float max) => min + (float)System.Random.Shared.NextDouble() * (max - min); }

public static class Debug { public static void LogError(object message) => System.Console.Error.WriteLine(message); }
public static class WWW { public static string EscapeURL(string s) => System.Net.WebUtility.UrlEncode(s); }
public static class Time { public static int frameCount; }
public enum RuntimePlatform { LinuxPlayer, Android }
public enum UserAuthorization { Microphone }
public class AsyncOperation { }

public static class Application {
    public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
    public static bool userRefuses, quitRequested;
    public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) => new();
    public static bool HasUserAuthorization(UserAuthorization mode) => !userRefuses;
    /// <summary>
    /// This stub only prints the URL, where Unity would open it.
    /// </summary>
    public static void OpenURL(string url) => System.Console.WriteLine(url);
    /// <summary>
    /// This stub only sets a flag that the host loop checks, where Unity would close the player.
    /// </summary>
    public static void Quit() => quitRequested = true;
}

public static class Microphone {
    public static string[] devices = { "Microphone" };
    public static List<float> feed = new(); // heard from the start of recording on
    static AudioClip clip;
    public static int GetPosition(string device) => clip != null && device == devices[0] ? clip.head % clip.samples : 0;
    public static AudioClip Start(string device, bool loop, int lengthSec, int frequency) =>
        clip = new AudioClip { samples = lengthSec * frequency, frequency = frequency, startFrame = Time.frameCount };
}

public class AudioClip {
    public int samples, frequency;
    internal int startFrame;
    internal int head => (int)M.Round((Time.frameCount - startFrame) * Engine.step * frequency);

    public bool GetData(float[] data, int offset) {
        for (int k = 0; k < data.Length; k++) {
            int back = head - 1 - (offset + k) % samples, i = back < 0 ? -1 : head - 1 - back % samples; // last written there
            data[k] = i >= 0 && i < Microphone.feed.Count ? Microphone.feed[i] : 0f;
        }
        return true;
    }
}

public static class Physics2D {
    public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) => Object.FindObjectsOfType<Collider2D>()
        .FirstOrDefault(c => (layerMask & 1 << c.gameObject.layer) != 0 && Distance(c, point) <= radius);

    static double Distance(Collider2D c, Vector2 p) {
        Vector3 o = c.transform.position, s = c.transform.localScale;
        return M.Sqrt(M.Pow(M.Max(M.Abs(p.x - o.x) - s.x / 2, 0), 2) + M.Pow(M.Max(M.Abs(p.y - o.y) - s.y / 2, 0), 2));
    }

    // Bodies are points that fall, move and stay out of the boxes; their scripts hear of each new contact.
    internal static void Step() {
        var boxes = Object.FindObjectsOfType<Collider2D>();
        foreach (var body in Object.FindObjectsOfType<Rigidbody2D>()) {
            body.velocity.y -= 9.81f * Engine.step;
            Vector3 from = body.transform.position, to = from;
            (to.x, to.y) = (from.x + body.velocity.x * Engine.step, from.y + body.velocity.y * Engine.step);
            foreach (var box in boxes) {
                Vector3 o = box.transform.position, s = box.transform.localScale;
                if (M.Abs(to.x - o.x) >= s.x / 2 || M.Abs(to.y - o.y) >= s.y / 2) continue;
                if (from.y >= o.y + s.y / 2) (to.y, body.velocity.y) = (o.y + s.y / 2, 0);
                else (to.x, body.velocity.x) = (o.x + (from.x <= o.x ? -s.x : s.x) / 2, 0);
            }
            body.transform.position = to;
            var touching = boxes.Where(box => Distance(box, to) == 0).ToArray();
            foreach (var box in touching.Except(body.touching))
                foreach (var script in body.gameObject.components.OfType<MonoBehaviour>())
                    script.Send("OnCollisionEnter2D", new Collision2D { gameObject = box.gameObject });
            body.touching = touching;
        }
    }
}

// Unity's frame loop, run by the host.
public static class Engine {
    public const float step = 0.02f;
    internal static List<GameObject> scene = new();
    internal static List<IEnumerator> coroutines = new();
    static HashSet<MonoBehaviour> started = new();

    public static void RunFrame() {
        foreach (var b in Scripts()) if (b.live && started.Add(b)) b.Send("Start");
        // Unity may run FixedUpdate zero or several times a frame. Here it runs exactly once per
        // frame, before the physics step, with a fixed 0.02 s step.
        foreach (var b in Scripts()) if (started.Contains(b)) b.Send("FixedUpdate");
        Physics2D.Step();
        foreach (var b in Scripts()) if (started.Contains(b)) b.Send("Update");
        // The value a coroutine yields is ignored, so a yield such as WaitForSeconds resumes on
        // the next frame, unlike in Unity.
        foreach (var c in coroutines.ToArray()) if (!c.MoveNext()) coroutines.Remove(c);
        Time.frameCount++;
    }

    static MonoBehaviour[] Scripts() => scene.SelectMany(o => o.components).OfType<MonoBehaviour>().ToArray();
}
