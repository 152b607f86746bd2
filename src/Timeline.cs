/*
 * Keeps time-stamped Vector3 or Quaternion samples, ordered by absolute network time, and answers
 * queries for times given relative to now. Set turns a relative offset into an absolute stamp,
 * then overwrites, inserts or appends. Get converts the stamps back with RelativeTime and then
 * interpolates between neighbours or extrapolates past either end. Now is PhotonNetwork.time
 * unless LockTime has frozen it, so calls made between LockTime and UnlockTime share one reference
 * point.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Timeline<T>
{
	private struct TimelineEntry<U>
	{
		public double t;
		public U v;
	}

	private List<TimelineEntry<T>> timeline;
	
	/// <summary>
	/// Wrap period for absolute stamps; a difference larger than half of it is treated as crossing
	/// the wrap.
	/// </summary>
	private const double maxTime = 4294967.295;
	private const double maxTimeDiff = maxTime / 2;
	private const int maxTimelineSize = 50;

	private double lockedTime;
	private bool isTimeLocked;

	/// <summary>
	/// Set treats samples whose stamps differ by less than 0.05 as the same time.
	/// </summary>
	private const double eps = 50f/1000f;
    
	public Timeline() {
		timeline = new List<TimelineEntry<T>>();
	}

	public bool IsEmpty() {
		if (timeline.Count == 0) { return true; }
		return false;
	}

	public T Get(double t) {
		if (timeline.Count == 0) { return default(T); }

		if (timeline.Count == 1) { return timeline[0].v; }

		// Walks pairs from the newest backward. For t0 = -0.2, t1 = 0 and t = -0.05, the blend
		// factor is 0.15 / 0.2 = 0.75.
		for (int i = timeline.Count-1; i > 0; i--) {
			double t0 = RelativeTime(timeline[i-1].t);
			double t1 = RelativeTime(timeline[i].t);
			if (t0 < t && t1 > t) {
				return Interp(timeline[i-1].v, timeline[i].v, (t-t0)/(t1-t0));
			} else if (t0 == t) {
				return timeline[i-1].v;
			} else if (t1 == t) {
				return timeline[i].v;
			}
		}

		// Past the newest sample, the value continues along the last two samples; before the
		// oldest, it continues along the first two.
		if (t > RelativeTime(timeline[timeline.Count-1].t)) {
			return Extrap(timeline[timeline.Count-2], timeline[timeline.Count-1], t);
		} else {
			return Extrap(timeline[0], timeline[1], t);
		}
	}

	private T Interp(T v0, T v1, double t) {
		if (typeof(T) == typeof(Vector3)) {
			return (T)System.Convert.ChangeType(Vector3.Lerp((Vector3)System.Convert.ChangeType(v0, typeof(Vector3)), (Vector3)System.Convert.ChangeType(v1, typeof(Vector3)), (float)t), typeof(T));
		} else if (typeof(T) == typeof(Quaternion)) {
			return (T)System.Convert.ChangeType(Quaternion.Slerp((Quaternion)System.Convert.ChangeType(v0, typeof(Quaternion)), (Quaternion)System.Convert.ChangeType(v1, typeof(Quaternion)), (float)t), typeof(T));
		} else {
			Debug.LogError("Interpolation not implemented for type " + typeof(T));
			return default(T);
		}
	}

	private T Extrap(TimelineEntry<T> e0, TimelineEntry<T> e1, double t) {
		if (typeof(T) == typeof(Vector3)) {
			return (T)System.Convert.ChangeType((Vector3)System.Convert.ChangeType(e0.v, typeof(Vector3)) + (float)((t-RelativeTime(e0.t)) / (RelativeTime(e1.t) - RelativeTime(e0.t))) * ((Vector3)System.Convert.ChangeType(e1.v, typeof(Vector3)) - (Vector3)System.Convert.ChangeType(e0.v, typeof(Vector3))), typeof(T));
		} else if (typeof(T) == typeof(Quaternion)) {
			// Quaternions are not extrapolated; the later sample is held.
			return e1.v;
		} else {
			Debug.LogError("Extrapolation not implemented for type " + typeof(T));
			return default(T);
		}
	}

	public void Set(double t, T v) {
		TimelineEntry<T> e;
		e.t = AbsoluteTime(t);
		e.v = v;

		if (timeline.Count == 0) {
			timeline.Add(e);
			Cull();
			return;
		}

		// Scans from the newest end. A sample newer than all others matches nothing here and falls
		// through to the append below.
		for (int i = timeline.Count-1; i > 0; i--) {
			if (EqualsTime(e.t, timeline[i].t)) {
				timeline[i] = e;
				Cull();
				return;
			} else if (EqualsTime(e.t, timeline[i-1].t)) {
				timeline[i-1] = e;
				Cull();
				return;
			} else if (e.t < timeline[i].t && e.t > timeline[i-1].t) {
				timeline.Insert(i, e);
				Cull();
				return;
			}
		}

		if (EqualsTime(e.t, timeline[0].t)) {
			timeline[0] = e;
		} else if (e.t < timeline[0].t) {
			timeline.Insert(0, e);
		} else if (e.t > timeline[timeline.Count-1].t) {
			timeline.Add(e);
		}
		Cull();
	}

	private void Cull() {
		// When the count reaches 50, the oldest 50/5*4 = 40 samples are dropped, leaving 10.
		if (timeline.Count >= maxTimelineSize) {
			timeline.RemoveRange(0, maxTimelineSize/5 * 4);
		}
	}

	public void LockTime()
	{
		isTimeLocked = true;
		lockedTime = PhotonNetwork.time;
	}
	
	public void UnlockTime()
	{
		isTimeLocked = false;
	}

	public double RelativeTime(double t) {
		double time = isTimeLocked ? lockedTime : PhotonNetwork.time;
		// Worked case: with now = 1 and a stamp at maxTime - 1, the gap exceeds maxTimeDiff and
		// the stamp is the larger value. The stamp becomes -1, and the result is -2.
		if (UnityEngine.Mathf.Abs((float)(t - time)) > maxTimeDiff) {
			if (t > time) {
				t -= maxTime;
			} else {
				time -= maxTime;
			}
		}
		return t - time;
	}

	public bool EqualsTime(double t0, double t1) {
		if (t0 - t1 < eps && t0 - t1 > -eps) {
			return true;
		} else {
			return false;
		}
	}

	public double AbsoluteTime(double t) {
		double time = isTimeLocked ? lockedTime : PhotonNetwork.time;
		double absTime = time + t;
		// One subtraction brings sums in the range [maxTime, 2*maxTime) back into range.
		if (absTime >= maxTime) { absTime -= maxTime; }
		return absTime;
	}

	public void Clear() {
		timeline.Clear();
	}

	public void Draw(LineRenderer lr) {
	}

	public void PrintLast(int count)
	{
		if (count > timeline.Count)
			count = timeline.Count;
		Debug.Log("///// Last " + count.ToString() + " known values for timeline:");
		for (int i=timeline.Count-count; i<timeline.Count; i++)
		{
			Debug.Log("\t(" + RelativeTime(timeline[i].t) + ", " + timeline[i].v.ToString() + ")");
		}
		Debug.Log(@"\\\\\");
	}

	public void ClearFutures()
	{
		// Entries are sorted ascending, so removal stops at the first entry that is not later than
		// now.
		double t = isTimeLocked ? lockedTime : PhotonNetwork.time;
		for (int i = timeline.Count - 1; i >= 0; i--)
		{
			if (timeline[i].t > t)
				timeline.RemoveAt(i);
			else
				return;
		}
	}
}
