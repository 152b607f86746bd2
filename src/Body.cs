/*
 * Builds a soldier body at runtime, turns perk levels into one attack descriptor, plays hit, aim
 * and tint feedback, and hands its limbs to a ragdoll on death. Create yields the instance,
 * RigHead parents a head under a new head_pivot_damage node and colors skin, and RigPerks fills
 * named pivots with part prefabs and inserts aim_up_pivot under the right arm. RigHead must run
 * before RigPerks, because RigPerks finds the head pivot by that name. ApplyPerk rewrites the
 * shared descriptor and re-picks the attack transform. Update eases the pivots that TakeDamage,
 * AimUp and AimDown disturb back to their rest poses, and Ragdollify ends this by clearing those
 * pivots.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Body : BodyPart
{
	public Sex sex = Sex.NON_BINARY;

	/// <summary>
	/// Serialized baseline attack, changed in place by every ApplyPerk call and returned by
	/// StandardAttack.
	/// </summary>
	[SerializeField] private FireEffect.StandardAttackDescriptor standardAttackDescriptor;

	/// <summary>
	/// Holds the latest level per perk type, because a repeat ApplyPerk overwrites it. The whole
	/// map is passed to PerkManager.Damage.
	/// </summary>
	private Dictionary<PerkType, int>	activePerks		= new Dictionary<PerkType, int>();

	/// <summary>
	/// RigHead applies this only when the head is female; otherwise the BraTech objects are
	/// switched off.
	/// </summary>
	public Color				braTechColor	= Color.white;
	/// <summary>
	/// When set, RigPerks skips both leg part lists.
	/// </summary>
	[SerializeField] private bool noLegs;
	/// <summary>
	/// These prefab arrays are instantiated by RigPerks under the matching named pivots. Right-arm
	/// parts go under aim_up_pivot, not the arm pivot itself.
	/// </summary>
	[SerializeField] private GameObject[] leftLegParts;
	[SerializeField] private GameObject[] rightLegParts;
	[SerializeField] private GameObject[] bodyParts;
	[SerializeField] private GameObject[] headParts;
	[SerializeField] private GameObject[] leftArmParts;
	[SerializeField] private GameObject[] rightArmParts;

	/// <summary>
	/// Set by ResolveAttackTransform to the highest-priority active AttackTransform, or null if
	/// none qualifies.
	/// </summary>
	[HideInInspector] public Transform	attackTransform;
		             /// <summary>
		             /// Parent of the head_pivot_damage node that RigHead creates.
		             /// </summary>
		             public Transform		headPivot;
		             /// <summary>
		             /// Update eases this and legsPivot back to their Start positions. Ragdollify
		             /// sets both to null, which stops that easing.
		             /// </summary>
		             public Transform		bodyPivot;
		             public Transform		legsPivot;

	private Head head;
	/// <summary>
	/// Rest poses: the two positions come from Start, the head rotation from RigHead.
	/// </summary>
	private Vector3 defaultBodyPosition;
	private Vector3 defaultLegsPosition;
	private Quaternion defaultHeadRotation;
	/// <summary>
	/// Set by AimUp and AimDown; Update turns aimUpPivot toward it.
	/// </summary>
	private Quaternion aimUpTarget = Quaternion.identity;

	/// <summary>
	/// Created by RigHead. TakeDamage tilts it, Update restores it, and Ragdollify resets it and
	/// sets it to null.
	/// </summary>
	private Transform headPivot_damage;
	/// <summary>
	/// Created by RigPerks so that turning it swings the whole right arm with its parts.
	/// </summary>
	private Transform aimUpPivot;

	/// <summary>
	/// Flips as soon as a fade starts, so a second call in the same direction is ignored even
	/// mid-fade. tintRoutine lets the opposite call stop the running fade.
	/// </summary>
	private bool isBlue;
	private Coroutine tintRoutine;
	/// <summary>
	/// Toggled after each footstep and passed to SurfaceToGameSound to alternate the step sound.
	/// </summary>
	private bool stepTick;

	public enum Sex {
		MALE,
		FEMALE,
		NON_BINARY
	}

	/// <summary>
	/// If a pivot is unassigned, its default stays at the zero vector and Update never touches it.
	/// </summary>
	protected override void Start() {
		base.Start();
		if (bodyPivot != null) {
			defaultBodyPosition = bodyPivot.transform.localPosition;
		}

		if(legsPivot != null) {
			defaultLegsPosition = legsPivot.transform.localPosition;
		}
	}

	/// <summary>
	/// Does nothing if Head.Create returns null. If no head_pivot_anim is found, the head is not
	/// parented and headPivot_damage stays null.
	/// </summary>
	public void RigHead(string headId) {
		head = Head.Create(headId);
		if (head != null) {
			// Setup head_pivot_damage
			Transform headPivotAnim = FindDeepChild(transform, "head_pivot_anim");
			if (headPivotAnim != null) {
				// The new node goes under headPivot, between it and the head, so hit tilts rotate
				// the head without touching headPivot.
				GameObject headPivotDamageObject = new GameObject("head_pivot_damage");
				headPivot_damage = headPivotDamageObject.transform;
				headPivot_damage.SetParent(headPivot);
				headPivot_damage.localPosition = Vector3.zero;
				headPivot_damage.localRotation = Quaternion.identity;
				headPivot_damage.localScale = Vector3.one;
				// This captures identity, the pose Update and TakeDamage return to.
				defaultHeadRotation = headPivot_damage.localRotation;

				head.transform.SetParent(headPivot_damage);
				head.transform.localPosition = Vector3.zero;
				head.transform.localScale = Vector3.one;
				head.transform.localRotation = Quaternion.identity;
			}

			// color the skin of the body, considering shared materials
			Material skinMaterial = null;
			// The first SkinPart, inactive ones included, makes the colored material; every later
			// part shares it, so all skin uses one material.
			foreach (SkinPart skinPart in GetComponentsInChildren<SkinPart>(true)) {
				if (skinMaterial == null) {
					skinMaterial = skinPart.Colorize(head.skinColor);
				}
				else {
					skinPart.ShareMaterial(skinMaterial);
				}
			}
			foreach (BraTech braTech in GetComponentsInChildren<BraTech>(true)) {
				if (head.isFemale) {
					braTech.Colorize(braTechColor);
				} else {
					braTech.gameObject.SetActive(false);
				}
			}
		}
	}

	public void ShowNormalHead() {
		if (head != null) {
			head.ShowNormalHead();
		}
	}

	public void ShowShootingHead() {
		if (head != null) {
			head.ShowShootingHead();
		}
	}

	/// <summary>
	/// For each of six named pivots found on both hierarchies, the body's pivot is moved under the
	/// ragdoll's pivot, snapped to it, and the ragdoll bone gets the launch velocity; the head gets
	/// 1.1 times it. A pivot missing on either side is skipped.
	/// </summary>
	public void Ragdollify(Transform ragdollTransform, Vector3 velocity) {
		if (transform == null) {
			return;
		}
		DropPerkParts(velocity);

		// Parenting and zeroing puts the ragdoll at this body's origin with unit scale and the
		// body pivot's rotation; unparenting with true keeps that world pose.
		ragdollTransform.SetParent(transform);
		ragdollTransform.localPosition = Vector3.zero;
		ragdollTransform.localScale = Vector3.one;
		if (bodyPivot != null) {
			ragdollTransform.rotation = bodyPivot.rotation;
		}
		ragdollTransform.SetParent(null, true);

		Transform leftLegRagdollPivot = FindDeepChild(ragdollTransform, "leg_left_pivot");
		Transform leftLegBodyPivot = FindDeepChild(transform, "leg_left_pivot");
		if (leftLegRagdollPivot != null && leftLegBodyPivot != null) {
			// SetParent keeps the world pose, then the local reset snaps the limb onto the ragdoll
			// bone.
			leftLegBodyPivot.SetParent(leftLegRagdollPivot, true);
			leftLegBodyPivot.localPosition = Vector3.zero;
			leftLegBodyPivot.localRotation = Quaternion.identity;
			leftLegBodyPivot.localScale = Vector3.one;
			leftLegRagdollPivot.GetComponent<Rigidbody>().velocity = velocity;
		}
		Transform rightLegRagdollPivot = FindDeepChild(ragdollTransform, "leg_right_pivot");
		Transform rightLegBodyPivot = FindDeepChild(transform, "leg_right_pivot");
		if (rightLegRagdollPivot != null && rightLegBodyPivot != null) {
			rightLegBodyPivot.SetParent(rightLegRagdollPivot, true);
			rightLegBodyPivot.localPosition = Vector3.zero;
			rightLegBodyPivot.localRotation = Quaternion.identity;
			rightLegBodyPivot.localScale = Vector3.one;
			rightLegRagdollPivot.GetComponent<Rigidbody>().velocity = velocity;
		}
		Transform headRagdollPivot = FindDeepChild(ragdollTransform, "head_pivot_anim");
		Transform headBodyPivot = FindDeepChild(transform, "head_pivot_anim");
		if (headRagdollPivot != null && headBodyPivot != null) {
			headBodyPivot.SetParent(headRagdollPivot, true);
			headBodyPivot.localPosition = Vector3.zero;
			headBodyPivot.localRotation = Quaternion.identity;
			headBodyPivot.localScale = Vector3.one;
			headRagdollPivot.GetComponent<Rigidbody>().velocity = velocity * 1.1f;
		}
		Transform leftArmRagdollPivot = FindDeepChild(ragdollTransform, "arm_left_pivot");
		Transform leftArmBodyPivot = FindDeepChild(transform, "arm_left_pivot");
		if (leftArmRagdollPivot != null && leftArmBodyPivot != null) {
			leftArmBodyPivot.SetParent(leftArmRagdollPivot, true);
			leftArmBodyPivot.localPosition = Vector3.zero;
			leftArmBodyPivot.localRotation = Quaternion.identity;
			leftArmBodyPivot.localScale = Vector3.one;
			leftArmRagdollPivot.GetComponent<Rigidbody>().velocity = velocity;
		}
		Transform rightArmRagdollPivot = FindDeepChild(ragdollTransform, "arm_right_pivot");
		Transform rightArmBodyPivot = FindDeepChild(transform, "arm_right_pivot");
		if (rightArmRagdollPivot != null && rightArmBodyPivot != null) {
			rightArmBodyPivot.SetParent(rightArmRagdollPivot, true);
			rightArmBodyPivot.localPosition = Vector3.zero;
			rightArmBodyPivot.localRotation = Quaternion.identity;
			rightArmBodyPivot.localScale = Vector3.one;
			rightArmRagdollPivot.GetComponent<Rigidbody>().velocity = velocity;
		}
		Transform bodyRagdollPivot = FindDeepChild(ragdollTransform, "body_pivot");
		Transform bodyBodyPivot = FindDeepChild(transform, "body_pivot");
		if (bodyRagdollPivot != null && bodyBodyPivot != null) {
			bodyBodyPivot.SetParent(bodyRagdollPivot, true);
			bodyBodyPivot.localPosition = Vector3.zero;
			bodyBodyPivot.localRotation = Quaternion.identity;
			bodyBodyPivot.localScale = Vector3.one;
			bodyRagdollPivot.GetComponent<Rigidbody>().velocity = velocity;
		}

		// Cleared so Update no longer pulls these pivots back toward their rest positions.
		bodyPivot = null;
		legsPivot = null;

		// Reset before release so the detached limbs keep no leftover hit tilt or aim angle.
		headPivot_damage.localRotation = Quaternion.identity;
		headPivot_damage = null;

		aimUpPivot.localRotation = Quaternion.identity;
		aimUpPivot = null;
	}

	/// <summary>
	/// Drops top-level active perk parts and every active gun as loose physics debris that is
	/// destroyed after 4 to 5 seconds.
	/// </summary>
	private void DropPerkParts(Vector3 velocity) {
		// if a perk part has no other parent perk parts, spawn a rigidbody on it and launch it
		foreach (PerkPart perkPart in GetComponentsInChildren<PerkPart>(false)) {
			// GetComponentsInParent includes the part itself, so a length of 1 means no PerkPart
			// ancestor. Nested parts fall with their parent, and parts inside a gun fall with the
			// gun.
			if (perkPart.doNotDrop || perkPart.GetComponentsInParent<PerkPart>().Length != 1 || perkPart.GetComponentInParent<Gun>() != null) {
				continue;
			}
			Rigidbody rb = perkPart.gameObject.AddComponent<Rigidbody>();
			rb.mass = 1f;
			MeshCollider coll = perkPart.gameObject.AddComponent<MeshCollider>();
			coll.sharedMesh = perkPart.GetComponent<MeshFilter>().sharedMesh;
			coll.convex = true;
			Util.SetLayerRecursively(perkPart.gameObject, LayerMask.NameToLayer("Gibs"));
			// Half the death velocity, scaled by a random factor of 0.8 to 1.2. For an input speed
			// of 10, the part leaves at 4 to 6.
			rb.velocity = velocity * 0.5f * Random.Range(0.8f, 1.2f);

			perkPart.transform.SetParent(null);
			Destroy(perkPart.gameObject, Random.Range(4f, 5f));
		}

		// add a rigidbody to any gun too
		foreach (Gun gun in GetComponentsInChildren<Gun>()) {
			Rigidbody rb = gun.gameObject.AddComponent<Rigidbody>();
			rb.mass = 1f;
			// A gun can have several meshes, so each active MeshFilter gets its own convex
			// collider on the one gun rigidbody.
			foreach (MeshFilter mf in gun.GetComponentsInChildren<MeshFilter>(false)) {
				MeshCollider coll = mf.gameObject.AddComponent<MeshCollider>();
				coll.sharedMesh = mf.sharedMesh;
				coll.convex = true;
			}
			Util.SetLayerRecursively(gun.gameObject, LayerMask.NameToLayer("Gibs"));
			rb.velocity = velocity * 0.5f * Random.Range(0.8f, 1.2f);

			gun.transform.SetParent(null);
			Destroy(gun.gameObject, Random.Range(4f, 5f));
		}
	}

	/// <summary>
	/// Pushes with the same force and torque each frame until the timeout passes or the rigidbody
	/// is destroyed.
	/// </summary>
	private IEnumerator ApplyForceOverTime(Rigidbody rb, Vector3 force, Vector3 torque, float timeout) {
		float timeoutTime = Time.time + timeout;
		while (rb != null && Time.time < timeoutTime) {
			rb.AddForce(force);
			rb.AddTorque(torque);
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Waits for end of frame, then zeroes the local pose of each surviving transform; null entries
	/// are skipped.
	/// </summary>
	private IEnumerator WaitThenFixRagdoll(Transform[] transforms) {
		yield return new WaitForEndOfFrame();
		for (int i = 0; i < transforms.Length; ++i) {
			if (transforms[i] != null) {
				transforms[i].localPosition = Vector3.zero;
				transforms[i].localRotation = Quaternion.identity;
				transforms[i].localScale = Vector3.one;
			}
		}
	}

	#region API
	/// <summary>
	/// Each group of part prefabs is instantiated under its pivot, found by a deep name search; a
	/// missing pivot skips its group.
	/// </summary>
	public void RigPerks() {
		if (!noLegs) {
			Transform leftLegPivot = FindDeepChild(transform, "leg_left_pivot");
			if (leftLegPivot != null) {
				for (int i = 0; i < leftLegParts.Length; ++i) {
					GameObject legObject = Instantiate(leftLegParts[i], leftLegPivot);
					legObject.transform.localPosition = Vector3.zero;
					legObject.transform.localScale = Vector3.one;
					legObject.transform.localRotation = Quaternion.identity;
				}
			}
			Transform rightLegPivot = FindDeepChild(transform, "leg_right_pivot");
			if (rightLegPivot != null) {
				for (int i = 0; i < rightLegParts.Length; ++i) {
					GameObject legObject = Instantiate(rightLegParts[i], rightLegPivot);
					legObject.transform.localPosition = Vector3.zero;
					legObject.transform.localScale = Vector3.one;
					legObject.transform.localRotation = Quaternion.identity;
				}
			}
		}
		Transform bodyPivot = FindDeepChild(transform, "body_pivot");
		if (bodyPivot != null) {
			for (int i = 0; i < bodyParts.Length; ++i) {
				GameObject bodyObject = Instantiate(bodyParts[i], bodyPivot);
				bodyObject.transform.localPosition = Vector3.zero;
				bodyObject.transform.localScale = Vector3.one;
				bodyObject.transform.localRotation = Quaternion.identity;
			}
		}
		// This node exists only if RigHead ran first and found head_pivot_anim.
		Transform headPivot = FindDeepChild(transform, "head_pivot_damage");
		if (headPivot != null) {
			for (int i = 0; i < headParts.Length; ++i) {
				GameObject headObject = Instantiate(headParts[i], headPivot);
				headObject.transform.localPosition = Vector3.zero;
				headObject.transform.localScale = Vector3.one;
				headObject.transform.localRotation = Quaternion.identity;
			}
		}
		Transform leftArmPivot = FindDeepChild(transform, "arm_left_pivot");
		if (leftArmPivot != null) {
			for (int i = 0; i < leftArmParts.Length; ++i) {
				GameObject armObject = Instantiate(leftArmParts[i], leftArmPivot);
				armObject.transform.localPosition = Vector3.zero;
				armObject.transform.localScale = Vector3.one;
				armObject.transform.localRotation = Quaternion.identity;
			}
		}
		Transform rightArmPivot = FindDeepChild(transform, "arm_right_pivot");
		if (rightArmPivot != null) {
			// Existing children are collected first so the reparenting loop below does not change
			// the hierarchy it is walking.
			List<Transform> rightArmChildren = new List<Transform>();
			foreach (Transform child in rightArmPivot) {
				if (child != rightArmPivot) {
					rightArmChildren.Add(child);
				}
			}

			// The new pivot sits at the arm pivot's origin. Existing children move under it
			// keeping their world pose, so turning it swings them and the new arm parts together.
			GameObject aimUpPivotObject = new GameObject("aim_up_pivot");
			aimUpPivot = aimUpPivotObject.transform;
			aimUpPivot.SetParent(rightArmPivot);
			aimUpPivot.localPosition = Vector3.zero;
			aimUpPivot.localScale = Vector3.one;
			aimUpPivot.localRotation = Quaternion.identity;

			foreach (Transform kid in rightArmChildren) {
				kid.SetParent(aimUpPivot, true);
			}

			for (int i = 0; i < rightArmParts.Length; ++i) {
				GameObject armObject = Instantiate(rightArmParts[i], aimUpPivot);
				armObject.transform.localPosition = Vector3.zero;
				armObject.transform.localScale = Vector3.one;
				armObject.transform.localRotation = Quaternion.identity;
			}
		}

		// hide any perk parts on the body
		foreach (PerkPart perkPart in GetComponentsInChildren<PerkPart>(true)) { perkPart.Hide(); }
		// Perk parts start hidden; ApplyPerk shows the ones that match each perk through ShowHide.
		foreach (Crown crown in GetComponentsInChildren<Crown>(true)) { crown.Hide(); }
		ResolveAttackTransform();

		// body parts don't receive shadows
		foreach (MeshRenderer r in GetComponentsInChildren<MeshRenderer>(true)) { r.receiveShadows = false; }
	}

	/// <summary>
	/// Checks direct children by name first, then searches depth-first through each child in order.
	/// Returns the first match, or null if nothing in the subtree matches.
	/// </summary>
	public static Transform FindDeepChild(Transform t, string tName) {
		Transform result = t.Find(tName);
		if (result != null) { return result; }
		foreach (Transform child in t) {
			if (child != t) {
				result = FindDeepChild(child, tName);
				if (result != null)
					return result;
			}
		}
		return null;
	}

	/// <summary>
	/// Locked bodies are refused. The stored id is what SelectedBodyId later returns.
	/// </summary>
	public override bool Select() {
		if (!unlocked) { return false; }
		PlayerPrefs.SetString("selectedBody", id);
		return true;
	}

	public void Blueify(float overTime) {
		if (!isBlue) {
			// The running fade is stopped first so two coroutines never write the same colors.
			if (tintRoutine != null) { StopCoroutine(tintRoutine); }
			tintRoutine = StartCoroutine(BlueifyOverTime(overTime));
			isBlue = true;
		}
	}

	/// <summary>
	/// The renderer list is taken once, so renderers added during the fade are not tinted. Zero or
	/// negative time tints at once.
	/// </summary>
	private IEnumerator BlueifyOverTime(float time) {
		MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
		if (time <= 0f) {
			foreach (MeshRenderer meshRenderer in meshRenderers) {
				meshRenderer.material.color = Color.cyan;
			}
			yield break;
		}
		float t = 0f;
		// t grows by deltaTime / time each frame. For time 0.5 at 60 fps, that is about 0.033 per
		// frame, about 30 frames.
		float delta = 1f / time;
		while (t < 1f) {
			foreach (MeshRenderer meshRenderer in meshRenderers) {
				if (meshRenderer != null) {
					meshRenderer.material.color = Color.Lerp(Color.white, Color.cyan, t);
				}
			}
			t += Time.deltaTime * delta;
			yield return new WaitForEndOfFrame();
		}
		// The loop stops with t just under 1, so this pass sets the exact end color.
		foreach (MeshRenderer meshRenderer in meshRenderers) {
			if (meshRenderer != null) {
				meshRenderer.material.color = Color.cyan;
			}
		}
	}

	public void ResumeAnimations() {
		NetworkedPlayer np = GetComponentInParent<NetworkedPlayer>();
		if (np != null) {
			np.ResumeAnimations();
		}
	}

	public void UnBlueify(float overTime) {
		if (isBlue) {
			if (tintRoutine != null) { StopCoroutine(tintRoutine); }
			tintRoutine = StartCoroutine(UnBlueifyOverTime(overTime));
			isBlue = false;
		}
	}

	/// <summary>
	/// Mirrors BlueifyOverTime, fading from cyan back to white.
	/// </summary>
	private IEnumerator UnBlueifyOverTime(float time) {
		MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
		if (time <= 0f) {
			foreach (MeshRenderer meshRenderer in meshRenderers) {
				meshRenderer.material.color = Color.white;
			}
			yield break;
		}
		float t = 0f;
		float delta = 1f / time;
		while (t < 1f) {
			foreach (MeshRenderer meshRenderer in meshRenderers) {
				if (meshRenderer != null) {
					meshRenderer.material.color = Color.Lerp(Color.cyan, Color.white, t);
				}
			}
			t += Time.deltaTime * delta;
			yield return new WaitForEndOfFrame();
		}
		foreach (MeshRenderer meshRenderer in meshRenderers) {
			if (meshRenderer != null) {
				meshRenderer.material.color = Color.white;
			}
		}
	}

	/// <summary>
	/// Falls back to GameController.defaultBodyId when no selection was ever saved.
	/// </summary>
	public static string SelectedBodyId() {
		if (PlayerPrefs.HasKey("selectedBody")) {
			return PlayerPrefs.GetString("selectedBody");
		}
		return GameController.defaultBodyId;
	}

	/// <summary>
	/// Tries the prefab factory first; if that gives no Body, it loads every Body under the
	/// resources path. An empty id picks a random one; otherwise the first matching id is used, and
	/// null is returned if none matches.
	/// </summary>
	public static Body Create(string id) {
		Body body = null;
		GameObject bodyObj = PrefabFactory.Instance().CreateBodyPrefab(id);
		if (bodyObj != null) {
			body = bodyObj.GetComponent<Body>();
			if(body != null) {
				return body;
			}
		}
		Object[] bodies = Resources.LoadAll("Prefabs/Soldiers/Bodies", typeof(Body));
		if (string.IsNullOrEmpty(id)) {
			// random body
			body = Instantiate(bodies[Random.Range(0, bodies.Length)]) as Body;
		
		} else {
			// based on id
			foreach (Body b in bodies) {
				if (b.id == id) {
					body = Instantiate(b);
					break;
				}
			}
		}
		Resources.UnloadUnusedAssets();
		return body;
	}

	/// <summary>
	/// Instantiates each non-unlisted Body prefab found under Prefabs/Heroes and hands it to the
	/// carousel.
	/// </summary>
	public static void PopulateScrollView(Carousel c) {
		Object[] bodies = Resources.LoadAll("Prefabs/Heroes", typeof(Body));

		// setup buttons
		foreach (Body b in bodies) {
			if (!b.unlisted) {
				Body newBody = Instantiate(b);
				c.AddEntry(newBody);
			}
		}
	}

	public void PlayFootStep() {
		SurfaceType surf = FootstepZone.defaultSurface;
		// Looks for a collider on layer bit 15 within 0.1 units of the legs pivot. Only the first
		// hit's FootstepZone decides the surface, and the default surface applies if there is
		// none.
		Collider[] hitColliders = Physics.OverlapSphere(legsPivot.transform.position, .1f, (1 << 15));
		if (hitColliders.Length > 0) {
			FootstepZone fz = hitColliders[0].gameObject.GetComponent<FootstepZone>();
			if (fz != null) {
				surf = fz.surfaceType;
			}
		}
		SoundManager.PlaySoundAt(FootstepZone.SurfaceToGameSound(surf, stepTick), transform.position, 0.4f);
		stepTick = !stepTick;
	}

	public FireEffect.StandardAttackDescriptor StandardAttack() {
		return standardAttackDescriptor;
	}

	/// <summary>
	/// The switch rewrites only the fields this perk owns. Boolean perks are only ever set true
	/// here, and rapid or spread levels outside 1–3 leave the previous values. For example,
	/// WEAPON_SPREAD at level 2 gives 3 projectiles over 16 degrees.
	/// </summary>
	public void ApplyPerk(PerkType perkType, int perkLevel) {
		// record the perk level
		if (activePerks.ContainsKey(perkType)) {
			activePerks[perkType] = perkLevel;
		}
		else {
			activePerks.Add(perkType, perkLevel);
		}

		switch (perkType) {
			case PerkType.WEAPON_CRITICAL_HIT:
				standardAttackDescriptor.critLevel = perkLevel;
				break;
			case PerkType.WEAPON_DMG_INCREASE:
				standardAttackDescriptor.dmgIncrease = perkLevel;
				break;
			case PerkType.WEAPON_EXPLOSION:
				standardAttackDescriptor.explosive = true;
				break;
			case PerkType.WEAPON_FIRE:
				standardAttackDescriptor.fire = true;
				break;
			case PerkType.WEAPON_HEALTH_DRAIN:
				standardAttackDescriptor.healthDrain = 1;
				break;
			case PerkType.WEAPON_LASER:
				standardAttackDescriptor.laser = true;
				break;
			case PerkType.WEAPON_PIERCING:
				standardAttackDescriptor.piercing = true;
				break;
			case PerkType.WEAPON_RAPID:
				switch (perkLevel) {
					case 1:
						standardAttackDescriptor.period = .25f;
						break;
					case 2:
						standardAttackDescriptor.period = .2f;
						break;
					case 3:
						standardAttackDescriptor.period = .15f;
						break;
					default:
						break;
				}
				break;
			case PerkType.WEAPON_RICOCHET:
				standardAttackDescriptor.ricochet = true;
				break;
			case PerkType.WEAPON_SEEKING:
				standardAttackDescriptor.seeking = true;
				break;
			case PerkType.WEAPON_SPREAD:
				switch (perkLevel) {
					case 1:
						standardAttackDescriptor.numProjectiles = 2;
						standardAttackDescriptor.spreadAngle = 6f;
						break;
					case 2:
						standardAttackDescriptor.numProjectiles = 3;
						standardAttackDescriptor.spreadAngle = 16f;
						break;
					case 3:
						standardAttackDescriptor.numProjectiles = 4;
						standardAttackDescriptor.spreadAngle = 32f;
						break;
					default:
						break;
				}
				break;
			case PerkType.WEAPON_TAR:
				standardAttackDescriptor.tar = true;
				break;
			case PerkType.WEAPON_RANGE:
				standardAttackDescriptor.range = PerkManager.Range(perkLevel);
				break;

			default:
				break;
		}
		// Damage is recomputed from every recorded perk, not just this one.
		standardAttackDescriptor.damage = PerkManager.Damage(activePerks);
		// compute bullet type
		if(!standardAttackDescriptor.seeking) {
			// not seeking
			if (standardAttackDescriptor.piercing && standardAttackDescriptor.explosive) {
				standardAttackDescriptor.bulletType = BulletTracer.BulletType.BASIC_EXPLOSIVE_PIERCING;
			}
			else if (standardAttackDescriptor.piercing) {
				standardAttackDescriptor.bulletType = BulletTracer.BulletType.BASIC_PIERCING;
			}
			else if (standardAttackDescriptor.explosive) {
				standardAttackDescriptor.bulletType = BulletTracer.BulletType.BASIC_EXPLOSIVE;
			}
			else {
				standardAttackDescriptor.bulletType = BulletTracer.BulletType.BASIC;
			}

		} else {
			// seeking
			if (standardAttackDescriptor.piercing && standardAttackDescriptor.explosive) {
				standardAttackDescriptor.bulletType = BulletTracer.BulletType.SEEKING_EXPLOSIVE_PIERCING;
			}
			else if (standardAttackDescriptor.piercing) {
				standardAttackDescriptor.bulletType = BulletTracer.BulletType.SEEKING_PIERCING;
			}
			else if (standardAttackDescriptor.explosive) {
				standardAttackDescriptor.bulletType = BulletTracer.BulletType.SEEKING_EXPLOSIVE;
			}
			else {
				standardAttackDescriptor.bulletType = BulletTracer.BulletType.SEEKING;
			}
		}

		// compute lingering effect mask
		int mask = 0x0;
		if (standardAttackDescriptor.fire) {
			mask |= 1 << (int)FireEffect.LastingEffectType.FIRE;
		}
		if (standardAttackDescriptor.tar) {
			mask |= 1 << (int)FireEffect.LastingEffectType.TAR;
		}
		if(standardAttackDescriptor.healthDrain > 0) {
			mask |= 1 << (int)FireEffect.LastingEffectType.HEALTH_DRAIN_TAKE;
		}
		if (standardAttackDescriptor.laser) {
			mask |= 1 << (int)FireEffect.LastingEffectType.LASER;
		}

		standardAttackDescriptor.lastingEffectMask = mask;
		foreach (PerkPart perkPart in GetComponentsInChildren<PerkPart>(true)) {
			perkPart.ShowHide(perkType, perkLevel);
		}

		// Re-resolved because the parts shown or hidden above may add or remove AttackTransforms.
		ResolveAttackTransform();
	}

	/// <summary>
	/// Only active AttackTransforms count. The strict comparison keeps the first one found on a
	/// tie, and priorities below 0 are never chosen.
	/// </summary>
	private void ResolveAttackTransform() {
		attackTransform = null;
		int maxPriority = -1;
		foreach (AttackTransform t in GetComponentsInChildren<AttackTransform>(false)) {
			if (t.priority > maxPriority) {
				attackTransform = t.transform;
				maxPriority = t.priority;
			}
		}
		Gun g = GetComponentInChildren<Gun>();
		if (g != null) {
			g.UpdateCritMuzzleEffectPosition(attackTransform);
		}
	}

	public ParticleSystem CritMuzzleEffect() {
		Gun g = GetComponentInChildren<Gun>();
		if (g != null) {
			return g.critMuzzleEffect;
		}
		return null;
	}

	/// <summary>
	/// The hit size is damage mapped from 0..20 onto 0..1 and clamped to 0.1..1. With damage 10,
	/// the factor is 0.5, so the head turns -7.5 degrees about the axis across the hit direction;
	/// damage 1 still gives -1.5 degrees.
	/// </summary>
	public void TakeDamage(float damage, Vector3 direction) {
		// puppet
		Vector3 jitterForce = direction.normalized * Mathf.Clamp(Mathf.InverseLerp(0f, 20f, damage), 0.1f, 1f) * 0.2f;
		// Resetting first means each hit replaces the last tilt instead of adding to it.
		headPivot_damage.localRotation = defaultHeadRotation;
		headPivot_damage.Rotate(Vector3.Cross(direction, Vector3.up).normalized * Mathf.Clamp(Mathf.InverseLerp(0f, 20f, damage), 0.1f, 1f) * -15f);
	}

	/// <summary>
	/// Positions return at 2 units per second, the head tilt at 120 degrees per second, and the aim
	/// at 900 degrees per second. A full 90-degree aim change takes about 0.1 seconds.
	/// </summary>
	private void Update() {
		if(bodyPivot != null) {
			if (bodyPivot.localPosition != defaultBodyPosition) {
				bodyPivot.localPosition = Vector3.MoveTowards(bodyPivot.localPosition, defaultBodyPosition, Time.deltaTime * 2f);
			}
		}
		if (legsPivot != null) {
			if (legsPivot.localPosition != defaultLegsPosition) {
				legsPivot.localPosition = Vector3.MoveTowards(legsPivot.localPosition, defaultLegsPosition, Time.deltaTime * 2f);
			}
		}
		if (headPivot_damage != null) {
			if (headPivot_damage.localRotation != defaultHeadRotation) {
				headPivot_damage.localRotation = Quaternion.RotateTowards(headPivot_damage.localRotation, defaultHeadRotation, Time.deltaTime * 120f);
			}
		}
		if (aimUpPivot != null) {
			if (aimUpPivot.localRotation != aimUpTarget) {
				aimUpPivot.localRotation = Quaternion.RotateTowards(aimUpPivot.localRotation, aimUpTarget, Time.deltaTime * 900f);
			}
		}
	}

	public void AimUp() {
		aimUpTarget = Quaternion.Euler(-90f, 0f, 0f);
	}
	public void AimDown() {
		aimUpTarget = Quaternion.identity;
	}

	/// <summary>
	/// Searches the hierarchy on every call.
	/// </summary>
	public Transform RightArmPivot() {
		return FindDeepChild(transform, "arm_right_pivot");
	}

	Gun menuGun;
	ParticleSystem menuMuzzle;

	/// <summary>
	/// The first gun found is cached, so later calls reuse it.
	/// </summary>
	public void menuFireEffect() {
		if(menuGun == null) { menuGun = GetComponentInChildren<Gun>(); }
		if (menuGun != null) { menuGun.PlayMenuMuzzle(); SoundManager.PlaySound2D(GameSound.Gameplay_GunShot_Standard, 0.3f); }
	}

	#endregion
}
