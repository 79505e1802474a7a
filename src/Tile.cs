/*
 * Marks a generated tile, and hasScored stops one tile from scoring twice.
 */
using UnityEngine;

public class Tile : MonoBehaviour {
    public TileGenerator tileGenerator;
    public bool hasScored = false;


    void OnDestroy() {
    }
}
