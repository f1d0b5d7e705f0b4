using System;
using System.Collections;
using UnityEngine;

public static class CoroutineUtils
{
    // Calls onTick every tick seconds with the seconds waited (tick count times tick), then onTimeout
    // once timeout seconds have passed on the game clock.
    public static IEnumerator StartWaiting(float timeout, Action onTimeout, float tick, Action<float> onTick)
    {
        float start = Time.time;
        int ticks = 0;
        while (true)
        {
            yield return new WaitForSeconds(tick);
            if (Time.time - start >= timeout)
                break;
            ticks++;
            onTick?.Invoke(ticks * tick);
        }
        onTimeout?.Invoke();
    }
}
