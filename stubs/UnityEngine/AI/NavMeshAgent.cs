// Stand-in for UnityEngine.AI.NavMeshAgent, OffMeshLink and OffMeshLinkData: an enabled agent placed
// on the walkable surface walks straight toward its destination at its speed each physics step,
// moving (and turning) its transform when updatePosition (updateRotation) is set. Straight paths
// never take an off-mesh link, so an agent is never on one.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        private static readonly List<NavMeshAgent> agents = new List<NavMeshAgent>();

        public float speed = 3.5f;
        public float angularSpeed = 120f;
        public float stoppingDistance;
        public bool updatePosition = true;
        public bool updateRotation = true;
        public int areaMask = NavMesh.AllAreas;
        private Vector3 simulated;
        private Vector3 target;
        private bool hasPath;
        private bool placed;

        public bool isOnNavMesh
        {
            get { return placed && isActiveAndEnabled; }
        }

        public bool isOnOffMeshLink
        {
            get { return false; }
        }

        public OffMeshLinkData currentOffMeshLinkData
        {
            get { return default(OffMeshLinkData); }
        }

        /// <summary>The agent's own position, which the transform follows only when updatePosition is set.</summary>
        public Vector3 nextPosition
        {
            get { return simulated; }
        }

        /// <summary>Set: heads for the surface point nearest the value.</summary>
        public Vector3 destination
        {
            get { return hasPath ? target : simulated; }
            set
            {
                NavMeshHit hit;
                if (!isOnNavMesh)
                {
                    Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                }
                else if (NavMesh.SamplePosition(value, out hit, float.PositiveInfinity, areaMask))
                {
                    target = hit.position;
                    hasPath = true;
                }
            }
        }

        /// <summary>Moves the agent to the surface at the position (the transform too when updatePosition is set).</summary>
        public bool Warp(Vector3 newPosition)
        {
            NavMeshHit hit;
            placed = NavMesh.SamplePosition(newPosition, out hit, NavMesh.OnMeshDistance, areaMask);
            if (!placed)
            {
                Debug.LogWarning("Failed to create agent because it is not close enough to the NavMesh");
                return false;
            }
            simulated = hit.position;
            if (updatePosition)
            {
                transform.position = simulated;
            }
            return true;
        }

        public void CompleteOffMeshLink()
        {
        }

        protected internal override void EngineEnable()
        {
            agents.Add(this);
            hasPath = false;
            Warp(transform.position);
        }

        protected internal override void EngineDisable()
        {
            agents.Remove(this);
            placed = false;
        }

        internal static void StepAll(float dt)
        {
            agents.RemoveAll(a => a.destroyed);
            foreach (NavMeshAgent a in agents.ToArray())
            {
                if (a.isOnNavMesh)
                {
                    a.Step(dt);
                }
            }
        }

        private void Step(float dt)
        {
            if (updatePosition)
            {
                simulated = transform.position;
            }
            Vector3 to = target - simulated;
            float left = to.magnitude - stoppingDistance;
            if (!hasPath || left <= 0f)
            {
                return;
            }
            simulated += to / to.magnitude * Math.Min(speed * dt, left);
            if (updatePosition)
            {
                transform.position = simulated;
            }
            Vector3 flat = new Vector3(to.x, 0f, to.z);
            if (updateRotation && flat != Vector3.zero)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
            }
        }
    }

    public struct OffMeshLinkData
    {
        public bool activated { get; internal set; }
        public Vector3 endPos { get; internal set; }
    }

    public class OffMeshLink : Behaviour
    {
        public bool activated = true;
        public Transform endTransform;
    }
}
