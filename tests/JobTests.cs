using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// One class, so that the tests run one after another on the stand-in's static state.
public class JobTests {
    /// <summary>
    /// After each load and after a retry this field must be found again, because reloading destroys
    /// the old manager.
    /// </summary>
    static GameManager gm;

    static void Load(bool start = false, bool android = false, bool refuse = false) {
        (Application.platform, Application.userRefuses) = (android ? RuntimePlatform.Android : 0, refuse);
        // An empty feed makes the clip read silence until Hear appends samples.
        Microphone.feed.Clear();
        Program.LoadGame();
        Frames(60); // the player lands on the first tile
        gm = Object.FindObjectOfType<GameManager>();
        if (start) gm.startGameClick();
        Frames(start ? 2 : 0); // voice control and the microphone start in the second frame
    }

    static void Frames(int n) { for (int i = 0; i < n; i++) Engine.RunFrame(); }
    /// <summary>
    /// Sorting by x makes index 0 the leftmost tile.
    /// </summary>
    static Transform[] Tiles() => Object.FindObjectsOfType<Tile>().Select(t => t.transform).OrderBy(t => t.position.x).ToArray();
    static string Score() => gm.gameUI.GetComponent<UnityEngine.UI.Text>().text;
    static bool Voice() => gm.player.GetComponent<VoiceControl>().enabled;

    // A frame that hears this volume: the player's velocity, then kept from running on.
    static Vector2 Hear(float volume) {
        // At 0.02 s a frame, 882 samples match one frame of recording when the clip runs at 44100
        // Hz.
        Microphone.feed.AddRange(Enumerable.Repeat(volume, 882));
        Engine.RunFrame();
        var rb = gm.player.GetComponent<Rigidbody2D>();
        (var velocity, rb.velocity.x) = (rb.velocity, 0);
        return velocity;
    }

    [Fact]
    public void StartButtonStartsTheGameOnTheNextFrame() {
        Load();
        gm.startGameClick();
        // The click alone leaves the menu up, because the switch happens on the next frame.
        Assert.True(gm.menuUI.activeSelf);
        Frames(1);
        Assert.True(!gm.menuUI.activeSelf && gm.gameUI.activeSelf && Voice() && gm.camera.GetComponent<CameraFollow>().enabled);
    }

    [Fact]
    public void InstructionsOpenAndClose() {
        Load();
        gm.openInstructions();
        Assert.True(gm.instructionsUI.activeSelf);
        gm.closeInstructions();
        Assert.False(gm.instructionsUI.activeSelf);
    }

    [Fact]
    public void ShareOpensTheSendUrlWithTheWholeMessageEscaped() {
        Load();
        var opened = new StringWriter();
        Console.SetOut(opened);
        gm.ShareGameLink();
        // WebUtility.UrlEncode turns spaces into +, the colon into %3A and slashes into %2F. The
        // trailing newline comes from the stub's OpenURL writing the URL with WriteLine.
        Assert.Equal("https://api.whatsapp.com/send?text=Check+out+this+awesome+game%3A+https%3A%2F%2Fgame.example%2F\n", opened.ToString());
    }

