// A stand-in for the Unity engine's scene loading.
namespace UnityEngine.SceneManagement;

public struct Scene
{
    public string name;
}

public static class SceneManager
{
    private static readonly Dictionary<string, Action> builders = new();
    private static Scene active;

    public static void AddScene(string name, Action build) => builders[name] = build;

    public static Scene GetActiveScene() => active;

    // Removes every object, contact and coroutine and builds the scene again.
    public static void LoadScene(string sceneName)
    {
        Engine.Clear();
        active.name = sceneName;
        builders[sceneName]();
    }
}
