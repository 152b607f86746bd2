/*
 * Unity calls OnPostRender after this camera renders, which triggers snapshot processing.
 */
using UnityEngine;

public class SnapshotCamera : MonoBehaviour
{
    [SerializeField] private HighScoreSnapshot highScoreSnapshot;

    void OnPostRender()
    {
        highScoreSnapshot.ProcessSnapshot();
    }
}
