/*
 * Builds on request a list of colliders that count as one obstacle. The list holds every collider
 * under this object, plus any collider on the Obstacles layer that touches one of them and either
 * shares its rotation or involves a corner piece. Group replaces the list, Clear empties it, and
 * the editor draws the grouped meshes in red while the object is selected.
 */
using UnityEngine;
using System.Collections.Generic;

public class GroupableObstacle : MonoBehaviour {
    [SerializeField]
    public Collider[] groupedColliders;
    [SerializeField]
    public bool isCornerPiece;

    public void Group()
    {
        List<Collider> newGroupedColliders = new List<Collider>();
        // Select all child colliders
        Collider[] colliders = GetComponentsInChildren<Collider>();
        // Makes a single pass over this object's own colliders. Neighbours found are not searched
        // for further neighbours.
        for (int i = 0; i < colliders.Length; i++)
        {
            Collider collider = colliders[i];
            if (!newGroupedColliders.Contains(collider))
            {
                newGroupedColliders.Add(collider);
            }

            // The collider is briefly unrotated so its bounds give its size along its own axes.
            // The rotation is restored before the overlap test, which uses it to orient the box.
            Vector3 origPos = collider.transform.position;
            Quaternion origRot = collider.transform.rotation;

            collider.transform.rotation = Quaternion.identity;
            Bounds newBounds = collider.bounds;
            collider.transform.rotation = origRot;
            // Half extents are grown by 10% so neighbours that only touch are caught; a
            // 4-unit-wide collider gives a half extent of 2.2.
            Collider[] newColliders = Physics.OverlapBox(collider.bounds.center, newBounds.size * 0.5f * 1.1f, origRot, 1 << LayerMask.NameToLayer("Obstacles"));
            foreach (Collider coll in newColliders)
            {
                if (!newGroupedColliders.Contains(coll))
                {
                    // A neighbour joins if it matches this collider's rotation, if this object is
                    // a corner piece, or if the neighbour's GroupableObstacle is one. The Contains
                    // checks keep the list free of duplicates.
                    if (coll.transform.rotation == origRot || isCornerPiece || coll.GetComponentInParent<GroupableObstacle>() != null && coll.GetComponentInParent<GroupableObstacle>().isCornerPiece)
                    {
                        newGroupedColliders.Add(coll);
                    }
                }
            }
        }

        groupedColliders = newGroupedColliders.ToArray();
    }

    public void Clear()
    {
        groupedColliders = new Collider[0];
    }

    /// <summary>
    /// Draws each mesh under every grouped collider, placed at that collider's transform.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        foreach (Collider collider in groupedColliders)
        {
            foreach (MeshFilter meshFilter in collider.GetComponentsInChildren<MeshFilter>())
            {
                Gizmos.DrawWireMesh(meshFilter.sharedMesh, collider.transform.position, collider.transform.rotation, collider.transform.lossyScale);

            }
        }
    }
}
