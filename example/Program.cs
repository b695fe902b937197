// The host's part, which the engine and the scene files do in a build: it builds the scenes in
// code, sets the serialized fields as the scene loader would, wires the buttons as a scene would,
// runs the frames and reads the player's input as typed commands, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Game
{
    public static void Main()
    {
        Start();
        string line;
        while (!Engine.Quitting && (line = Console.ReadLine()) != null)
            Do(line);
    }

    // Registers the build list, loads its first scene, "UI", and runs the scene's first frame.
    public static void Start()
    {
        string[] names = new string[122];
        for (int i = 0; i < names.Length; i++)
            names[i] = i == 0 ? "UI" : "Level" + i;
        SceneManager.Register(names, Build);
        SceneManager.LoadScene(0);
        Engine.Step();
        Engine.Step();
    }

    // Runs one command, then one frame (wait: as many frames as the seconds take).
    public static void Do(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        try
        {
            switch (words.Length == 0 ? "" : words[0])
            {
                case "wait":
                    for (float t = Number(1); t > 0 && !Engine.Quitting; t -= Time.deltaTime)
                        Engine.Step();
                    return;
                case "down":
                case "move":
                    Input.mousePosition = new Vector3(Number(1), Number(2), 0);
                    if (words[0] == "down")
                        Input.Press(true);
                    break;
                case "up":
                    Input.Press(false);
                    break;
                case "click":
                    GameObject target = GameObject.Find(words[1]);
                    Button button = target == null ? null : target.GetComponent<Button>();
                    if (button == null)
                        Console.WriteLine("There is no button " + words[1] + ".");
                    else
                        button.onClick.Invoke();
                    break;
                case "key":
                    if (Enum.TryParse(words[1], out KeyCode key))
                        Input.Press(key);
                    else
                        Console.WriteLine("Unknown key: " + words[1]);
                    break;
                case "look":
                    Look();
                    break;
                default:
                    Console.WriteLine("Unknown command: " + line);
                    break;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
            Console.WriteLine("Cannot read: " + line);
        }
        Engine.Step();
    }

    static void Look()
    {
        foreach (GameObject g in Engine.Live())
        {
            string line = g.name + " " + g.transform.position;
            Text text = g.GetComponent<Text>();
            Image image = g.GetComponent<Image>();
            MeshRenderer meshRenderer = g.GetComponent<MeshRenderer>();
            if (text != null)
                line += " \"" + text.text + "\" " + text.color;
            if (image != null)
                line += " " + image.color + (image.sprite == null ? "" : " " + image.sprite.name);
            if (meshRenderer != null)
                line += " " + meshRenderer.sharedMaterial.color;
            Console.WriteLine(line);
        }
    }

    // Every level is built alike.
    static void Build(int index)
    {
        GameObject cam = Make("Main Camera", null, 0, 20, 0);
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.AddComponent<CameraShake>();

        Material blockMaterial = new Material { name = "Block" }, bgMaterial = new Material { name = "Background" };
        GameObject ground = Make("Ground", null, 0, -1, 0);
        ground.layer = 8;
        ground.transform.localScale = new Vector3(100, 1, 100);
        ground.AddComponent<BoxCollider>();
        ground.AddComponent<MeshRenderer>().sharedMaterial = bgMaterial;

        GameObject soundManager = new GameObject("SoundManager");
        Add<SoundManager>(soundManager, ("musicAudio", Make("Music", soundManager).AddComponent<AudioSource>()),
            ("SFXAudio", Make("SFX", soundManager).AddComponent<AudioSource>()), ("win", Clip("win")), ("lose", Clip("lose")),
            ("playerUp", Clip("playerUp")), ("playerDown", Clip("playerDown")));
        List<Stage> stages = new List<Stage>();
        Add<GameManager>(Make("GameManager", null), ("stages", stages), ("soundManagerPrefab", Engine.Prefab(soundManager)));

        GameObject destroyEffect = new GameObject("DestroyEffect");
        destroyEffect.AddComponent<DestroyOverTime>().lifeTime = 1;
        ColorManager.ColorSet[] colorSets =
        {
            new ColorManager.ColorSet { normalColor = new Color(0.2f, 0.6f, 1, 1), dangerColor = new Color(1, 0.2f, 0.2f, 1) },
            new ColorManager.ColorSet { normalColor = new Color(0.3f, 0.9f, 0.4f, 1), dangerColor = new Color(1, 0.5f, 0, 1) }
        };
        Color[] bgColors = { new Color(0.95f, 0.95f, 0.9f, 1), new Color(0.2f, 0.2f, 0.3f, 1) };
        Add<ColorManager>(Make("ColorManager", null), ("colorSets", colorSets), ("bgColors", bgColors),
            ("colorBlockMaterial", blockMaterial), ("bgMaterial", bgMaterial)).destroyEffect = Engine.Prefab(destroyEffect);

        BuildUi();
        Make("Will_GameManager", null).AddComponent<Will_GameManager>();
        GameObject boundary = Make("GameBoundary", null, -6, 0, 0);
        boundary.tag = "GameBoundary";
        boundary.transform.localScale = new Vector3(1, 1, 40);
        boundary.AddComponent<BoxCollider>();

        for (int s = 0; s < 2; s++)
        {
            // The stage stands above the floor: the figure flies up to its Finish.
            GameObject stage = Make("Stage" + (s + 1), null, 20 * s, 2, 0);
            GameObject figure = Make("Player", stage, 0, -2, 0);
            figure.tag = "Player";
            figure.AddComponent<Rigidbody>();
            figure.AddComponent<BoxCollider>();
            Player player = Add<Player>(figure, ("groundMask", new LayerMask { value = 1 << ground.layer }), ("anim", figure.AddComponent<Animator>()));
            GameObject blocks = Make("Blocks", figure);
            blocks.AddComponent<ColorBlockManager>();
            // B is joined to the figure only through A.
            Block(blocks, "BlockA", 0, 1, blockMaterial);
            Block(blocks, "BlockB", 0, 2, blockMaterial);
            Block(blocks, "BlockC", -1, 0, blockMaterial);
            Make("Finish", stage).AddComponent<BoxCollider>().gameObject.tag = "Finish";
            Obstacle(stage, ObstacleType.Horizontal, 0, -5, 5);
            Obstacle(stage, ObstacleType.Vertical, 3, 1, 1);
            if (s == 0)
                player.enabled = false;
            else
                figure.SetActive(false);
            stages.Add(stage.AddComponent<Stage>());
        }
    }

    static void BuildUi()
    {
        UiManager ui = Make("UiManager", null).AddComponent<UiManager>();
        GameObject canvas = Make("Canvas", null);
        ui.lvNumber = Make("lvNumber", canvas).AddComponent<Text>();
        ui.back = Make("back", canvas).AddComponent<Image>();
        ui.menu = Make("Menu", canvas);
        Button("Start", ui.menu, ui.StartGame);
        Button("Continue", ui.menu, ui.Continue);
        Button("Quit", ui.menu, null).AddComponent<ADInterface>().AdTypeSelect = ADType.退出接口;
        GameObject noAds = Button("NoAds_btn", ui.menu, null);
        noAds.AddComponent<Animator>();
        noAds.AddComponent<ADInterface>().AdTypeSelect = ADType.广告接口;
        GameObject soundButton = Button("Sound_btn", ui.menu, ui.Sound);
        soundButton.AddComponent<Animator>();
        ui.sound = soundButton.AddComponent<Image>();
        ui.soundOn = new Sprite { name = "soundOn" };
        ui.soundOff = new Sprite { name = "soundOff" };
        ui.gameplay = Hidden(Make("Gameplay", canvas));

        ui.lvCompleted = Hidden(Make("lvCompleted", canvas)).AddComponent<Text>();
        ui.tapContinue = Hidden(Make("tapContinue", canvas)).AddComponent<Text>();
        ui.tapContinue.gameObject.AddComponent<Animator>();
        ui.watchAdBtn = Hidden(Button("watchAdBtn", canvas, ui.ButtonRevive));
        ui.watchAdBtn.AddComponent<Animator>();
        ui.watchAdBtn.AddComponent<ADInterface>().AdTypeSelect = ADType.广告视频接口;
        Make("adIcon", ui.watchAdBtn).AddComponent<Image>();
        ui.reviveCount = Make("reviveCount", ui.watchAdBtn).AddComponent<Text>();
        ui.tapToContinue = Hidden(Button("tapToContinue", canvas, ui.ButtonRestart));
        ui.tapToContinue_c = Hidden(Button("tapToContinue_c", canvas, ui.ButtonNextLevel));
        ui.tapToContinue_c.AddComponent<ADHelperActive>().AdTypeSelect = ADType.广告接口;
    }

    static void Block(GameObject blocks, string name, float x, float z, Material material)
    {
        GameObject block = Make(name, blocks, x, 0, z);
        block.AddComponent<BoxCollider>();
        MeshRenderer meshRenderer = block.AddComponent<MeshRenderer>();
        meshRenderer.sharedMaterial = material;
        Add<ColorBlock>(block, ("myRenderer", meshRenderer));
    }

    static void Obstacle(GameObject stage, ObstacleType type, float x, float z, int horizontalArea)
    {
        GameObject obstacle = Make(type + "Obstacle", stage, x, -2, z);
        GameObject area = Make("Area", obstacle);
        area.tag = "Danger";
        area.AddComponent<BoxCollider>();
        Add<Obstacle>(obstacle, ("type", type), ("horizontalArea", horizontalArea), ("area", area.AddComponent<SpriteRenderer>()),
            ("box", Saw("BoxSaw", obstacle)), ("round", Saw("RoundSaw", obstacle)));
    }

    static GameObject Saw(string name, GameObject obstacle)
    {
        GameObject saw = Make(name, obstacle);
        saw.tag = "Obstacle";
        saw.AddComponent<Rigidbody>();
        saw.AddComponent<BoxCollider>();
        return saw;
    }

    static GameObject Button(string name, GameObject parent, UnityAction onClick)
    {
        GameObject g = Make(name, parent);
        Button button = g.AddComponent<Button>();
        if (onClick != null)
            button.onClick.AddListener(onClick);
        return g;
    }

    static GameObject Make(string name, GameObject parent, float x = 0, float y = 0, float z = 0)
    {
        GameObject g = new GameObject(name);
        if (parent != null)
            g.transform.SetParent(parent.transform);
        g.transform.localPosition = new Vector3(x, y, z);
        return g;
    }

    static GameObject Hidden(GameObject g)
    {
        g.SetActive(false);
        return g;
    }

    static AudioClip Clip(string name) => new AudioClip { name = name };

    // Adds a component and sets its serialized fields, private ones too, as the scene loader does.
    public static T Add<T>(GameObject g, params (string field, object value)[] fields) where T : Component, new()
    {
        T component = g.AddComponent<T>();
        foreach (var (field, value) in fields)
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
        return component;
    }
}