    [Fact]
    public void QuitTellsTheProgramToEnd() {
        Load();
        gm.quit();
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void VoiceJumpsRunsAndKeepsToThreeJumpsBetweenLandings() {
        Load(start: true);
        Assert.Equal(default, Hear(0f));
        const float heard = 255 / 256f; // one in the 256 samples read is not yet written
        var run = Hear(0.08f); // steady
        // Worked through: 0.08 × 255/256 ≈ 0.0797, and Lerp(2, 5, 0.0797) ≈ 2.239.
        Assert.Equal(Mathf.Lerp(2, 5, 0.08f * heard), run.x, 0.001);
        Assert.Equal(0f, run.y);
        // Lerp(2, 10, 255/256) = 2 + 8 × 0.996 ≈ 9.969.
        float force = Mathf.Lerp(2, 10, heard); // loud
        Assert.Equal(force, Hear(1f).y);
        Hear(1f);
        var shout = Hear(1f); // one sustained shout: one jump, then forward
        Assert.True(shout.y < force && shout.x > 4.9f);
        // With the first shout that makes three jumps in the air, and the fourth is refused. Each
        // quiet frame ends one shout.
        foreach (bool jumps in new[] { true, true, false }) {
            Hear(0f);
            Assert.Equal(jumps, Hear(1f).y == force);
        }
        // Three hundred frames is 6 s, long enough to fall back onto ground, after which a shout
        // jumps again.
        for (int i = 0; i < 300; i++) Hear(0f); // lands
        Assert.Equal(force, Hear(1f).y);
    }

    [Fact]
    public void AndroidMicrophoneRecordsOnlyOnceThePermissionIsGiven() {
        Load(start: true, android: true);
        Assert.True(Hear(1f).y > 9);
        var log = new StringWriter();
        // The stub's Debug.LogError writes to standard error, which this captures.
        Console.SetError(log);
        Load(start: true, android: true, refuse: true);
        Assert.Equal("Microphone permission not granted!\n", log.ToString());
        // With permission refused, loud input never moves the player.
        for (int i = 0; i < 10; i++) Assert.Equal(default, Hear(1f));
    }

    [Fact]
    public void TilesAreLaidWithinRangesAndReplacedOffScreen() {
        Load();
        var tiles = Tiles();
        Assert.Equal(10, tiles.Length);
        Assert.All(tiles, t => Assert.True(t.localScale.x is >= 1 and <= 4 && t.localScale.y is >= 1 and <= 3));
        // Each next tile's x exceeds this one's x plus its width by 1 to 4, with 0.001 slack for
        // rounding.
        Assert.All(tiles.Zip(tiles.Skip(1)), p => Assert.InRange(p.Second.position.x - p.First.position.x - p.First.localScale.x, 0.999f, 4.001f));
        float left = tiles[3].position.x + 0.1f; // the view's left edge, less one unit
        // The half-width is 5 × 16/9 ≈ 8.89, so the view's left edge lands at left + 1, past the
        // four leftmost tiles.
        gm.camera.transform.position = new(left + 5 * 16f / 9 + 1, 0, -10);
        Frames(1);
        // The four leftmost tiles are expected to go within one frame, with the other six kept as
        // they were.
        Assert.Equal(tiles.Skip(4), Tiles().Take(6));
        Frames(3);
        Assert.Equal(10, Tiles().Count(t => t.position.x > left));
    }

    [Fact]
    public void PassingATileCentreScoresOnce() {
        Load();
        // The player is set just past tile 1's centre and 5 above it. A score of 2 means both
        // centres passed count, and the second frame checks that neither counts again.
        gm.player.transform.position = new(Tiles()[1].position.x + 0.01f, 5, 0);
        Frames(1);
        Assert.Equal("Score: 2", Score());
        Frames(1);
        Assert.Equal("Score: 2", Score());
    }

    [Fact]
    public void CameraClosesAnEighthOfTheGapEachStepKeepingYAndZ() {
        Load(start: true);
        gm.camera.transform.position = new(-4, 1, -10);
        Frames(1);
        // With the player at x 0, the gap of 4 shrinks by 4/8 = 0.5.
        Assert.Equal(new Vector3(-3.5f, 1, -10), gm.camera.transform.position);
    }

    [Fact]
    public void FallingOntoDeathEndsTheGameForGood() {
        Load(start: true);
        // Falling 5.5 units at 9.81 takes about 1.06 s, or 53 frames, so 80 frames reach the Death
        // box.
        gm.player.transform.position = new(Tiles()[0].localScale.x / 2 + 0.5f, 0, 0); // over the first gap
        Frames(80);
        Assert.True(gm.gameOverPanel.activeSelf && !Voice());
        Frames(1);
        Assert.False(Voice());
    }

    [Fact]
    public void RetryLoadsTheSceneAgain() {
        Load(start: true);
        gm.EndGame();
        var old = Tiles();
        gm.RetryGame();
        Frames(1);
        gm = Object.FindObjectOfType<GameManager>();
        Assert.True(Score() == "Score: 0" && gm.menuUI.activeSelf && !gm.gameOverPanel.activeSelf);
        // All ten tiles are new objects, since the reload destroyed the old ones.
        Assert.Equal(10, Tiles().Except(old).Count());
    }
}
