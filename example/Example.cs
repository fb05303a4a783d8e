// The engine's part: builds the scene "Main" in code and runs it on standard input, one line per step (README).
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Example
{
    /// <summary>
    /// Set only by Build, so they always point at the objects of the latest load; Play, Status and
    /// the tests reach the scene through them.
    /// </summary>
    public static PlayerController player;
    public static FollowCamera camera;
    public static Collider2D floor, goal;

    /// <summary>
    /// Stops at the end of input or once a step has called Application.Quit, and writes one status
    /// line after every input line, the quitting one included.
    /// </summary>
    public static void Main()
    {
        Start();
        string line;
        while (!Application.hasQuit && (line = Console.ReadLine()) != null)
        {
            Play(line);
            Console.WriteLine(Status());
        }
    }

    /// <summary>
    /// Build is handed to AddScene under the same name that LoadScene then asks for; the tests call
    /// Start again to begin each run anew.
    /// </summary>
    public static void Start()
    {
        SceneManager.AddScene("Main", Build);
        SceneManager.LoadScene("Main");
    }

    // Contacts first, then N frames with the named buttons held, then the menu's button.
    public static void Play(string line)
    {
        // For example "40 left leave" ends the board's floor contact, holds the left button and
        // steps 40 frames, while an empty line steps one frame with both buttons released.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Collider2D board = player.GetComponent<Collider2D>();
        if (words.Contains("land")) Engine.StartContact(board, floor);
        if (words.Contains("leave")) Engine.EndContact(board, floor);
        if (words.Contains("crash")) Engine.StartContact(player.playerSprite.GetComponent<Collider2D>(), floor);
        if (words.Contains("goal")) Engine.StartContact(board, goal);
        // The buttons show from the first frame stepped, because each step moves this state into
        // place, so a press counts as newly down only on that first frame.
        Input.Hold(words.Contains("left"), words.Contains("right"));
        // A line that doesn't start with a number steps once; "0" or a negative count steps no
        // frames and leaves the contacts and buttons for the next line.
        int frames = words.Length > 0 && int.TryParse(words[0], out int n) ? n : 1;
        for (int i = 0; i < frames; i++) Engine.Step();
        // Runs after the frames, so in "crash restart" the crash is stepped before the reload.
        if (words.Contains("restart")) player.ReloadScene();
        if (words.Contains("quit")) player.QuitGame();
    }

    public static string Status()
    {
        // Reads objects by Build's child order: the camera's first child is Background, whose
        // fourth child is Hills, and the menu's first child is Title; the title is added only
        // while the menu is active.
        GameObject menu = player.UIMenu;
        return $"frame {Engine.frameCount} position {player.transform.position} velocity {player.GetComponent<Rigidbody2D>().velocity}"
            + $" angle {player.transform.eulerAngles.z:F1} glide {player.UIGlideBar.GetComponent<Slider>().value:F2}"
            + $" alpha {player.UIGlideBar.GetComponent<CanvasGroup>().alpha:F2} scarf {player.playerSprite.GetComponent<TrailRenderer>().startColor}"
            + $" snow {(player.GetComponentInChildren<ParticleSystem>().isPlaying ? "on" : "off")} camera {camera.transform.position}"
            + $" hills {camera.transform.GetChild(0).GetChild(3).position.x:F3} rider {player.playerSprite.transform.position}"
            + (menu.activeSelf ? " menu " + menu.transform.GetChild(0).GetComponent<Text>().text : "");
    }

    private static void Build()
    {
        GameObject playerObject = Create("Player", null, 0f, 1f);
        playerObject.tag = "Player";
        playerObject.AddComponent<Rigidbody2D>();
        playerObject.AddComponent<Collider2D>();
        GameObject sprite = Create("Sprite", playerObject, 0f, 1.5f);
        sprite.AddComponent<Collider2D>();
        TrailRenderer scarf = sprite.AddComponent<TrailRenderer>();
        scarf.startColor = scarf.endColor = Color.white;
        sprite.AddComponent<PlayerColliderController>();
        Create("Snow", playerObject, 0f, 1f).AddComponent<ParticleSystem>();

        GameObject cameraObject = Create("Main Camera", null, 0f, 3f, -10f);
        camera = cameraObject.AddComponent<FollowCamera>();
        camera.player = playerObject;
        camera.verticalOffset = 2f;
        GameObject background = Create("Background", cameraObject, 0f, 3f);
        background.AddComponent<BackgroundController>().parallaxMagnitude = 100f;
        string[] layers = { "Sky", "Moon", "Mountains", "Hills" };
        // Sky, Moon, Mountains and Hills get sorting orders -4 to -1 in turn, and Hills stays
        // child 3, which Status reads.
        for (int i = 0; i < layers.Length; i++) Create(layers[i], background, 0f, 3f).AddComponent<SpriteRenderer>().sortingOrder = i - layers.Length;

        // Downhill to the right; the goal stands across the slope 50 units down it.
        GameObject floorObject = Create("Floor", null);
        floorObject.tag = "Floor";
        // A turn of -20 degrees gives an up of (0.34, 0.94), so the surface drops 0.36 for each
        // unit to the right.
        floorObject.transform.Rotate(new Vector3(0f, 0f, -20f));
        floor = floorObject.AddComponent<Collider2D>();
        // At x = 50 the floor line lies at -50 tan 20° ≈ -18.2, so the goal stands on it; the 90
        // degree turn sets its up to (-1, 0), facing a rider who comes from the left.
        GameObject goalObject = Create("Goal", null, 50f, -18.2f);
        goalObject.transform.Rotate(new Vector3(0f, 0f, 90f));
        goal = goalObject.AddComponent<Collider2D>();
        goalObject.AddComponent<WinController>();

        GameObject glideBar = Create("GlideBar", null);
        glideBar.AddComponent<Slider>();
        glideBar.AddComponent<CanvasGroup>().alpha = 0f;
        GameObject menu = Create("Menu", null);
        Create("Title", menu).AddComponent<Text>();
        menu.SetActive(false);

        // Every field is set here, inside Build and before Play steps any frame, and Engine.Step
        // is where Start is sent.
        player = playerObject.AddComponent<PlayerController>();
        player.enableManualBoosting = true;
        player.rotationVector = new Vector3(0f, 0f, 5f);
        player.airCorrectionRotationVector = new Vector3(0f, 0f, 2f);
        player.backflipBoostDuration = 1f;
        player.backflipGlideGain = 0.5f;
        player.glideUsagePerTick = 0.002f;
        player.minimumSpeed = 5f;
        player.glideScarfColor = new Color(0f, 0.5f, 1f);
        player.playerSprite = sprite;
        player.UIGlideBar = glideBar;
        player.UIMenu = menu;
        player.jumpForceMagnitude = 300f;
        player.glideForceMagnitude = 8f;
        player.downwardForce = 20f;
        player.speedBoostForce = 10f;
        player.minimumSpeedBoostForce = 10f;
    }

    // At (x, y, z) in the world.
    private static GameObject Create(string name, GameObject parent, float x = 0f, float y = 0f, float z = 0f)
    {
        GameObject created = new GameObject(name);
        // Setting the position after SetParent makes x, y and z world coordinates; a null parent
        // leaves the object at the top level.
        created.transform.SetParent(parent?.transform);
        created.transform.position = new Vector3(x, y, z);
        return created;
    }
}
