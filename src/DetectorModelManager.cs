/*
 * Plays a timed intro. Start launches a coroutine that yields each frame until introTime seconds
 * of Time.time have passed, and then it sets introFinished; Awake publishes the instance.
 */
using System.Collections;
using UnityEngine;

public class DetectorModelManager : MonoBehaviour
{
    public static DetectorModelManager instance
    {
        get;
        private set;
    }

    /// <summary>
    /// Seconds the detector intro plays before events are shown.
    /// </summary>
    public float introTime = 1.0f;

    [HideInInspector]
    public bool introFinished;

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        StartCoroutine(PlayIntro());
    }

    IEnumerator PlayIntro()
    {
        float startTime = Time.time;
        while (Time.time - startTime < introTime)
            yield return null;

        introFinished = true;
    }
}
