// A stand-in for the Unity engine's UI.
namespace UnityEngine.UI;

public class Slider : Component
{
    private float current;

    // Kept in 0..1, Unity's default range.
    public float value
    {
        get => current;
        set => current = Math.Clamp(value, 0f, 1f);
    }
}

public class Text : Component
{
    public string text;
}
