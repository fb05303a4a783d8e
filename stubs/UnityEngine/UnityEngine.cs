// A stand-in for the Unity engine: the members that src/ and the host side call. No rendering and no collision
// geometry: the host holds the mouse buttons, starts and ends the contacts and steps the frames (Engine).
using System.Collections;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    /// <summary>
    /// Only null gives false here; Unity's operator also gives false for a destroyed object.
    /// </summary>
    public static implicit operator bool(Object o) => o != null;
}

public class GameObject : Object
{
    public string name;
    public string tag;
    public readonly Transform transform;
    internal readonly List<Component> components = new();

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Engine.objects.Add(this);
    }

    public bool activeSelf { get; private set; } = true;

    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

    public bool CompareTag(string tag) => this.tag == tag;
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string name => gameObject.name;

    public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

    public bool CompareTag(string tag) => gameObject.CompareTag(tag);

    /// <summary>
    /// This and GetComponentInChildren also search inactive objects; Unity's versions skip
    /// components on inactive objects by default.
    /// </summary>
    public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();

    public T GetComponentInChildren<T>() where T : class
    {
        T found = GetComponent<T>();
        foreach (Transform child in transform) found ??= child.GetComponentInChildren<T>();
        return found;
    }
}

public class MonoBehaviour : Component
{
    internal bool started;

    public void StartCoroutine(IEnumerator routine) => Engine.Run(routine);
}

// In the world: the parent's position plus its own offset; its own rotation about z, in degrees.
public class Transform : Component, IEnumerable
{
    private Vector3 offset;
    private float angle;
    private readonly List<Transform> children = new();

    public Transform parent { get; private set; }

    /// <summary>
    /// Unlike Unity, a parent's rotation moves neither a child's position nor its up.
    /// </summary>
    public Vector3 position
    {
        get => parent ? parent.position + offset : offset;
        set => offset = parent ? value + -parent.position : value;
    }

    public Vector3 eulerAngles => new(0f, 0f, angle);

    public Vector3 up => new(-(float)Math.Sin(angle * Math.PI / 180), (float)Math.Cos(angle * Math.PI / 180), 0f);

    /// <summary>
    /// Only the z part counts; Unity's Rotate also turns about x and y.
    /// </summary>
    public void Rotate(Vector3 eulers) => angle = ((angle + eulers.z) % 360f + 360f) % 360f;

    public void SetParent(Transform newParent)
    {
        Vector3 world = position;
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
        position = world;
    }

    public Transform GetChild(int index) => children[index];

    public IEnumerator GetEnumerator() => children.GetEnumerator();
}

public struct Vector2(float x, float y)
{
    public float x = x, y = y;

    public float magnitude => (float)Math.Sqrt(x * x + y * y);

    public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator *(Vector2 v, float f) => new(v.x * f, v.y * f);
    public static Vector2 operator -(Vector2 v) => v * -1f;
    public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);

    public override string ToString() => $"({x:F2}, {y:F2})";
}

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;

    public static Vector3 up => new(0f, 1f, 0f);
    public static Vector3 zero => new(0f, 0f, 0f);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator *(Vector3 v, float f) => new(v.x * f, v.y * f, v.z * f);
    public static Vector3 operator -(Vector3 v) => v * -1f;

    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Color(float r, float g, float b)
{
    /// <summary>
    /// Unlike Unity's Color, this has no alpha.
    /// </summary>
    public float r = r, g = g, b = b;

    public static Color white => new(1f, 1f, 1f);

    public override string ToString() => $"RGB({r:F2}, {g:F2}, {b:F2})";
}

public static class Mathf
{
    public static float Abs(float f) => Math.Abs(f);
    public static float Round(float f) => (float)Math.Round(f);
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

public class HeaderAttribute(string header) : Attribute
{
    public readonly string header = header;
}

public class SerializeField : Attribute { }

// Button 0 is the left, 1 the right.
public static class Input
{
    /// <summary>
    /// Button state comes only from Hold and shows from the next step; button 2, which Unity reads
    /// as the middle button, is out of range here.
    /// </summary>
    private static bool[] held = new bool[2], before = held, next = held;

    public static void Hold(bool left, bool right) => next = [left, right];

    internal static void NextFrame() => (before, held) = (held, next);

    public static bool GetMouseButton(int button) => held[button];
    public static bool GetMouseButtonDown(int button) => held[button] && !before[button];
    public static bool GetMouseButtonUp(int button) => !held[button] && before[button];
}

public static class Application
{
    public static bool hasQuit { get; private set; }

    /// <summary>
    /// Only sets the flag that the host loop checks; Unity's Quit closes the player and is ignored
    /// in the editor.
    /// </summary>
    public static void Quit() => hasQuit = true;
}

public class WaitForSeconds(float seconds)
{
    internal readonly float seconds = seconds;
}

public class Rigidbody2D : Component
{
    public Vector2 velocity;
    internal Vector2 force;

    public void AddForce(Vector2 force) => this.force += force;
}

// A surface: the straight line through its object's position, facing its transform's up.
public class Collider2D : Component { }

public class Collision2D
{
    public Collider2D collider;
    internal Vector2 normal;

    public GameObject gameObject => collider.gameObject;

