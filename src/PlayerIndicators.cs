/*
 * Points an arrow at the top player whenever that player is off screen, using the static myPlayer
 * and topDog. Each frame it projects a point above topDog into viewport units (0 to 1). If that
 * point is outside the screen, it casts a ray from the screen centre against the four edges to
 * place the arrow. The arrow is then rotated from the local player's screen position toward the
 * target. The arrow fades through the canvas group. It is hidden when either player is missing,
 * when the top player is the local human rather than an AI, or when the top player is dead.
 */
using UnityEngine;

public class PlayerIndicators : MonoBehaviour {

	public static NetworkedPlayer myPlayer;
	public static NetworkedPlayer topDog;
	
	[SerializeField]
	private CanvasGroup fadeGroup;
	
	[SerializeField]
	private RectTransform indicator;
	[SerializeField]
	private RectTransform crown;
	
	private const float fadeSpeed = 10f;
	
	private Plane leftPlane;
	private Plane topPlane;
	private Plane rightPlane;
	private Plane bottomPlane;
	
	private Vector3 centerPoint;
	
	private float pixelWidth;
	private float pixelHeight;
	
	private Vector3 centerPoint_pixels;
	private Vector3 edgePt;
	private Vector3 farPt;
	
	private Vector3 leftCrossing;
	private Vector3 topCrossing;
	private Vector3 rightCrossing;
	private Vector3 bottomCrossing;
	
	private Vector3 farVector;
	private Ray farRay;
	private float dist;
	
	private bool invalid;
	
	private Vector3 targetAnchor;
	private Quaternion targetRotation;
	
	private NetworkedPlayer lastTopDog;
	
	private bool newIndicator;

	void Start () {
		// The pixel size is read once here and is used later to turn screen points into 0 to 1
		// units.
		pixelWidth = Camera.main.pixelWidth;
		pixelHeight = Camera.main.pixelHeight;
		
		centerPoint = new Vector3(0.5f, 0.5f, 0);
		centerPoint_pixels = new Vector3(centerPoint.x * pixelWidth, centerPoint.y * pixelHeight, 0);
		
		// The four planes bound the unit viewport square at x=0, y=1, x=1 and y=0, each with its
		// normal facing inward.
		leftPlane = new Plane(Vector3.right, Vector3.up * 0.5f);
		topPlane = new Plane(Vector3.down, Vector3.up + Vector3.right * 0.5f);
		rightPlane = new Plane(Vector3.left, Vector3.up * 0.5f + Vector3.right);
		bottomPlane = new Plane(Vector3.up, Vector3.right * 0.5f);
	
		fadeGroup.alpha = 0;
	}

