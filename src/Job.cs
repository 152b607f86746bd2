/*
 * Runs a routine as a coroutine on CoroutineManager.instance, so it goes on whatever becomes of
 * the object that made the job, until it ends or Kill stops it. The routine takes its first step
 * on the frame after the job is made, so whoever makes it can store it first, and a job killed
 * before then never runs.
 */
using System.Collections;
using UnityEngine;

public class Job
{
    private CoroutineManager runner;
    private Coroutine coroutine;

    public Job(IEnumerator routine, bool start = true)
    {
        if (start)
        {
            runner = CoroutineManager.instance;
            coroutine = runner.StartCoroutine(FromNextFrame(routine));
        }
    }

    private static IEnumerator FromNextFrame(IEnumerator routine)
    {
        yield return null;
        yield return routine;
    }

    public void Kill()
    {
        if (runner != null)
        {
            runner.StopCoroutine(coroutine);
        }
        coroutine = null;
    }
}
