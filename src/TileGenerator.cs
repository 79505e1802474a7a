/*
 * Spawns randomly sized tiles in a row from startXPosition rightward and keeps about ten alive by
 * destroying those left of the camera view and spawning replacements. Each time the player's x
 * passes a tile, it adds one point and updates the score text. Every frame, tiles are found by
 * their Tile component, which GenerateRandomTile attaches.
 */
using UnityEngine;
using UnityEngine.UI;

public class TileGenerator : MonoBehaviour {
    public GameObject tilePrefab;
    public float startXPosition;
    public float minTileSpacing = 1f;
    public float maxTileSpacing = 4f;
    public float minHeight = 1f;
    public float maxHeight = 3f;
    public float minWidth = 1f;
    public float maxWidth = 4f;
    public int initialTilesToGenerate = 10;
    public Camera mainCamera;
    public GameObject player;
    public int score = 0;
    public Text scoreTxt;

    /// <summary>
    /// x where the next tile is placed; it only grows.
    /// </summary>
    private float nextTileXPosition;
    public int totalTiles = 0;

    void Start()
    {
        nextTileXPosition = startXPosition;

        for (int i = 0; i < initialTilesToGenerate; i++)
        {
            GenerateRandomTile();
        }
    }

    void Update()
    {
        DestroyTilesOutOfFrame();
        if (totalTiles < 10)
        {
            GenerateRandomTile();
        }

        CheckPlayerPassingTile();
    }

    private void GenerateRandomTile()
    {
        float tileHeight = Random.Range(minHeight, maxHeight);
        float tileWidth = Random.Range(minWidth, maxWidth);
        float tileSpacing = Random.Range(minTileSpacing, maxTileSpacing);

        GameObject newTile = Instantiate(tilePrefab, new Vector3(nextTileXPosition, -2.5f, 0), Quaternion.identity);
        newTile.transform.localScale = new Vector3(tileWidth, tileHeight, 1);
        // The next tile starts after this one's width plus a gap, e.g. x 0, width 2 and gap 3 give
        // 5.
        nextTileXPosition += tileWidth + tileSpacing;

        newTile.AddComponent<Tile>();
        totalTiles++;
    }

    private void DestroyTilesOutOfFrame()
    {
        Tile[] tiles = FindObjectsOfType<Tile>();
        foreach (Tile tile in tiles)
        {
            // The left view edge is camera x minus half the orthographic width; with x 10, size 5
            // and aspect 1.6 the edge is 2, so tiles below 1 are removed.
            if (tile.transform.position.x < mainCamera.transform.position.x - mainCamera.orthographicSize * mainCamera.aspect - 1f)
            {
                Destroy(tile.gameObject);
                totalTiles--;
            }
        }
    }

    private void CheckPlayerPassingTile()
    {
        Tile[] tiles = FindObjectsOfType<Tile>();
        foreach (Tile tile in tiles) {
            if (player.transform.position.x > tile.transform.position.x && !tile.hasScored) {
                score++;
                tile.hasScored = true;
                scoreTxt.text = "Score: " + score.ToString();
            }
        }
    }
}