	void Update() {
		if(myPlayer == null || topDog == null || (topDog.photonView.isMine && topDog.AiPhotonViewId() < 0)
			|| (!topDog.IsAlive())) {
			// fade out
			if(indicator.gameObject.activeSelf) {
				// Alpha moves 10 units per second, so a full fade takes 0.1 s. The indicator is
				// deactivated only once alpha reaches 0.
				if(fadeGroup.alpha != 0) {
					fadeGroup.alpha = Mathf.MoveTowards(fadeGroup.alpha, 0f, fadeSpeed * Time.deltaTime);
				}
				if(fadeGroup.alpha == 0) {
					indicator.gameObject.SetActive(false);
				}
			} else {
				if(fadeGroup.alpha != 0) {
					fadeGroup.alpha = 0f;
				}
			}
		} else {
			// fade in or stay?
			if(!indicator.gameObject.activeSelf) {
				// A freshly shown indicator starts transparent, and newIndicator makes its first
				// placement snap instead of slide.
				indicator.gameObject.SetActive(true);

				fadeGroup.alpha = 0f;
				newIndicator = true;
			} else {
				if(fadeGroup.alpha != 1) {
					fadeGroup.alpha = Mathf.MoveTowards(fadeGroup.alpha, 1f, fadeSpeed * Time.deltaTime);
				}
				newIndicator = false;
			}

			// now that we have the crown, we know where it is.
			var topDogTransform = topDog.transform;
			
			// x and y are in range 0-1. z is still world position.
			farPt = Camera.main.WorldToScreenPoint(topDogTransform.position + Vector3.up);
			// Only x and y are normalised. z keeps the depth that WorldToScreenPoint returns.
			farPt.x = farPt.x / pixelWidth;
			farPt.y = farPt.y / pixelHeight;
			farVector = farPt - centerPoint;
			
			// are we on screen? 
			if(farPt.x > 0 && farPt.x < 1 && farPt.y > 0 && farPt.y < 1) {
				// hide and do nothing
				if(indicator.gameObject.activeSelf) {
					indicator.gameObject.SetActive(false);
				}
			} else {
				// off screen, so problems!
				farVector = (farPt - centerPoint).normalized;
				farRay = new Ray(centerPoint, farVector);
				invalid = false;
				// choose a crossing plane - ORDER IS IMPORTANT!
				if(rightPlane.Raycast(farRay, out dist)) {
					rightCrossing = centerPoint + farVector * dist;
					if(rightCrossing.y >= 0 && rightCrossing.y <= 1) {
						edgePt = rightCrossing;
					} else {
						if(topPlane.Raycast(farRay, out dist)) {
							topCrossing = centerPoint + farVector * dist;
							if(topCrossing.x >= 0 && topCrossing.x <= 1) {
								edgePt = topCrossing;
							} else {
								// A corner is used when neither the side crossing nor the top or
								// bottom crossing lands inside the square.
								edgePt = new Vector3(1f, 1f, 0f);
							}
						} else if(bottomPlane.Raycast(farRay, out dist)) {
							bottomCrossing = centerPoint + farVector * dist;
							if(bottomCrossing.x >= 0 && bottomCrossing.x <= 1) {
								edgePt = bottomCrossing;
							} else {
								edgePt = new Vector3(1f, 0f, 0f);
							}
						} else {
							// Reached when no edge beyond the side is hit ahead of the centre.
							invalid = true;
						}
					}
				} else if(leftPlane.Raycast(farRay, out dist)) {
					leftCrossing = centerPoint + farVector * dist;
					if(leftCrossing.y >= 0 && leftCrossing.y <= 1) {
						edgePt = leftCrossing;
					} else {
						if(topPlane.Raycast(farRay, out dist)) {
							topCrossing = centerPoint + farVector * dist;
							if(topCrossing.x >= 0 && topCrossing.x <= 1) {
								edgePt = topCrossing;
							} else {
								edgePt = new Vector3(0f, 1f, 0f);
							}
						} else if(bottomPlane.Raycast(farRay, out dist)) {
							bottomCrossing = centerPoint + farVector * dist;
							if(bottomCrossing.x >= 0 && bottomCrossing.x <= 1) {
								edgePt = bottomCrossing;
							} else {
								edgePt = new Vector3(0f, 0f, 0f);
							}
						} else {
							invalid = true;
						}
					}
				} else if(topPlane.Raycast(farRay, out dist)) {
					topCrossing = centerPoint + farVector * dist;
					if(topCrossing.x >= 0 && topCrossing.x <= 1) {
						edgePt = topCrossing;
					} else {
						if(leftPlane.Raycast(farRay, out dist)) {
							leftCrossing = centerPoint + farVector * dist;
							if(leftCrossing.y >= 0 && leftCrossing.y <= 1) {
								edgePt = leftCrossing;
							} else {
								edgePt = new Vector3(0f, 1f, 0f);
							}
						} else if(rightPlane.Raycast(farRay, out dist)) {
							rightCrossing = centerPoint + farVector * dist;
							if(rightCrossing.y >= 0 && rightCrossing.y <= 1) {
								edgePt = rightCrossing;
							} else {
								edgePt = new Vector3(1f, 1f, 0f);
							}
						} else {
							invalid = true;
						}
					}
				} else if(bottomPlane.Raycast(farRay, out dist)) {
					bottomCrossing = centerPoint + farVector * dist;
					if(bottomCrossing.x >= 0 && bottomCrossing.x <= 1) {
						edgePt = bottomCrossing;
					} else {
						if(leftPlane.Raycast(farRay, out dist)) {
							leftCrossing = centerPoint + farVector * dist;
							if(leftCrossing.y >= 0 && leftCrossing.y <= 1) {
								edgePt = leftCrossing;
							} else {
								edgePt = new Vector3(0f, 0f, 0f);
							}
						} else if(rightPlane.Raycast(farRay, out dist)) {
							rightCrossing = centerPoint + farVector * dist;
							if(rightCrossing.y >= 0 && rightCrossing.y <= 1) {
								edgePt = rightCrossing;
							} else {
								edgePt = new Vector3(1f, 0f, 0f);
							}
						} else {
							invalid = true;
						}
					}
				}
				
                if(invalid) {
					if(indicator.gameObject.activeSelf) {
						if(fadeGroup.alpha != 0) {
							fadeGroup.alpha = Mathf.MoveTowards(fadeGroup.alpha, 0f, fadeSpeed * Time.deltaTime);
						}
						if(fadeGroup.alpha == 0) {
							indicator.gameObject.SetActive(false);
						}
					} else {
						if(fadeGroup.alpha != 0) {
							fadeGroup.alpha = 0f;
						}
					}

					// Clearing lastTopDog makes the next valid placement snap instead of easing
					// from a stale spot.
					lastTopDog = null;
					return;
                }
				
				// Setting the min and max anchors to the same normalised point pins the indicator
				// to that edge point of its parent rect.
				targetAnchor = new Vector2(edgePt.x, edgePt.y);
				// The angle runs from screen right to the vector from the local player's screen
				// point to the target's screen point, with both taken one unit above the player.
				targetRotation = Quaternion.Euler(0, 0, Util.AngleSigned(Vector3.right, new Vector3(farPt.x * pixelWidth, farPt.y * pixelHeight, 0) - Camera.main.WorldToScreenPoint(myPlayer.transform.position + Vector3.up), Vector3.forward));
				
				if(indicator.gameObject.activeSelf) {
					// The indicator snaps when it is newly shown or when topDog has changed.
					// Otherwise it eases with a factor of 8 * deltaTime, about 13% of the
					// remaining gap per frame at 60 fps.
					if(newIndicator || (topDog != lastTopDog)) {
						indicator.anchorMax = targetAnchor;
						indicator.anchorMin = targetAnchor;
						indicator.rotation = targetRotation;
					} else {
						indicator.anchorMax = Vector2.Lerp(indicator.anchorMax, targetAnchor, 8 * Time.deltaTime);
						indicator.anchorMin = indicator.anchorMax;
						indicator.rotation = Quaternion.Slerp(indicator.rotation, targetRotation, 8 * Time.deltaTime);
					}
					// Keeps the crown upright whatever way the arrow points.
					crown.rotation = Quaternion.identity;
				}
				lastTopDog = topDog;
			}
		}
	}
}
