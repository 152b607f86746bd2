/*
 * Runs a routine as a coroutine on CoroutineManager.instance, so it goes on whatever becomes of
 * the object that made the job, until it ends or Kill stops it.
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
            coroutine = runner.StartCoroutine(routine);
        }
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
