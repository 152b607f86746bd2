/*
 * A coin that flies across the menu: Go moves it from one point to another over duration seconds,
 * calls onArrive there and hands the coin back to its pool.
 */
using UnityEngine;
using System;
using System.Collections;

public class CoinDinger : MonoBehaviour
{
	[SerializeField]
	private float duration = 0.5f;

	public void Go(Vector3 from, Vector3 to, Action onArrive)
	{
		StartCoroutine(Fly(from, to, onArrive));
	}

	IEnumerator Fly(Vector3 from, Vector3 to, Action onArrive)
	{
		for (float t = 0f; t < duration; t += Time.deltaTime)
		{
			transform.position = Vector3.Lerp(from, to, t / duration);
			yield return null;
		}
		transform.position = to;
		if (onArrive != null)
		{
			onArrive();
		}
		ObjectPoolManager.DestroyPooled(gameObject);
	}
}
