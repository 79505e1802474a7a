using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// One class, so that the tests run one after another on the stand-in's static state.
public class JobTests {
    static GameManager gm;

    static void Load() {
        Program.LoadGame();
        Frames(60); // the player lands on the first tile
        gm = Object.FindObjectOfType<GameManager>();
    }

    static void Frames(int n) { for (int i = 0; i < n; i++) Engine.RunFrame(); }
    static bool Voice() => gm.player.GetComponent<VoiceControl>().enabled;

    [Fact]
    public void StartButtonStartsTheGameOnTheNextFrame() {
        Load();
        gm.startGameClick();
        Assert.True(gm.menuUI.activeSelf);
        Frames(1);
        Assert.True(!gm.menuUI.activeSelf && gm.gameUI.activeSelf && Voice() && gm.camera.GetComponent<CameraFollow>().enabled);
    }
}
