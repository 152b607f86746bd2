/*
 * Drives one bot through a state machine in which each state runs its own set of coroutine jobs.
 * Idle hands over to wander, which follows a loop of nodes while scanning for players and health
 * pickups. A sighted player leads to attack, retreat or flee, depending on health and per-bot
 * habits rolled in OnEnable. Hit reports damage and can switch target or force a retreat or
 * flight, while Die moves to the dead state. The jobs share target, lastHit, lastShootTime and
 * returnState, and within this class SetTarget is the only place that changes target and updates
 * the AIPlayer's aim.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;

public class AIController : SimpleFSM {

    /* --- Public Variables --- */
    [HideInInspector]
    public NetworkedPlayer target;
    [HideInInspector]
    public PickupXP targetPickup;
    [SerializeField]
    private AIPlayer aiPlayer;
    [SerializeField]
    private LayerMask targetMask;
    [SerializeField]
    private LayerMask pickupsMask;
    [HideInInspector]
    public Vector2 fireDirection = Vector2.zero;

    /* --- States --- */
    protected State idleState = new State("idle");
    protected State wanderState = new State("wander");
    protected State attackState = new State("attacking");
    protected State retreatState = new State("retreating");
    protected State fleeState = new State("fleeing");
    protected State healState = new State("grabbing health");
    protected State deadState = new State("dead");

    /* --- Private Variables --- */
    private float lastHit;
    private float lastTargetChange;
    //stats that vary by bot
    //make decisions not at the same rate, makes the bots feel less robot-y
    private float preferredDistance;
    /// <summary>
    /// Ring buffer of the ten latest hit times, written at hitTimeIndex and wrapped with modulo, so
    /// older hits are overwritten rather than the array growing.
    /// </summary>
    private float[] recentHitTimes = new float[10];
    private int hitTimeIndex;
    private bool doesFlee;
    private bool doesRetreat;
    private float definitionOfRecent;
    /// <summary>
    /// Fraction of maxHealth below which a bot of level 5 or more may flee; Flee also uses it to
    /// decide when to stop.
    /// </summary>
    private float fleeThreshold;
    private float lastShootTime;
    /// <summary>
    /// State to resume after a health detour, recorded by LookForHealth just before it switches to
    /// the heal state.
    /// </summary>
    private State returnState;

    /* --- Cleanup --- */
    public void KillAllJobs() {
        // Clears the jobs of the current state only; it does nothing when no state is set.
        if (state != null) state.ClearJobs();
    }

    /* --- Utility Methods --- */

    private void SetTarget(NetworkedPlayer target, bool force = false) {
        // Setting the same target again changes nothing, including the aim settings below.
        if (this.target == target) return;
        // Clearing skips the cooldown, so a target can always be dropped at once.
        if (target == null) {
            this.target = null;
        } else if (force || Time.time > lastTargetChange + 3) {
            this.target = target;
            lastTargetChange = Time.time;
            preferredDistance = Random.Range(3f, 8f);
        }
        // A switch refused by the cooldown leaves the aim on the kept target.
        if (this.target != target) return;

        /* Tell the AIPlayer about the lock change */
        if (aiPlayer != null) {
            aiPlayer.ZeroSmoothedTarget();
            if (target == null) {
                aiPlayer.aimStrength = 0;
            } else {
                // Aim strength scales with the target's level from 0 to 18: level 9 gives 0.5, and
                // level 18 or above clamps to 1.
                aiPlayer.aimStrength = Mathf.Clamp01(Mathf.InverseLerp(0, 18, target.level));
            }
        }
    }

    private void ClearTarget() {
        SetTarget(null);
    }

    private void OnEnable() {
        state = idleState;
        // Integer Random.Range excludes its maximum, so this gives a 1 in 2 chance of retreating,
        // and the next line a 2 in 3 chance of fleeing (values 1 or 2 out of 0, 1, 2).
        doesRetreat = !(Random.Range(0, 2) == 0);
        doesFlee = !(Random.Range(0, 3) == 0);
        // Window in seconds within which hits count as recent for the retreat check.
        definitionOfRecent = Random.Range(1.5f, 3f);
        fleeThreshold = Random.Range(0.3f, 0.6f);
    }

    /* If stunned or hit by the hitter player, act on this new information */
    public void Hit(NetworkedPlayer hitter) {
        if (aiPlayer == null) {
            return;
        }
        // Every hit is recorded, even while fleeing, so the retreat count stays current.
        recentHitTimes[hitTimeIndex] = Time.time;
        hitTimeIndex += 1;
        hitTimeIndex %= recentHitTimes.Length;
        if (state != fleeState) { //prioritize running away if already running away, don't change targets
            SetTarget(hitter);
            // Example: with fleeThreshold 0.5 and maxHealth 100, a level 5 bot at 40 health flees
            // from a hitter with 80 or more health.
            if (doesFlee && aiPlayer.level >= 5 && aiPlayer.health < (fleeThreshold * aiPlayer.maxHealth)
                        && hitter.health >= aiPlayer.health * 2) {
                //if at the flee threshold, flee
                state = fleeState;
            } else if (doesRetreat && state != retreatState) {
                //count the recent hits, compare to the threshold for retreat
                int recentHitNumber = 0;
                // Counts buffered hits no older than definitionOfRecent; with a 2 second window,
                // hits at 9.0, 10.2, 10.8 and 11.5 all count at time 11.5.
                for (int i=0; i < recentHitTimes.Length; i++) {
                    if (Time.time - recentHitTimes[i] <= definitionOfRecent) recentHitNumber += 1;
                }

                // Four or more of the last ten hits within the window trigger a retreat.
                if (recentHitNumber >= 4) {
                    //switch to retreat
                    state = retreatState;
                }
            } 
        }
        // Updated after the state logic, so attack-state timing always sees the newest hit.
        lastHit = Time.time;
    }

    public void Die() {
        state = deadState;
    }

    /* --- State Behavior Methods --- */

    protected override void EnterState(State stateEntered) {
        // Without an AIPlayer the state gets no jobs at all.
        if (aiPlayer == null) {
            return;
        }
        // Pickup interest is switched off on every entry and switched back on only for wander.
        aiPlayer.ConsiderPickups(false);
        // A dead bot entering any other state is redirected to dead before any jobs are added.
        if (stateEntered != deadState && aiPlayer.isDead) {
            state = deadState;
            return;
        }
        // Every state, dead included, gets the stuck check; it only acts while the bot is alive.
        state.AddJob(new Job(MovementFailsafe(),true));
        if (stateEntered == idleState) {
            ClearTarget();
            // With equal bounds the idle state waits exactly one second before wandering.
            state.AddJob(new Job(DoPeriodically(1,1,() => {
                if (aiPlayer != null && aiPlayer.IsAlive()) state = wanderState;
            }),true));
        } else if (stateEntered == wanderState) {
            ClearTarget();
            aiPlayer.ConsiderPickups(true);
            state.AddJob(new Job(Wander(),true));
            // Runs each time WatchForTargets locks onto a player, after the target has been set.
            // The flee test comes first, then attack if health is at least 75% or the bot never
            // retreats, otherwise retreat.
            state.AddJob(new Job(WatchForTargets(() => {
                if (aiPlayer != null && aiPlayer.level >= 5 && aiPlayer.health < (fleeThreshold * aiPlayer.maxHealth)
                            && target.health >= aiPlayer.health * 2 && doesFlee) {
                    state = fleeState;
                } else if ((aiPlayer != null && aiPlayer.health >= .75f * aiPlayer.maxHealth) || !doesRetreat) {
                    state = attackState;
                } else {
                    state = retreatState;
                }
            }),true));
            // While wandering, the bot detours for health below 90% of max.
            state.AddJob(new Job(LookForHealth(.9f),true));
        } else if (stateEntered == attackState) {
            // Both timers are reset on entry so KeepPreferredDistance does not start circling at
            // once because of stale timestamps.
            lastHit = Time.time;
            lastShootTime = Time.time; //reset the last shoot on reentering the state
            state.AddJob(new Job(AntiPosse(), true));
            state.AddJob(new Job(KeepPreferredDistance(), true));
            state.AddJob(new Job(DoPeriodically(1,1,() => {
                if (this != null && aiPlayer != null) {
                    // Leaves attack once the target is missing, dead or more than 13 units away,
                    // checked once per second.
                    if (target == null || target.isDead || Vector3.Distance(transform.position, target.transform.position) > 13) {
                        state = wanderState;
                    } else {
                        // Only this once-per-second poll refreshes lastShootTime while the bot
                        // fires.
                        if (aiPlayer.IsFiring()) lastShootTime = Time.time;
                    }
                }
            }),true));
        } else if (stateEntered == retreatState) {
            state.AddJob(new Job(KeepAwayFromTarget(),true));
            // After 2 to 5 seconds, half the time the bot goes back to wandering; otherwise it
            // attacks again if it still has a target.
            state.AddJob(new Job(DoPeriodically(2,5,() => {
                if (Random.Range(0, 2) == 0) {
                    state = wanderState;
                } else if (target != null) {
                    state = attackState;
                } else {
                    state = wanderState;
                }
            }),true));
            // Half of retreats also seek health at any missing health, since the threshold is
            // 100%.
            if (Random.Range(0, 2) == 0) {
                state.AddJob(new Job(LookForHealth(1),true));
            }
        } else if (stateEntered == fleeState) {
            // Flee does not use the target, so it is dropped and reacquired later by wander.
            ClearTarget();
            state.AddJob(new Job(Flee(),true));
            state.AddJob(new Job(LookForHealth(1),true));
        } else if (stateEntered == healState) {
            state.AddJob(new Job(GrabHealth(),true));
        } else if (stateEntered == deadState) {
            ClearTarget();
        }
    }

    protected override void ExitState(State stateExited) {
        base.ExitState(stateExited);
    }

    /// <summary>
    /// Every 3 to 5 seconds, checks for living players within 2 units. The first one found that is
    /// closer than half the target's distance becomes the target: with the target 6 units away, a
    /// player 1.5 away qualifies. The switch is unforced, so the 3 second cooldown can block it.
    /// </summary>
    IEnumerator AntiPosse() {
        while (true) {
            yield return new WaitForSeconds(Random.Range(3f, 5f));
            if (this == null || aiPlayer == null) yield break;
            if (target != null && target.IsAlive()) {
                //search for NetworkedPlayers near the bot
                Collider[] results = Physics.OverlapSphere(transform.position, 2f, targetMask, QueryTriggerInteraction.Ignore);
                foreach (Collider col in results) {
                    NetworkedPlayer player = col.GetComponentInParent<NetworkedPlayer>();
                    if (player != null && player != aiPlayer && player.IsAlive())
                        if (Vector3.Distance(transform.position, player.transform.position) <
                                0.5f * Vector3.Distance(transform.position, target.transform.position)) {
                            //if the found NetworkedPlayer is within half the distance of the current target,
                            //switch to the new player
                            SetTarget(player);
                            // Stops at the first qualifying player, not the nearest.
                            break;
                        }
                }
            }
        }
    }

    IEnumerator GrabHealth() {
        // Validates the pickup before moving; if it is gone, the bot returns at once to the state
        // that started the detour.
        if (targetPickup == null || targetPickup.state != PickupXP.State.HEALTH) {
            targetPickup = null;
            state = returnState;
            yield break;
        }
        if (aiPlayer != null) { aiPlayer.SetDestination(targetPickup.transform.position); }
        else { yield break; }
        
        // Polls every 0.5 to 1 seconds while the pickup stays a health pickup, and bails out to
        // returnState, or to wander when none is recorded.
        while (this != null && transform.position != targetPickup.transform.position) {
            //keep checking that the pickup is still available
            if (targetPickup == null || targetPickup.state != PickupXP.State.HEALTH) {
                if (returnState != null) {
                    state = returnState;
                } else {
                    state = wanderState;
                }
                yield break;
            }
            yield return new WaitForSeconds(Random.Range(0.5f, 1f));
        }
        // Reaching the pickup resumes wander rather than returnState.
        state = wanderState; //reached health
    }

    IEnumerator LookForHealth(float ifLessThan) {
        int wideViewLevel = 0;
        while (true) {
            if (aiPlayer == null) yield break;
            // The threshold is a fraction of max health: 0.9 with maxHealth 100 means looking only
            // below 90 health.
            if (aiPlayer.health < (ifLessThan * aiPlayer.maxHealth)) {
                //look for any healths in range: set the targetPickup and state to GrabHealth
                if (!aiPlayer.ActivePerks().TryGetValue(PerkType.PLAYER_WIDE_VIEW, out wideViewLevel)) {
                    wideViewLevel = 0;
                }
                float viewableX;
                float viewableZ;
                // The PLAYER_WIDE_VIEW perk level widens the search box; levels above 3 fall back
                // to the default 21 by 17.
                switch (wideViewLevel){
                    case 1:
                        viewableX = 23;
                        viewableZ = 18;
                        break;
                    case 2:
                        viewableX = 24;
                        viewableZ = 20;
                        break;
                    case 3:
                        viewableX = 26;
                        viewableZ = 21;
                        break;
                    default:
                        viewableX = 21;
                        viewableZ = 17;
                        break;
                }
                PickupXP nearestHealth = null;
                float shortestDistance = Mathf.Infinity;
                //search for healths near the bot
                Collider[] results = Physics.OverlapBox(transform.position, new Vector3(viewableX / 2, 2, viewableZ / 2),
                                                            Quaternion.identity, pickupsMask);
                foreach (Collider col in results) {
                    PickupXP pickup = col.GetComponentInParent<PickupXP>();
                    if (pickup != null && pickup.state == PickupXP.State.HEALTH) {
                        // Squared distances keep the same order as real distances, which is all
                        // the nearest-pickup comparison needs.
                        float dist = Vector3.SqrMagnitude(pickup.transform.position - transform.position);
                        if (dist < shortestDistance) {
                            nearestHealth = pickup;
                            shortestDistance = dist;
                        }
                    }
                }
                if (nearestHealth != null) {
                    targetPickup = nearestHealth;
                    // Records the state that started this job (wander, retreat or flee) so
                    // GrabHealth can resume it.
                    returnState = state; //return to the current state (heal on the way)
                    state = healState;
                }
            }
            yield return new WaitForSeconds(Random.Range(2f, 3f));
        }
    }

    IEnumerator Flee() {
        float start = Time.time;
        float lastCheck = Time.time;
        while (true) {
            // Flight lasts at least 5 seconds and ends once the health fraction rises above the
            // threshold: with threshold 0.4, 45 out of 100 health ends it after 5 seconds.
            if (aiPlayer == null || (aiPlayer.health / aiPlayer.maxHealth > fleeThreshold && Time.time >= start + 5)) {
                state = wanderState;
                yield break;
            }
            int wideViewLevel;
            if (!aiPlayer.ActivePerks().TryGetValue(PerkType.PLAYER_WIDE_VIEW, out wideViewLevel)) {
                wideViewLevel = 0;
            }
            float viewableX;
            float viewableZ;
            switch (wideViewLevel){
                case 1:
                    viewableX = 23;
                    viewableZ = 18;
                    break;
                case 2:
                    viewableX = 24;
                    viewableZ = 20;
                    break;
                case 3:
                    viewableX = 26;
                    viewableZ = 21;
                    break;
                default:
                    viewableX = 21;
                    viewableZ = 17;
                    break;
            }
            Vector3 fleeDirection = Vector3.zero;
            int numTargets = 0;
            Collider[] results = Physics.OverlapBox(transform.position, new Vector3(viewableX / 2, 2, viewableZ / 2),
                                                        Quaternion.identity, targetMask);
            foreach (Collider col in results) {
                NetworkedPlayer player = col.GetComponentInParent<NetworkedPlayer>();
                if (player == null || player == aiPlayer || !player.IsAlive() || player.isDead) continue;
                // Summing raw offsets makes farther players weigh more than nearer ones in the
                // average direction away from them.
                fleeDirection += player.transform.position - transform.position;
                numTargets++;
            }
            if (numTargets > 0) {
                NavMeshHit hit = new NavMeshHit();
                // Samples the navmesh nearest to a point 20 units directly away from the players,
                // searching any distance and all areas.
                if (NavMesh.SamplePosition((transform.position - fleeDirection.normalized * 20), out hit, Mathf.Infinity, ~0)) {
                    // If the nearest navmesh point is more than 15 units from that ideal point,
                    // the bot heads 20 units in a random direction instead.
                    if (Vector3.Distance(transform.position - fleeDirection.normalized * 20, hit.position) > 15) {
                        aiPlayer.SetDestination(transform.position + Quaternion.Euler(0, Random.Range(0f, 360f), 0) 
                                                                                * fleeDirection.normalized * 20);
                    } else {
                        aiPlayer.SetDestination(transform.position - fleeDirection.normalized * 20);
                    }
                } else {
                    aiPlayer.SetDestination(transform.position - fleeDirection.normalized * 20);
                }
                // Marks the last time any player was seen; with none in view for over 5 seconds,
                // the bot wanders again.
                lastCheck = Time.time;
            } else {
                if (Time.time - lastCheck > 5) state = wanderState;
            }
            yield return new WaitForSeconds(Random.Range(0.5f, 1.5f));
        }
    }

    /* Prefer getting farther away */
    IEnumerator KeepAwayFromTarget() {
        while (true) {
            if (this == null || aiPlayer == null) yield break;
            // Retreat ends as soon as the target is gone or dead.
            if (target == null || !target.IsAlive()) {
                state = wanderState;
                yield break;
            }
            Vector3 awayFromTarget = transform.position - target.transform.position;
            // A zero offset cannot be normalized, so a random horizontal direction is used
            // instead.
            if (awayFromTarget.magnitude == 0) {
                //move 15 units in a random direction
                awayFromTarget = Quaternion.Euler(0, Random.Range(0f, 360f), 0) * Vector3.forward;
            }
            // Aims for 15 units from the target on the far side: target at the origin and bot at
            // (3,0,0) gives (15,0,0).
            aiPlayer.SetDestination(target.transform.position + awayFromTarget.normalized * 15);

            yield return new WaitForSeconds(Random.Range(0.5f, 1f));
        }
    }

    /// <summary>
    /// The callback runs only after the first wait, so a state never changes in the same frame it
    /// was entered.
    /// </summary>
    IEnumerator DoPeriodically(float minPeriod, float maxPeriod, System.Action onPeriod) {
        while (true) {
            if (minPeriod == maxPeriod) {
                yield return new WaitForSeconds(minPeriod);
            } else {
                yield return new WaitForSeconds(Random.Range(minPeriod, maxPeriod));
            }
            if (onPeriod != null) onPeriod();
        }
    }

    /* Prefer to be at a specific distance away from their target */
    IEnumerator KeepPreferredDistance() {
        // The loop ends for good when the target is cleared; it is only restarted by re-entering
        // attack.
        while (aiPlayer != null && target != null) {
            if (this == null || aiPlayer == null || target == null) yield break;
            // After 5 quiet seconds with no hit taken and no shot fired, the bot picks random
            // points 2.5 units from the target, so it circles it.
            if (Time.time - lastHit > 5 && Time.time > lastShootTime + 5) {
                //five seconds since last hit and shot, so now prioritize moving in circles around the player
                aiPlayer.SetDestination(target.transform.position
                    + Quaternion.Euler(0, Random.Range(0f, 360f), 0) * Vector3.forward * 2.5f);
            } else {
                Vector3 difference = transform.position - target.transform.position;
                float distance = difference.magnitude;
                // With preferredDistance 5 the bot moves only when closer than 3.5 or farther than
                // 6 units.
                if (distance < preferredDistance * .7f || distance > preferredDistance * 1.2f) {
                    //if outside 70 - 120% of prefDistance
                    if (distance <= 0.8f) {
                        difference = Quaternion.Euler(0, Random.Range(0f, 360f), 0) * Vector3.forward;
                    }
                    // Places the bot at preferredDistance from the target, on its current side
                    // with up to 15 degrees of jitter.
                    aiPlayer.SetDestination(target.transform.position
                        + Quaternion.Euler(0, Random.Range(-15f, 15f), 0) * difference.normalized * preferredDistance);
                }
            }
            yield return new WaitForSeconds(Random.Range(0.5f, 1f));
        }
    }

    IEnumerator Wander() {
        if (aiPlayer == null) yield break;
        // The direction around the loop is chosen once per wander entry.
        bool goForward = Random.Range(0, 2) == 0; //random chance to go up or down loop
        //find node nearest enough
        AIWanderLoop wl = Arena.Current().AiWanderLoop();
        if (wl == null) yield break;
        Transform wanderTarget = wl.NearestNode(transform.position);
        if (wanderTarget == null) yield break;
        aiPlayer.SetDestination(wanderTarget.position);
        //tell agent to move to the current node

        while (true) {
            if (aiPlayer == null) yield break;
            Vector3 difference = wanderTarget.position - transform.position;
            float distanceFromTargetSq = Vector3.SqrMagnitude(difference);
            // Within 10 units (100 squared) the bot advances to the next node. Nodes are not
            // switched during an off-mesh link, so the agent is not redirected mid-traversal.
            if (distanceFromTargetSq <= 100 && aiPlayer.navAgent != null && !aiPlayer.navAgent.isOnOffMeshLink) {
                //if it's less than X meters away, switch to the next node
                if (goForward) {
                    wanderTarget = wl.NextNode(wanderTarget);
                } else {
                    wanderTarget = wl.PreviousNode(wanderTarget);
                }
                aiPlayer.SetDestination(wanderTarget.position);
            }
            yield return new WaitForSeconds(Random.Range(2f, 2.25f));
        }
    }

    /// <summary>
    /// Scans about twice a second for the nearest living player in the view box and force-sets it
    /// as the target, bypassing the cooldown. onComplete runs on every sighting, not only the
    /// first.
    /// </summary>
    IEnumerator WatchForTargets(System.Action onComplete) {
        int wideViewLevel = 0;
        while (true) {
            if (aiPlayer == null) yield break;
            if (!aiPlayer.ActivePerks().TryGetValue(PerkType.PLAYER_WIDE_VIEW, out wideViewLevel)) {
                wideViewLevel = 0;
            }
            float viewableX;
            float viewableZ;
            switch (wideViewLevel){
                case 1:
                    viewableX = 23;
                    viewableZ = 18;
                    break;
                case 2:
                    viewableX = 24;
                    viewableZ = 20;
                    break;
                case 3:
                    viewableX = 26;
                    viewableZ = 21;
                    break;
                default:
                    viewableX = 21;
                    viewableZ = 17;
                    break;
            }

            NetworkedPlayer closestPlayer = null;
            float closestDistance = Mathf.Infinity;
            //find all NetworkedPlayers within the viewable area around the bot
            Collider[] results = Physics.OverlapBox(transform.position, new Vector3(viewableX / 2, 2, viewableZ / 2),
                                                        Quaternion.identity, targetMask);
            foreach (Collider col in results) {
                NetworkedPlayer player = col.GetComponentInParent<NetworkedPlayer>();
                if (player == null || player == aiPlayer || !player.IsAlive() || player.isDead) continue;
                float dist = Vector3.SqrMagnitude(player.transform.position - transform.position);
                //keep track of the closest one (no masks for walls)
                if (dist < closestDistance) {
                    closestPlayer = player;
                    closestDistance = dist;
                }
            }
            if (closestPlayer != null) {
                //if one was found, set it as the target and trigger the completion action
                SetTarget(closestPlayer, true);
                if (onComplete != null) onComplete();
            }
            yield return new WaitForSeconds(Random.Range(0.5f, 1.5f));
        }
    }

    /// <summary>
    /// Every 3 seconds, compares the bot's position with the last check. An unchanged position on a
    /// living bot switches to retreat if it has a target, otherwise to wander, which restarts that
    /// state's jobs.
    /// </summary>
    IEnumerator MovementFailsafe() {
        // The start position is captured before the first wait, so the first check covers a full 3
        // seconds.
        if (this == null || transform == null) yield break;
        Vector3 lastCheckedPos = transform.position;
        while (true) {
            yield return new WaitForSeconds(3);
            if (this == null || aiPlayer == null) yield break;
            if (lastCheckedPos == transform.position && aiPlayer != null && aiPlayer.IsAlive()) {
                //if 3 seconds have passed since the last checked position and it's the same, go to a new state
                if (target != null) {
                    state = retreatState;
                } else {
                    state = wanderState;
                }
            }
            //not stuck, reset the checking position
            lastCheckedPos = transform.position;
        }
    }
}
