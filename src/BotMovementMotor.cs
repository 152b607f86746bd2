/*
 * Holds three public vectors for a bot's movement direction, facing and target, hidden from the
 * Inspector.
 */
using UnityEngine;

public class BotMovementMotor : MonoBehaviour {

	//The direction-vector that the bot moves along
	[HideInInspector]
	public Vector3 movementDirection;

	//The direction that the bot is facing
	[HideInInspector]
	public Vector3 facingDirection;

	//The point that the bot is trying to move toward
	[HideInInspector]
	public Vector3 movementTarget;
}
