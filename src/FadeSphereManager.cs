using System.Collections;
using UnityEngine;

/// <summary>
/// The sphere around the camera that hides the scene until it fades to clear.
/// </summary>
public class FadeSphereManager : MonoBehaviour
{
    public static FadeSphereManager instance
    {
        get;
        private set;
    }

    /// <summary>
    /// Seconds from opaque to clear.
    /// </summary>
    public float fadeTime = 1.0f;

    [HideInInspector]
    public float opacity = 1.0f;

    private void Awake()
    {
        instance = this;
    }

    public void Fade()
    {
        StartCoroutine(FadeToClear());
    }

    IEnumerator FadeToClear()
    {
        float startTime = Time.time;
        while (Time.time - startTime < fadeTime)
        {
            opacity = 1.0f - (Time.time - startTime) / fadeTime;
            yield return null;
        }

        opacity = 0.0f;
    }
}
