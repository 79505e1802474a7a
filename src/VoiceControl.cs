/*
 * Drives the player by microphone loudness. Start opens the first microphone, asking permission
 * first on Android. Each frame, Update averages recent samples, jumping on loud sound and pushing
 * forward on moderate sound. A collision with a Death-tagged object ends the game through
 * GameManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VoiceControl : MonoBehaviour {
    public float minJumpForce = 2f;
    public float maxJumpForce = 10f;
    public float forwardSpeedMin = 2f;
    public float forwardSpeedMax = 5f;
    public int maxJumps = 3;
    public Transform groundCheck;
    public LayerMask groundLayer;

    private bool canJump = true;
    private Rigidbody2D rb;
    private AudioClip micInput;
    private string microphone;
    private bool isGrounded;
    private int jumpCount = 0;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        if (Application.platform == RuntimePlatform.Android)
        {
            StartCoroutine(RequestMicrophonePermission());
        }
        else
        {
            StartMicrophone();
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Death")) {
            FindObjectOfType<GameManager>().EndGame();
        }
    }
    IEnumerator RequestMicrophonePermission()
    {
        yield return Application.RequestUserAuthorization(UserAuthorization.Microphone);
        if (Application.HasUserAuthorization(UserAuthorization.Microphone))
        {
            StartMicrophone();
        }
        else
        {
            Debug.LogError("Microphone permission not granted!");
        }
    }

    void StartMicrophone()
    {
        if (Microphone.devices.Length == 0)
        {
            Debug.LogError("No microphone found!");
            return;
        }
        microphone = Microphone.devices[0];
        // Records into a looping 10-second buffer at 44100 Hz, so the write position wraps back to
        // 0.
        micInput = Microphone.Start(microphone, true, 10, 44100);
    }

    void Update()
    {
        isGrounded = Physics2D.OverlapCircle(groundCheck.position, 0.2f, groundLayer);
        if (isGrounded)
        {
            // Touching ground refills the jump count and rearms jumping.
            jumpCount = 0;
            canJump = true;
        }

        float averageVolume = GetAverageVolume();

        // Sound above 0.1 that cannot jump falls through to the forward branch. canJump comes back
        // only when grounded or after volume drops below 0.05, so one sustained shout gives one
        // jump.
        if (averageVolume > 0.1f && jumpCount < maxJumps && canJump)
        {
            Jump(averageVolume);
        }
        else if (averageVolume < 0.05f)
        {
            canJump = true;
        }
        else if (averageVolume > 0.03f)
        {
            MoveForward(averageVolume);
        }
    }

    void Jump(float volume)
    {
        // Mathf.Lerp clamps volume to 0..1; with the defaults, volume 0.2 gives 2 + 0.2 * 8 = 3.6.
        float jumpForce = Mathf.Lerp(minJumpForce, maxJumpForce, volume);
        rb.velocity = new Vector2(rb.velocity.x, jumpForce);
        jumpCount++;
        canJump = false;
    }

    void MoveForward(float volume)
    {
        float forwardSpeed = Mathf.Lerp(forwardSpeedMin, forwardSpeedMax, volume);
        rb.velocity = new Vector2(forwardSpeed, rb.velocity.y);
    }

    float GetAverageVolume()
    {
        float[] data = new float[256];
        // Start index of the last 256 samples; while the write position is under 255, including
        // just after a wrap, silence is reported.
        int micPosition = Microphone.GetPosition(microphone) - data.Length + 1;
        if (micPosition < 0)
        {
            return 0f;
        }
        micInput.GetData(data, micPosition);
        float sum = 0f;
        for (int i = 0; i < data.Length; i++)
        {
            sum += Mathf.Abs(data[i]);
        }
        // Mean absolute sample value; samples lie in -1..1, so the result lies in 0..1.
        return sum / data.Length;
    }
}
