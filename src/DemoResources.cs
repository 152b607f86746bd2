/*
 * Provides one shared bold 20-point GUIStyle for waypoint labels, created on first access and then
 * reused.
 */
using UnityEngine;

public static class DemoResources {

  private static GUIStyle _wayPointLabelStyle;
  public static GUIStyle wayPointLabelStyle {
    get {
      if (_wayPointLabelStyle == null) {
				_wayPointLabelStyle = new GUIStyle ();
				_wayPointLabelStyle.fontSize = 20;
				_wayPointLabelStyle.fontStyle = FontStyle.Bold;
			}
			return _wayPointLabelStyle;
		}
  }
}
