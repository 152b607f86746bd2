/*
 * A spawn location that can be reserved. Reserve fails while the point is already held or while a
 * Players-layer collider is within 25 units. DoSpawn releases it and plays its particles.
 */
using UnityEngine;

public class SpawnPoint : MonoBehaviour 
{
	[SerializeField] private bool randomRotation;
	[SerializeField] private ParticleSystem[] spawnParticles;
	/// <summary>
	/// Set by Reserve and cleared only by DoSpawn.
	/// </summary>
	private bool reserved;
	private LayerMask reserveMask;

	void Awake()
	{
		// Bit mask holding only the Players layer, used by the sphere test in Reserve.
		reserveMask = (1 << LayerMask.NameToLayer("Players"));
		reserved = false;
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
			r.enabled = false;
	}

	void Update()
	{
	}

	public Quaternion Rotation()
	{
		// The random yaw uses the integer Range overload, so angles are whole degrees from 0 to
		// 359.
		if (randomRotation)
			return Quaternion.Euler(new Vector3(0,UnityEngine.Random.Range(0,360),0));	
		else
			return transform.rotation;
	} 

	public bool Reserve()
	{
		if (reserved)
			return false;
		if (Physics.CheckSphere(transform.position,25f,reserveMask))
			return false;
		reserved = true;
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
			r.material.color = Color.green;
		return true;
	}

	public void DoSpawn()
	{
		reserved = false;
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
			r.material.color = Color.white;
		foreach (ParticleSystem ps in spawnParticles)
			ps.Play();
	}
}
