// Stand-in for UnityEngine.Rigidbody: a body that the physics step moves by its velocity and spin,
// with gravity and the forces added since the last step; a kinematic body is left where it is. A
// body's solid collider that runs into a static solid collider loses the part of its move and
// velocity that went into it.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        private const float MaxAngularVelocity = 7f;

        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public bool useGravity = true;
        public bool isKinematic;
        private Vector3 force;
        private Vector3 torque;

        public void AddForce(Vector3 force)
        {
            this.force += force;
        }

        public void AddTorque(Vector3 torque)
        {
            this.torque += torque;
        }

        /// <summary>A push away from the explosion, fading to nothing at its radius (0: no fading).</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 d = transform.position - explosionPosition;
            float dist = d.magnitude;
            if (explosionRadius > 0f && dist >= explosionRadius)
            {
                return;
            }
            float fade = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForce((dist > 0f ? d / dist : Vector3.up) * (explosionForce * fade));
        }

        protected internal override void EngineEnable()
        {
            Physics.bodies.Add(this);
        }

        protected internal override void EngineDisable()
        {
            Physics.bodies.Remove(this);
        }

        internal void Step(float dt)
        {
            Vector3 f = force, tq = torque;
            force = torque = Vector3.zero;
            if (isKinematic)
            {
                return;
            }
            float m = mass > 0f ? mass : 1f;
            velocity += (f / m + (useGravity ? new Vector3(0f, -9.81f, 0f) : Vector3.zero)) * dt;
            angularVelocity += tq / m * dt; // inertia taken as the mass
            if (angularVelocity.magnitude > MaxAngularVelocity)
            {
                angularVelocity = angularVelocity.normalized * MaxAngularVelocity;
            }
            Vector3 move = velocity * dt;
            transform.position += move;
            float spin = angularVelocity.magnitude;
            if (spin > 0f)
            {
                transform.rotation = Quaternion.AngleAxis(spin * dt * Mathf.Rad2Deg, angularVelocity / spin) * transform.rotation;
            }
            Physics.StopAtStatic(this, move);
        }
    }
}
