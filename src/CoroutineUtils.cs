/*
 * Coroutine helpers that wait a given time and then invoke a callback. The longer overload also
 * reports progress after each increment. Both return enumerators, so callers run them with
 * StartCoroutine.
 */
using System;
using System.Collections;
using UnityEngine;

public class CoroutineUtils : MonoBehaviour
{
    public static IEnumerator StartWaiting(float time, Action doneCallback, float increment, Action<float> incrementCallback, bool countUp = true)
    {
        float timeElapsed = 0f;
        float timeRemaining = time;
        // The wait advances in whole increments. With time 2.5 and increment 1 the loop ticks
        // three times (elapsed 1, 2, 3; remaining 1.5, 0.5, -0.5), so the remaining value can go
        // below zero before doneCallback runs.
        while (timeRemaining > 0f)
        {
            yield return new WaitForSeconds(increment);
            timeRemaining -= increment;
            timeElapsed += increment;
            incrementCallback(countUp ? timeElapsed : timeRemaining);
        }
        doneCallback();
    }
    
    public static IEnumerator StartWaiting(float time, Action doneCallback)
    {
        yield return new WaitForSeconds(time);
        doneCallback();
    }
}
