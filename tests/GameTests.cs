/*
 * Tests that start the game afresh for each case and drive it through Game.Do text commands
 * (click, down/move/up drags, wait, key) on an Engine that is reset before every test. They check
 * results from scene objects, singletons, PlayerPrefs and the captured console log. The helpers
 * below build drag command strings, step the engine until a condition holds, and compare positions
 * with a small tolerance. Engine, PlayerPrefs and Console.Out are shared static state, so the
 * tests must run one at a time.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Minimal SingleMono subclass with no other use, so a singleton type with no earlier instance can
/// be checked.
/// </summary>
public class Probe : SingleMono<Probe> { }

// Each test starts the example's game anew and drives it as the host does.
public class GameTests
{
    /// <summary>
    /// Collects everything written to the console after the constructor redirects it; tests look
    /// for log lines such as [sound], [vibrate] and [Android] in it.
    /// </summary>
    StringWriter output = new StringWriter();

    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before every test and no
    /// scene, saved level or sound setting carries over.
    /// </summary>
    public GameTests()
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        System.Console.SetOut(output);
    }

    UiManager Ui => UiManager.Instance;
    string Out => output.ToString();

    /// <summary>
    /// An argument may hold several newline-separated commands, as Drag returns four; each one is
    /// passed to Game.Do in order.
    /// </summary>
    void Run(params string[] commands)
    {
        foreach (string line in commands.SelectMany(c => c.Split('\n')))
            Game.Do(line);
    }

    /// <summary>
    /// Presses at (x, y), moves to the target, releases, then waits; for example Drag(0, 0, 3, 0,
    /// 2) yields down 0 0, move 3 0, up, wait 2.
    /// </summary>
    static string Drag(float x, float y, float toX, float toY, float seconds) => $"down {x} {y}\nmove {toX} {toY}\nup\nwait {seconds}";

    // Cuts A (B falls with it) on the rising saw, then C on the sweeping one; the figure then flies to the finish.
    static string ClearStage(int x) => Drag(x, 0, x + 3, 0, 8) + "\n" + Drag(x + 3, 0, x + 3, -5, 12);

    /// <summary>
    /// Throws if no object of that name exists, because Find then returns null.
    /// </summary>
    static Vector3 At(string name) => GameObject.Find(name).transform.position;

    /// <summary>
    /// Allows a distance of 0.05 for positions reached by movement, and reports the actual position
    /// on failure.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.05f, "at " + actual);

    /// <summary>
    /// Steps at most 1000 frames and stops as soon as done returns true; it does not fail by
    /// itself, so the following assertions show a timeout.
    /// </summary>
    static void Until(System.Func<bool> done)
    {
        for (int i = 0; i < 1000 && !done(); i++)
            Engine.Step();
    }

    /// <summary>
    /// Clears wasChecked on every block in the scene before reading Connected, so each query starts
    /// with no block flagged.
    /// </summary>
    static bool Joined(ColorBlock block)
    {
        foreach (ColorBlock c in Object.FindObjectsOfType<ColorBlock>())
            c.wasChecked = false;
        return block.Connected;
    }

    [Fact]
    public void StartResumesTheSavedLevelWithOneSoundManager()
    {
        // With level index 5 saved, the loaded scene has build index 5 and the label shows 6, one
        // more than the index.
        PlayerPrefs.SetInt("lastLevel", 5);
        Game.Start();
        Run("wait 1");
        Assert.Equal(5, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal("关卡 6", Ui.lvNumber.text);
        Assert.Single(Object.FindObjectsOfType<SoundManager>());
        Assert.Equal(0, Ui.back.color.a);
        Assert.Equal(ColorManager.Instance.GetNormalColor, GameObject.Find("BlockA").GetComponent<MeshRenderer>().sharedMaterial.color);
        Assert.Equal(1, PlayerPrefs.GetInt("lvNumber"));
    }

    [Fact]
    public void StartButtonBeginsPlay()
    {
        // The resumed level has started before the first click.
        PlayerPrefs.SetInt("lastLevel", 5);
        Game.Start();
        // The Player is found before the click so its enabled flag can be checked afterwards.
        Player player = GameObject.Find("Player").GetComponent<Player>();
        Run("click Start");
        Assert.False(Ui.menu.activeSelf);
        Assert.True(Ui.gameplay.activeSelf);
        Assert.True(player.enabled);
        Assert.Equal(GameState.Gameplay, GameManager.Instance.State);
        Assert.Equal("soundOn", Ui.sound.sprite.name);
    }

    [Fact]
    public void DragMovesFigureAndBlocksOntoWholeCellsOnlyInPlay()
    {
        Game.Start();
        // Before Start is clicked the drag has no effect: the figure stays at the origin and no
        // sound is logged.
        Run(Drag(0, 0, 3, 0, 2));
        Assert.Equal(Vector3.zero, At("Player"));
        Assert.DoesNotContain("[sound]", Out);
        // Dragging by (-2.4, 2.4) moves the figure to whole cells (-2, 0, 2); screen y maps to
        // world z, and BlockA moves one cell ahead of the figure along z, to (-2, 0, 3).
        Run("click Start", Drag(1, 0, -1.4f, 2.4f, 3));
        Near(new Vector3(-2, 0, 2), At("Player"));
        Near(new Vector3(-2, 0, 3), At("BlockA"));
        Assert.Contains("[sound] playerUp", Out);
        Assert.Contains("[sound] playerDown", Out);
    }

    [Fact]
    public void SawsLayThemselvesOutAndSweep()
    {
        Game.Start();
        // Each saw shows one of child 1 or child 2: the horizontal one uses child 2 and the
        // vertical one child 1.
        Transform horizontal = GameObject.Find("HorizontalObstacle").transform, vertical = GameObject.Find("VerticalObstacle").transform;
        Assert.False(horizontal.GetChild(1).gameObject.activeSelf);
        Assert.True(horizontal.GetChild(2).gameObject.activeSelf);
        Assert.True(vertical.GetChild(1).gameObject.activeSelf);
        Assert.False(vertical.GetChild(2).gameObject.activeSelf);
        Assert.Equal(5, horizontal.GetChild(0).GetComponent<SpriteRenderer>().size.x);
        Near(new Vector3(4.9f, 0.9f, 3), horizontal.GetChild(0).GetComponent<BoxCollider>().size);
        Near(new Vector3(2, 0, -5), horizontal.GetChild(2).position);
        Near(new Vector3(3, 5, 1), vertical.GetChild(1).position);
        // After pi seconds the horizontal saw has gone from x 2 to x -2, and the vertical saw from
        // height 5 to 0.
        Run($"wait {Mathf.PI}");
        Near(new Vector3(-2, 0, -5), horizontal.GetChild(2).position);
        Near(new Vector3(3, 0, 1), vertical.GetChild(1).position);
    }

    [Fact]
    public void ObstacleOfTwoRowsUsesTheBoxSawBetweenHorizontalEnds()
    {
        GameObject obstacle = new GameObject("Obstacle"), area = new GameObject("Area"), box = new GameObject("Box"), round = new GameObject("Round");
        // The obstacle stays inactive while Game.Add sets its fields, so it lays itself out only
        // when activated with every field set.
        obstacle.SetActive(false);
        foreach (GameObject part in new[] { area, box, round })
            part.transform.SetParent(obstacle.transform);
        area.AddComponent<BoxCollider>();
        box.AddComponent<Rigidbody>();
        Game.Add<Obstacle>(obstacle, ("verticalArea", 2), ("horizontalArea", 4), ("area", area.AddComponent<SpriteRenderer>()), ("box", box), ("round", round));
        obstacle.SetActive(true);
        // With 2 rows and 4 columns the box saw is used, scaled to depth 2 and placed at x 1.5.
        Assert.True(box.activeSelf);
        Assert.False(round.activeSelf);
        Near(new Vector3(1, 1, 2), box.transform.localScale);
        Near(new Vector3(1.5f, 0, 0), box.transform.position);
    }

    [Fact]
    public void SawCutsABlockAndTheBlocksCutOffFallWithIt()
    {
        Game.Start();
        // The drag has no wait, so Until steps frames until the saw has removed BlockA.
        Run("click Start", Drag(0, 0, 3, 0, 0));
        Until(() => GameObject.Find("BlockA") == null);
        Assert.NotNull(GameObject.Find("DestroyEffect(Clone)"));
        // After 1.5 seconds the cut-off BlockB and the effect are gone while BlockC remains, and
        // two 50 ms vibrations have been logged.
        Run("wait 1.5");
        Assert.Null(GameObject.Find("BlockB"));
        Assert.NotNull(GameObject.Find("BlockC"));
        Assert.Null(GameObject.Find("DestroyEffect(Clone)"));
        Assert.Equal(2, Regex.Matches(Out, @"\[vibrate\] 50 ms").Count);
    }

    [Fact]
    public void BlocksCountAsJoinedThroughSideNeighboursOnly()
    {
        Game.Start();
        ColorBlock a = GameObject.Find("BlockA").GetComponent<ColorBlock>(), b = GameObject.Find("BlockB").GetComponent<ColorBlock>();
        Assert.True(Joined(b));
        // BlockD sits at (1, 0, -1), touching the others only diagonally, so it must not count as
        // joined.
        GameObject diagonal = new GameObject("BlockD");
        diagonal.transform.SetParent(GameObject.Find("Blocks").transform);
        diagonal.transform.localPosition = new Vector3(1, 0, -1);
        diagonal.AddComponent<BoxCollider>();
        ColorBlock d = diagonal.AddComponent<ColorBlock>();
        d.LookForNeighbours();
        Assert.False(Joined(d));
        Object.Destroy(a.gameObject);
        // Destroy takes effect at the end of a frame, hence the short wait before B is checked.
        Run("wait 0.02");
        Assert.False(Joined(b));
        Assert.True(Joined(GameObject.Find("BlockC").GetComponent<ColorBlock>()));
    }

    [Fact]
    public void BlockInASawsAreaTakesTheDangerColourUntilItLeaves()
    {
        Game.Start();
        MeshRenderer c = GameObject.Find("BlockC").GetComponent<MeshRenderer>();
        // Moving to (3, -4) brings BlockC into a saw's area; moving back up by 2 restores the
        // normal colour.
        Run("click Start", Drag(0, 0, 3, -4, 3));
        Assert.Equal(ColorManager.Instance.GetDangerColor, c.sharedMaterial.color);
        Run(Drag(3, -4, 3, -2, 3));
        Assert.Equal(ColorManager.Instance.GetNormalColor, c.sharedMaterial.color);
    }

    [Fact]
    public void ClearingBothStagesCompletesTheLevel()
    {
        Game.Start();
        Run("click Start", ClearStage(0));
        // Clearing Stage1 sets Fly on its first child's Animator and moves play to Stage2 without
        // leaving Gameplay.
        Assert.True(GameObject.Find("Stage1").transform.GetChild(0).GetComponent<Animator>().GetBool("Fly"));
        Assert.Equal("Stage2", GameManager.Instance.currentStage.name);
        Assert.Equal(GameState.Gameplay, GameManager.Instance.State);
        // The second stage is laid out 20 units further along x, so the same two drags are shifted
        // by 20.
        Run(Drag(20, 0, 23, 0, 8), Drag(23, 0, 23, -5, 0));
        Until(() => Ui.isLevelCompleted);
        Run("wait 0.5");
        // The message fades in: below half opacity 0.5 seconds after completion and fully opaque
        // two seconds later.
        Assert.True(Ui.lvCompleted.color.a < 0.5f, "the text fades in");
        Run("wait 2");
        Assert.Equal(1, Ui.lvCompleted.color.a);
        Assert.Equal("关卡通过", Ui.lvCompleted.text);
        Assert.Contains("[sound] win", Out);
        Assert.Contains("展示广告", Out);
        Assert.Equal(1, PlayerPrefs.GetInt("lastLevel"));
    }

    [Fact]
    public void WinningTheLastLevelSavesAndLoadsLevelOne()
    {
        // Index 121 is saved; finishing it stores 1, and the continue tap loads build index 1.
        PlayerPrefs.SetInt("lastLevel", 121);
        Game.Start();
        Run("click Start");
        GameManager.Instance.NextStage();
        GameManager.Instance.NextStage();
        Assert.Equal(1, PlayerPrefs.GetInt("lastLevel"));
        Run("wait 0.1", "click tapToContinue_c", "wait 0.1");
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void LevelCompleteTapLoadsTheNextLevel()
    {
        Game.Start();
        Run("click Start");
        // Two NextStage calls finish level 0 without dragging.
        GameManager.Instance.NextStage();
        GameManager.Instance.NextStage();
        Ui.tapToContinue_c.GetComponent<Button>().onClick.Invoke();
        Run("wait 0.1");
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal("关卡 2", Ui.lvNumber.text);
    }

    [Fact]
    public void TouchingASawEndsTheGame()
    {
        Game.Start();
        Run("click Start", Drag(0, 0, 0, 1, 2), Drag(0, 1, 3, 1, 0));
        Until(() => GameManager.Instance.State == GameState.Menu);
        // The camera reaches (0, 20, 0) only some time after the state turns to Menu, not at once.
        Assert.NotEqual(new Vector3(0, 20, 0), At("Main Camera"));
        Run("wait 1");
        Assert.Equal(new Vector3(0, 20, 0), At("Main Camera"));
        Assert.Equal("游戏结束", Ui.lvCompleted.text);
        Assert.True(Ui.watchAdBtn.activeSelf);
        Assert.Equal("3", Ui.reviveCount.text);
        Assert.Contains("[sound] lose", Out);
        Assert.Contains("[Android] ShowAD", Out);
    }

    [Fact]
    public void ReviveThreeTimesThenCannotRevive()
    {
        Game.Start();
        Run("click Start");
        for (int left = 3; left > 0; left--)
        {
            // Dragging 6 units left for 2 seconds ends the game; the label shows the revives left,
            // and each ad revive returns the figure near the origin.
            Run(Drag(0, 0, -6, 0, 2));
            Assert.Equal(left.ToString(), Ui.reviveCount.text);
            Run("click watchAdBtn");
            Assert.False(Ui.lvCompleted.gameObject.activeSelf);
            Assert.True(At("Player").magnitude < 0.5f);
        }
        Assert.Equal(3, Regex.Matches(Out, "ShowVideoAD").Count);
        // A fourth loss after three revives logs the refusal and hides the button's first child.
        Run(Drag(0, 0, -6, 0, 2));
        Assert.Contains("不能复活了", Out);
        Assert.False(Ui.watchAdBtn.transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void GameOverTapRestartsTheLevelOnlyInMenu()
    {
        Game.Start();
        GameManager first = GameManager.Instance;
        Run("click Start");
        // During play the game-over tap does nothing, so the GameManager is unchanged; after a
        // loss it reloads the level with a new GameManager.
        Ui.tapToContinue.GetComponent<Button>().onClick.Invoke();
        Run("wait 0.1");
        Assert.Same(first, GameManager.Instance);
        Run(Drag(0, 0, -6, 0, 2), "click tapToContinue", "wait 0.1");
        Assert.NotSame(first, GameManager.Instance);
        Assert.Equal(GameState.Menu, GameManager.Instance.State);
        Assert.Equal(Vector3.zero, At("Player"));
    }

    [Fact]
    public void SoundSwitchIsSavedAndKept()
    {
        Game.Start();
        Assert.Equal("soundOn", Ui.sound.sprite.name);
        // Sound is switched off before play, so no [sound] line appears and 0 is saved;
        // Engine.Reset does not clear PlayerPrefs, so the setting survives the restarts.
        Run("click Sound_btn", "click Start", Drag(0, 0, -2, 2, 1), Drag(-2, 2, -6, 2, 2));
        Assert.Equal(0, PlayerPrefs.GetInt("sound"));
        Assert.DoesNotContain("[sound]", Out);
        Run("click tapToContinue", "wait 0.1");
        Assert.Equal("soundOff", Ui.sound.sprite.name);
        Engine.Reset();
        Game.Start();
        Run("click Start", Drag(0, 0, -2, 2, 1));
        Assert.DoesNotContain("[sound]", Out);
        Engine.Reset();
        Game.Start();
        Run("click Sound_btn", "click Start", Drag(0, 0, -2, 2, 1));
        Assert.Contains("[sound] playerUp", Out);
    }

    [Fact]
    public void ContinueLoadsUiWhichResumesTheSavedLevel()
    {
        PlayerPrefs.SetInt("lastLevel", 3);
        Game.Start();
        // Continue first loads scene 0, which loads the saved level one frame later.
        Run("click Continue");
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Run("wait 0.02");
        Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void EscapeEndsTheProgram()
    {
        // Main reads commands from the console; after Escape the following look command is not
        // answered.
        System.Console.SetIn(new StringReader("key Escape\nlook\n"));
        Game.Main();
        Assert.True(Engine.Quitting);
        Assert.DoesNotContain("Main Camera", Out);
    }

    [Fact]
    public void AdButtonsAndOverlaysAskTheBridge()
    {
        Game.Start();
        Will_GameManager bridge = Will_GameManager.Instance;
        Run("click NoAds_btn");
        Assert.Contains("[Android] ShowAD", Out);
        // Showing the level-complete overlay logs its name with the ad text.
        Ui.tapToContinue_c.SetActive(true);
        Assert.Contains("tapToContinue_c      展示广告", Out);
        GameObject video = new GameObject("Video");
        video.SetActive(false);
        video.AddComponent<ADHelperActive>().AdTypeSelect = ADType.广告视频接口;
        video.SetActive(true);
        Assert.Contains("[Android] ShowVideoAD", Out);
        Run("click Continue", "wait 0.1");
        // The bridge object survives the scene load, and no second copy appears.
        Assert.Same(bridge, Will_GameManager.Instance);
        Assert.Single(Object.FindObjectsOfType<Will_GameManager>());
        Run("click Quit");
        Assert.True(Engine.Quitting);
    }

    [Fact]
    public void SingletonsKeepTheFirstInstance()
    {
        Game.Start();
        CameraShake first = CameraShake.Instance;
        GameObject second = new GameObject("Second");
        // Adding a second CameraShake logs a warning and leaves the first as Instance; destroying
        // the first clears Instance.
        second.AddComponent<CameraShake>();
        Assert.Contains("[Singleton] Trying to instantiate a second instance", Out);
        Object.Destroy(second);
        Run("wait 0.02");
        Assert.Same(first, CameraShake.Instance);
        Object.Destroy(first.gameObject);
        Run("wait 0.02");
        Assert.Null(CameraShake.Instance);
        Probe probe = new GameObject("Probe").AddComponent<Probe>();
        Assert.Same(probe, Probe.Instance);
    }
}
