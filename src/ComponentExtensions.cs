using UnityEngine;

public static class ComponentExtensions {

	// A UI object's transform is its RectTransform; null for any other object.
	public static RectTransform rectTransform(this Component component) {
		return component.transform as RectTransform;
	}
}
