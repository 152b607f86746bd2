/*
 * Static helpers for walking transform hierarchies, signed angles and clock-style time strings.
 */
using UnityEngine;
using System.Collections.Generic;

public class Util {

	/// <summary>
	/// Sets the layer on the object and every descendant, depth first; a null object does nothing.
	/// </summary>
	public static void SetLayerRecursively(GameObject obj, int newLayer)
	{
        if (null == obj) {
            return;
        }

        obj.layer = newLayer;
        
        foreach (Transform child in obj.transform)
		{
			if (null == child) {
				continue;
			}

			SetLayerRecursively(child.gameObject, newLayer);
		}
	}

	/// <summary>
	/// Example: v0 right, v1 forward, n up gives a cross product of (0,-1,0), so the result is
	/// atan2(-1, 0) = -90. This holds only for a unit n normal to both vectors.
	/// </summary>
	public static float AngleSigned(Vector3 v0, Vector3 v1, Vector3 n)
	{
		 float angle = Mathf.Atan2( Vector3.Dot(n, Vector3.Cross(v0,v1)), Vector3.Dot(v0,v1) );

		 return angle * Mathf.Rad2Deg;
	}

	/// <summary>
	/// Checks the root, then for each child its name and its whole subtree before moving to the
	/// next sibling. Returns the first match, or null.
	/// </summary>
	public static Transform FindChildRecursive(Transform transform, string name)
	{
		if(transform.name == name)
		{
			return transform;
		}

		Transform ret = null;

		foreach (Transform child in transform)
		{
			if(child.name == name)
			{
				return child;
			}

			if(child.childCount > 0)
			{
				ret = FindChildRecursive(child, name);

				if(ret)
				{
					return ret;
				}
			}
		}

		return ret;
	}

	/// <summary>
	/// Adds in post-order, so children come before their parent and the root is last; the list is
	/// appended to, not cleared.
	/// </summary>
	public static void GetTransformList(Transform transform, List<Transform> tList)
	{
		foreach (Transform child in transform)
		{
			GetTransformList(child, tList);
		}

		tList.Add(transform);
	}

	/// <summary>
	/// Zero or negative gives "0:00" in both modes. Example: 3725 gives "1:02:05" with hours, or
	/// "62:05" without.
	/// </summary>
	public static string TimeToString(float time, bool includeHour = true) {
		string result = string.Empty;
		if (time <= 0)
		{
			result = "0:00";
		}
		else if (!includeHour)
		{
			int minutes = Mathf.FloorToInt(time / 60);
			int seconds = Mathf.FloorToInt(time) % 60;
			result = minutes.ToString() + ":" + seconds.ToString().PadLeft(2, '0');
		}
		else if (includeHour)
		{
			int hour = Mathf.FloorToInt(time / 3600);
			int minutes = (Mathf.FloorToInt(time) % 3600) / 60;
			int seconds = Mathf.FloorToInt(time) % 60;
			result = hour.ToString() + ":" + minutes.ToString().PadLeft(2, '0') + ":" + seconds.ToString().PadLeft(2, '0');
		}
		return result;
	}
}
