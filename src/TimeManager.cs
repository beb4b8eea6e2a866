/*
 * Holds a public paused flag that GetPausedStatus returns; Awake publishes the instance.
 */
using UnityEngine;

public class TimeManager : MonoBehaviour
{
    public static TimeManager instance
    {
        get;
        private set;
    }

    public bool paused;

    private void Awake()
    {
        instance = this;
    }

    public bool GetPausedStatus()
    {
        return paused;
    }
}
