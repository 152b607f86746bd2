/*
 * Each frame moves the object in local space by the negated horizontal and vertical input axes
 * times 0.1, as a fixed step per frame.
 */
using UnityEngine;

public class PlayerCtrl : MonoBehaviour {

  private Transform _transform;

  private float damping = 0.1f;
	// Use this for initialization
	void Start() {
    _transform = transform;
	}
	
	// Update is called once per frame
	void Update() {
    _transform.Translate(damping * new Vector3(-Input.GetAxis("Horizontal"), 0, -Input.GetAxis("Vertical")));
	}
}
