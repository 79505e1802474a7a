// The host, doing Unity's part: it builds the scene, feeds the microphone, clicks buttons and runs frames.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program {
    /// <summary>
    /// The names of the GameManager methods that a console line may call. The loop below invokes
    /// the one matching the line by reflection, with no arguments, on the first GameManager found.
    /// </summary>
    static readonly string[] buttons = { "startGameClick", "openInstructions", "closeInstructions", "ShareGameLink", "quit", "RetryGame" };

    public static void LoadGame() {
        SceneManager.builders["Game"] = BuildGame;
        SceneManager.LoadScene("Game");
    }

    static void BuildGame() {
        var gm = new GameObject().AddComponent<GameManager>();
        var (player, camera, tiles) = (new GameObject(), new GameObject().AddComponent<Camera>(), new GameObject().AddComponent<TileGenerator>());
        (gm.player, gm.camera, gm.menuUI, gm.instructionsUI, gm.gameUI, gm.gameOverPanel) =
            (player, camera.gameObject, new GameObject(), new GameObject(), new GameObject(), new GameObject());
        // Only the menu stays active, so the panels column printed by Main reads 1000 until a
        // button changes it.
        foreach (var panel in new[] { gm.instructionsUI, gm.gameUI, gm.gameOverPanel }) panel.SetActive(false);
        player.AddComponent<Rigidbody2D>();
        var voice = player.AddComponent<VoiceControl>();
        (voice.groundCheck, voice.groundLayer) = (player.transform, new LayerMask { value = 1 << 8 });
        (camera.transform.position, camera.orthographicSize, camera.aspect) = (new(0, 0, -10), 5, 16f / 9);
        // The camera is moved to follow the player's Transform.
        gm.camera.AddComponent<CameraFollow>().target = player.transform;
        (tiles.tilePrefab, tiles.mainCamera, tiles.player, tiles.scoreTxt) = (Box(0, -1000, 1), camera, player, gm.gameUI.AddComponent<Text>());
        (tiles.tilePrefab.layer, tiles.scoreTxt.text) = (8, "Score: 0"); // the prefab, out of the way
        // A million-unit-wide box centred at y -6 has its top at -5.5. It sits on layer 0, outside
        // the ground mask, so a player who drops between tiles lands on a box tagged Death.
        Box(0, -6, 1e6f).tag = "Death";
    }

    static GameObject Box(float x, float y, float width) =>
        new GameObject { transform = new() { position = new(x, y, 0), localScale = new(width, 1, 1) } }.AddComponent<Collider2D>().gameObject;

    static void Main(string[] args) {
        // Each pair of bytes becomes one sample, and a lone trailing byte is dropped. BitConverter
        // reads the pair in machine order, so on a little-endian machine bytes 00 40 give 16384,
        // and dividing by 32768 gives 0.5.
        foreach (var wav in args.Where(a => !a.StartsWith("--"))) // 16-bit mono samples after a 44-byte header
            Microphone.feed.AddRange(File.ReadAllBytes(wav).Skip(44).Chunk(2).Where(b => b.Length == 2).Select(b => BitConverter.ToInt16(b) / 32768f));
        if (args.Contains("--android")) Application.platform = RuntimePlatform.Android;
        Application.userRefuses = args.Contains("--refuse-microphone");
        LoadGame();
        // The loop ends at the end of input or once Quit has set quitRequested.
        for (string line; !Application.quitRequested && (line = Console.ReadLine()?.Trim()) != null;) {
            if (int.TryParse(line, out int frames)) for (int i = 0; i < frames; i++) Engine.RunFrame();
            else if (buttons.Contains(line)) typeof(GameManager).GetMethod(line).Invoke(Object.FindObjectOfType<GameManager>(), null);
            else Console.WriteLine($"no button named '{line}'");
            var gm = Object.FindObjectOfType<GameManager>();
            var p = gm.player.transform.position;
            // There is one digit per panel in the order of the label, so 0010 means only the game
            // UI is showing.
            var panels = string.Concat(new[] { gm.menuUI, gm.instructionsUI, gm.gameUI, gm.gameOverPanel }.Select(ui => ui.activeSelf ? 1 : 0));
            Console.WriteLine($"player=({p.x:0.00}, {p.y:0.00}) camera={gm.camera.transform.position.x:0.00} {gm.gameUI.GetComponent<Text>().text}" +
                $" tiles={Object.FindObjectsOfType<Tile>().Length} menu/instructions/game/gameOver={panels} voice={gm.player.GetComponent<VoiceControl>().enabled}");
        }
    }
}
