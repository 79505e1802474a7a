/*
 * Holds play behind a menu: Start turns off the player's voice movement and camera following, a
 * button sets a flag that Update turns into a single StartGame, EndGame stops voice input and
 * shows the game-over panel, and RetryGame reloads the active scene to reset everything.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour {
    public GameObject player;
    public GameObject gameOverPanel;
    public string gameLink = "https://game.example/";

    private VoiceControl voiceControl;
    private bool gameStarted = false;
    public GameObject menuUI;
    public GameObject instructionsUI;
    public GameObject gameUI;
    public GameObject camera;
    private bool startGamebool= false;

    /// <summary>
    /// Requires player to carry VoiceControl and camera to carry CameraFollow, or these
    /// GetComponent lookups fail and the lines after them throw.
    /// </summary>
    void Start() {
        voiceControl = player.GetComponent<VoiceControl>();
        voiceControl.enabled = false;
        camera.GetComponent<CameraFollow>().enabled = false;
        gameOverPanel.SetActive(false);
    }

    public void ShareGameLink() {
        string message = "Check out this awesome game: " + gameLink;
        // The message is URL-escaped so its spaces and the link's own characters stay inside the
        // single text query parameter.
        Application.OpenURL("https://api.whatsapp.com/send?text=" + WWW.EscapeURL(message));
    }
    public void startGameClick() {
        startGamebool = true;
    }

    void Update() {
        // gameStarted keeps StartGame from running again every frame while the flag stays set.
        if (!gameStarted && startGamebool) {
            StartGame();
        }
    }
    public void quit() {
        Application.Quit();
    }
    private void StartGame() {
        gameStarted = true;
        camera.GetComponent<CameraFollow>().enabled = true;
        voiceControl.enabled = true;
        menuUI.SetActive(false);
        gameUI.SetActive(true);
    }

    public void EndGame() {
        gameStarted = false;
        startGamebool = false;
        voiceControl.enabled = false;
        gameOverPanel.SetActive(true);
    }

    public void openInstructions() {
        instructionsUI.SetActive(true);
    }

    public void closeInstructions() {
        instructionsUI.SetActive(false);
    }

    public void RetryGame() {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
