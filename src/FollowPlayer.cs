/*
 * Keeps the camera rig over the player on the ground plane at its own height, adding a smoothed
 * offset. That offset is the player's CameraOffset, plus, while AttackOffset is zero, a lean of
 * length 3 toward living rivals within 21 units. Nearer rivals pull harder. The audio listener is
 * moved above the player every frame.
 */
using UnityEngine;

public class FollowPlayer : MonoBehaviour {

    NetworkedPlayer player;

    Vector3 offset;
    Vector3 playersOffset;

    public void SetPlayer(NetworkedPlayer networkedPlayer) {
        player = networkedPlayer;
        transform.position = new Vector3(player.transform.position.x, transform.position.y, player.transform.position.z);
        offset = playersOffset = Vector3.zero;
        SetUpAudioListener();
    }

    Vector3 listenerOffset = Vector3.zero;

    private void SetUpAudioListener () {
        
        Vector3 targetPositionListener;
        Plane playerPlane = new Plane(Vector3.up, Vector3.zero);
        float playerDistance;
        // Casts the screen-centre ray onto the ground plane at height 0, then places the listener
        // 2 units short of that point along the camera's view.
        playerPlane.Raycast(Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f)), out playerDistance);

        targetPositionListener = Camera.main.transform.position + Camera.main.transform.forward * (playerDistance - 2f);
        PersistentAudioListener.Move(targetPositionListener);

        listenerOffset = targetPositionListener - transform.position;
    }

    void LateUpdate () {
        if (player == null)
            return;
        Vector3 targetOffset = player.CameraOffset();
        
        if (player.AttackOffset() == Vector3.zero) {
            playersOffset = Vector3.zero;
            foreach (var other in MatchManager.Instance().NetworkedPlayers()) {
                if (other == null || other == player || player == null || !player.IsAlive() || !other.IsAlive())
                    continue;
                if((Vector3.Distance(player.transform.position, other.transform.position) > 21f))
                    continue;
                // Dividing the offset by its squared length gives direction over distance. A rival
                // 3 units east and one 6 units north add 1/3 east and 1/6 north.
                playersOffset += ((other.transform.position - player.transform.position) * 1f / (other.transform.position - player.transform.position).sqrMagnitude);
            }
            playersOffset.y = 0f;
            // When no rival counts, the vector is zero, Normalize leaves it zero and there is no
            // lean.
            playersOffset.Normalize();
            playersOffset *= 3f;

            targetOffset += playersOffset;
        }


        // The speed grows with the squared gap times 0.5. A gap of 2 closes at 2 units per second,
        // and small gaps close slowly.
        offset = Vector3.MoveTowards(offset, targetOffset, Time.deltaTime * (targetOffset - offset).sqrMagnitude * 0.5f);

        transform.position = new Vector3(player.transform.position.x, transform.position.y, player.transform.position.z) + offset;

        PersistentAudioListener.Move(player.transform.position + Vector3.up * 2f);
    }
}
