/*
 * Colours gib pieces by body section, then scatters them and lets each piece expire on its own.
 */
using UnityEngine;

public class PlayerGibs : MonoBehaviour {
	[SerializeField]
	GameObject[] topGibs;
	[SerializeField]
	GameObject[] middleGibs;
	[SerializeField]
	GameObject[] bottomGibs;
	[SerializeField]
	float seconds = 3;

	public void SetColors(Color top, Color middle, Color bottom) {
		foreach(var gib in topGibs) {
			foreach(var renderer in gib.GetComponentsInChildren<Renderer>()) {
				renderer.material.color = top;
			}
		}
		foreach(var gib in middleGibs) {
			foreach(var renderer in gib.GetComponentsInChildren<Renderer>()) {
				renderer.material.color = middle;
			}
		}
		foreach(var gib in bottomGibs) {
			foreach(var renderer in gib.GetComponentsInChildren<Renderer>()) {
				renderer.material.color = bottom;
			}
		}
	}

	void Start () {
		// Each rigidbody piece gets an explosion force and a random torque. It is unparented so
		// that it outlives the root destroyed below, and it is removed after 0.1 to 1.1 times
		// seconds, which is 0.3 to 3.3 with the default of 3.
		foreach (var rb in GetComponentsInChildren<Rigidbody>()) {
			rb.AddExplosionForce(250, transform.position, 2.0f);
			rb.AddTorque(Random.rotation * Vector3.up * 150f);

			rb.gameObject.transform.parent = null;

			Destroy(rb.gameObject, seconds * Random.Range(0.1f, 1.1f));
		}
		Destroy(gameObject);
	}
}
