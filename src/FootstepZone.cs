/*
 * Marks an area with a surface type and maps a surface to its pair of footstep sounds. True picks
 * the Tick sound and false the Tock sound, so flipping the flag each step alternates them.
 * Surfaces without a pair of their own get the generic footsteps.
 */
using UnityEngine;

public class FootstepZone : MonoBehaviour {

    public SurfaceType surfaceType;

    /// <summary>
    /// Static, so shared by every zone. Its starting value is Grass.
    /// </summary>
    public static SurfaceType defaultSurface = SurfaceType.Grass;

    public static GameSound SurfaceToGameSound(SurfaceType surface, bool tickTock) {
        switch (surface) {
            case SurfaceType.Grass:
                return tickTock ? GameSound.Gameplay_Footstep_Grass_Tick : GameSound.Gameplay_Footstep_Grass_Tock;
            case SurfaceType.Snow:
                return tickTock ? GameSound.Gameplay_Footstep_Snow_Tick : GameSound.Gameplay_Footstep_Snow_Tock;
            case SurfaceType.Sand:
                return tickTock ? GameSound.Gameplay_Footstep_Sand_Tick : GameSound.Gameplay_Footstep_Sand_Tock;
            case SurfaceType.Tile:
                return tickTock ? GameSound.Gameplay_Footstep_Tile_Tick : GameSound.Gameplay_Footstep_Tile_Tock;
            case SurfaceType.Wood:
                return tickTock ? GameSound.Gameplay_Footstep_Wood_Tick : GameSound.Gameplay_Footstep_Wood_Tock;
            default:
                return tickTock ? GameSound.Gameplay_Footstep_Tick : GameSound.Gameplay_Footstep_Tock;
        }
    }
}