    /// <summary>
    /// Any index gives the same single contact, holding only the normal; Unity's contacts also
    /// carry a point and more.
    /// </summary>
    public ContactPoint2D GetContact(int index) => new() { normal = normal };
}

public struct ContactPoint2D
{
    public Vector2 normal;
}

public struct RaycastHit2D
{
    public Collider2D collider;
    public Vector2 normal;
}

public static class Physics2D
{
    // The nearest surface that the ray meets from its front, beyond the origin and within the distance.
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
    {
        RaycastHit2D hit = new();
        foreach (Collider2D surface in Engine.All<Collider2D>())
        {
            Vector2 up = surface.transform.up;
            float facing = Vector2.Dot(direction, up);
            float along = (Vector2.Dot(surface.transform.position, up) - Vector2.Dot(origin, up)) / facing;
            if (facing < 0f && along > 0f && along <= distance)
            {
                distance = along;
                hit = new() { collider = surface, normal = up };
            }
        }
        return hit;
    }
}

public class SpriteRenderer : Component
{
    public int sortingOrder;
}

public class TrailRenderer : Component
{
    public Color startColor, endColor;
}

public class ParticleSystem : Component
{
    public bool isPlaying { get; private set; }

    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
}

public class CanvasGroup : Component
{
    public float alpha = 1f;
}

// The host side: the scene's objects, contacts and coroutines, and the frame of 0.02 s, also the fixed step.
public static class Engine
{
    private const float step = 0.02f;

    private class Contact
    {
        public Collider2D body, surface;
        public bool entered, ended;
    }

    internal static readonly List<GameObject> objects = new();
    private static readonly List<Contact> contacts = new();
    private static readonly List<(IEnumerator routine, int frame)> coroutines = new();

    public static int frameCount { get; private set; }

    public static void StartContact(Collider2D body, Collider2D surface) => contacts.Add(new() { body = body, surface = surface });

    public static void EndContact(Collider2D body, Collider2D surface) => contacts.FindAll(c => c.body == body && c.surface == surface).ForEach(c => c.ended = true);

    // One frame in Unity's order.
    public static void Step()
    {
        frameCount++;
        Input.NextFrame();
        // Step never sends Awake or OnEnable, which Unity calls before Start, and it runs
        // FixedUpdate exactly once per frame, where Unity runs it as often as the fixed step fits
        // into the elapsed time.
        foreach (MonoBehaviour behaviour in All<MonoBehaviour>().Where(b => !b.started))
        {
            behaviour.started = true;
            Send(behaviour, "Start");
        }
        Send("FixedUpdate");
        // Mass 1; a body in contact with a surface loses the part of its velocity that goes into it.
        foreach (Rigidbody2D body in All<Rigidbody2D>())
        {
            Vector2 velocity = body.velocity + body.force * step + new Vector2(0f, -9.81f * step);
            body.force = new();
            foreach (Contact contact in contacts.Where(c => !c.ended && c.body.GetComponentInParent<Rigidbody2D>() == body))
            {
                Vector2 normal = contact.surface.transform.up;
                velocity += normal * -Math.Min(0f, Vector2.Dot(velocity, normal));
            }
            body.velocity = velocity;
            Vector3 position = body.transform.position;
            body.transform.position = new(position.x + velocity.x * step, position.y + velocity.y * step, position.z);
        }
        foreach (Contact contact in contacts.ToList())
        {
            string message = contact.ended ? "OnCollisionExit2D" : contact.entered ? "OnCollisionStay2D" : "OnCollisionEnter2D";
            contact.entered = true;
            if (contact.ended) contacts.Remove(contact);
            Vector2 normal = contact.surface.transform.up;
            Send(contact.body.gameObject, message, new Collision2D { collider = contact.surface, normal = normal });
            Send(contact.surface.gameObject, message, new Collision2D { collider = contact.body, normal = -normal });
        }
        Send("Update");
        var due = coroutines.FindAll(c => c.frame <= frameCount);
        coroutines.RemoveAll(c => c.frame <= frameCount);
        due.ForEach(c => Run(c.routine));
        Send("LateUpdate");
    }

    // To the next yield: null resumes the next frame, WaitForSeconds the first frame after its time.
    internal static void Run(IEnumerator routine)
    {
        if (!routine.MoveNext()) return;
        float seconds = routine.Current is WaitForSeconds wait ? wait.seconds : 0f;
        coroutines.Add((routine, frameCount + Math.Max(1, (int)Math.Ceiling(seconds / step - 0.001f))));
    }

    internal static void Clear()
    {
        objects.Clear();
        contacts.Clear();
        coroutines.Clear();
    }

    internal static List<T> All<T>() where T : class => objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<T>()).ToList();

    private static void Send(string message) => objects.ToList().ForEach(o => Send(o, message));

    private static void Send(GameObject target, string message, params object[] arguments)
    {
        if (target.activeSelf) target.components.OfType<MonoBehaviour>().ToList().ForEach(b => Send(b, message, arguments));
    }

    // Found by name, private or public, as Unity does.
    private static void Send(MonoBehaviour behaviour, string message, params object[] arguments)
    {
        behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, arguments);
    }
}
