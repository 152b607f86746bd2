/*
 * Moves its object at a constant velocity each frame and destroys it ttl seconds after Start.
 */
using UnityEngine;

public class SpawnEffect : MonoBehaviour 
{
	[SerializeField] private float ttl;
	[SerializeField] private Vector3 velocity;

	void Start () 
	{
		Destroy(gameObject,ttl);
	}
	
	void Update () 
	{
		transform.position += velocity*Time.deltaTime;
	}
}
