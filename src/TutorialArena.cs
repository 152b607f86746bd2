/*
 * Arena variant for the tutorial. XP pickups appear only once the tutorial allows them, human
 * players always spawn at point 0, AI players get a random free point from the rest, and coin
 * drops do nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialArena : Arena
{
    public TutorialArena()
        : base()
    {
    }

    public override void InitXpDistribution(float prob)
    {
        TutorialManager tm = TutorialManager.Current();
        if (tm == null || !tm.AllowPickups())
            return;

        // Only the master client seeds pickups, and only after the grid is set up. Each toggle is
        // sent as an RPC to all clients.
        if (!xpSetUp || !PhotonNetwork.isMasterClient)
            return;

        for (int i = 0; i < xpGrid.GetLength(0); i++)
        {
            for (int j = 0; j < xpGrid.GetLength(1); j++)
            {
                // Each filled cell is turned on with chance prob. The tutorial passes 0.05, which
                // is about one cell in twenty.
                if (xpGrid[i, j] != null && UnityEngine.Random.Range(0.0f, 1.0f) < prob)
                {
                    photonView.RPC("ToggleXpPickup", PhotonTargets.All, i, j, (int)PickupXP.State.XP, true);
                }
            }
        }
    }

    [PunRPC]
    protected override void RequestSpawn(int playerId)
    {
        if (!PhotonNetwork.isMasterClient)
            return;

        PhotonView view = PhotonView.Find(playerId);
        if (view == null)
            return;

        NetworkedPlayer networkedPlayer = view.GetComponent<NetworkedPlayer>();
        // Anything with a NetworkedPlayer that is not an AIPlayer counts as human and gets point 0
        // with no reservation.
        if (networkedPlayer != null && !(networkedPlayer is AIPlayer))
        {
            view.RPC("SetSpawn", PhotonTargets.All, 0, spawnPoints[0].transform.position, spawnPoints[0].Rotation(), 1d, PhotonNetwork.time);
            // Sends the queued RPC at once instead of waiting for the next network send.
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        
        // Choose the spawn point randomly
        List<int> choices = new List<int>();
        // you want the 0 node to be the tutspawn, so those last randomFallback spawn points don't count
        for (int i=1; i < spawnPoints.Length; i++)
        {
            choices.Add(i);
        }
        while (choices.Count>0)
        {
            // Tries candidates in random order without repeats; a point that fails Reserve is
            // removed from the list.
            int choice = choices[UnityEngine.Random.Range(0, choices.Count)];
            SpawnPoint sp = spawnPoints[choice];
            //if I can get a spawn that is valid AND I'm not using it, use it
            if (sp.Reserve())
            {
                view.RPC("SetSpawn", PhotonTargets.All, choice, sp.transform.position, sp.Rotation(), 1d, PhotonNetwork.time);
                PhotonNetwork.SendOutgoingCommands();
                return;
            }
            else
                choices.Remove(choice);
        }
        // If every candidate is taken, an index from 1 up to Length-1 is used without reserving,
        // since the integer Range excludes its upper bound.
        int rand = UnityEngine.Random.Range(1, spawnPoints.Length);
        SpawnPoint spawnPoint = spawnPoints[rand];
        view.RPC("SetSpawn", PhotonTargets.All, rand, spawnPoint.transform.position, spawnPoint.Rotation(), 1d, PhotonNetwork.time);
        PhotonNetwork.SendOutgoingCommands();
    }

    [PunRPC]
    protected override void MakeCoins(Vector3 position, int fromPlayerLevel)
    {
    }
}
