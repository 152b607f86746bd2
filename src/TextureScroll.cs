/*
 * Every frame, shifts the main texture offset of each renderer under this object by the speed pair
 * times deltaTime, so textures scroll steadily.
 */
using UnityEngine;

public class TextureScroll : MonoBehaviour 
{
	[SerializeField] private float verticalSpeed;
	[SerializeField] private float horizontalSpeed=1f;
	void Update()
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
		{
			r.material.mainTextureOffset+=(new Vector2(horizontalSpeed,verticalSpeed)*Time.deltaTime);
		}
	}
}
