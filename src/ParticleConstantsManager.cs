using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reads the colour of each particle type from StreamingAssets/ParticleConstants.csv: a header,
/// then one row a type, "name, red, green, blue".
/// </summary>
public class ParticleConstantsManager : MonoBehaviour
{
    public static ParticleConstantsManager instance
    {
        get;
        private set;
    }

    [HideInInspector]
    public bool bDataReady;

    /// <summary>
    /// For a type that the file does not name.
    /// </summary>
    public Color32 defaultColor = new Color32(255, 255, 255, 255);

    Dictionary<string, Color32> colorByType = new Dictionary<string, Color32>(30);

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        StartCoroutine(ReadParticleConstants());
    }

    IEnumerator ReadParticleConstants()
    {
        WWW constantsWWW = new WWW("file://" + Application.streamingAssetsPath + "/ParticleConstants.csv");
        yield return constantsWWW;

        if (constantsWWW.error == null)
        {
            string[] rows = constantsWWW.text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 1; i < rows.Length; i++)
            {
                string[] columns = rows[i].Split(',');
                if (columns.Length >= 4)
                    colorByType[columns[0].Trim()] = new Color32(byte.Parse(columns[1]), byte.Parse(columns[2]), byte.Parse(columns[3]), 255);
            }
        }
        constantsWWW.Dispose();

        bDataReady = true;
    }

    public Color32 GetColorByType(string particleType)
    {
        Color32 color;
        return colorByType.TryGetValue(particleType, out color) ? color : defaultColor;
    }
}
