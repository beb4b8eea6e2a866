using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A temporary project folder, with the shipped Assets linked in and an events/ folder that the
/// test writes, and the managers on one GameObject run frame by frame, as the example joins them.
/// </summary>
sealed class Display : IDisposable
{
    public const string Header = "trackID,parentTrackID,particleType,mass,charge,stepNumber,status,volumeName,detectorName,materialName,isFirstStepInVolume,isLastStepInVolume,energyDeposit,processType,processName,preX,preY,preZ,preT,prePx,prePy,prePz,preE,postX,postY,postZ,postT,postPx,postPy,postPz,postE\n";

    /// <summary>
    /// Two electrons and a gamma, in type order.
    /// </summary>
    public static readonly string SmallEvent = Header
        + Row("1", "e-", "0.000511", "-1", 1, "moduleWindow", "CDC", "0,0,0,0.1,1,0,0", "100,0,0,0.5,1,0,0")
        + Row("2", "e-", "0.000511", "-1", 1, "moduleWindow", "CDC", "0,0,0,0.2,0,1,0", "0,100,0,0.6,0,1,0")
        + Row("3", "gamma", "0", "0", 1, "moduleWindow", "ECL", "0,0,0,0.3,0,0,1", "0,0,100,0.7,0,0,1");

    public static readonly string AssetsFolder = FindAssets(AppContext.BaseDirectory);
    static readonly string bundles = AssetsFolder + "/StreamingAssets/AssetBundles/" + AssetBundles.Utility.GetPlatformName();
    public static readonly byte[] TitlePng = File.ReadAllBytes(bundles + "/eventtitles/Event1.png");
    public static readonly string Event2 = File.ReadAllText(bundles + "/eventdata/Event2.csv");

    readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    public readonly GameObject managers = new GameObject("Managers");
    public EventManager eventManager;
    public int eventsLoaded;

    public Display()
    {
        Directory.CreateDirectory(root + "/events");
        Directory.CreateSymbolicLink(root + "/Assets", AssetsFolder);
    }

    /// <summary>
    /// One row a step: pre and post are "x,y,z,t,px,py,pz"; the energy columns are 1.
    /// </summary>
    public static string Row(string trackID, string type, string mass, string charge, int step, string volume, string detector, string pre, string post)
    {
        return string.Join(",", trackID, "0", type, mass, charge, step, "1", volume, detector, "Air", "0", "0", "0", "2", "Transportation", pre, "1", post, "1") + "\n";
    }

    public void Write(string name, string text)
    {
        File.WriteAllText(root + "/events/" + name, text);
    }

    public static byte[] Gzip(string text)
    {
        MemoryStream compressed = new MemoryStream();
        using (GZipStream gzip = new GZipStream(compressed, CompressionMode.Compress))
            gzip.Write(Encoding.ASCII.GetBytes(text));
        return compressed.ToArray();
    }

    public void WriteBytes(string name, byte[] bytes)
    {
        File.WriteAllBytes(root + "/events/" + name, bytes);
    }

    /// <summary>
    /// Awake for each manager, with no intro or fade time, as the example adds them.
    /// </summary>
    public EventManager Create(float introTime = 0.0f)
    {
        Application.dataPath = root + "/Assets";
        managers.AddComponent<TimeManager>();
        managers.AddComponent<ParticleConstantsManager>();
        managers.AddComponent<DetectorModelManager>().introTime = introTime;
        managers.AddComponent<FadeSphereManager>().fadeTime = 0.0f;
        eventManager = managers.AddComponent<EventManager>();
        eventManager.OnEventListLoaded += () => { };
        eventManager.OnEventParsing += () => { };
        eventManager.OnEventLoaded += () => eventsLoaded++;
        return eventManager;
    }

    public void RunUntil(Func<bool> condition)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
            managers.RunFrame();
            Thread.Sleep(1);
        }
    }

    public void RunFrames(int count)
    {
        for (int i = 0; i < count; i++)
            managers.RunFrame();
    }

    /// <summary>
    /// Runs until the next event is shown.
    /// </summary>
    public void RunUntilLoaded()
    {
        int loaded = eventsLoaded;
        RunUntil(() => eventsLoaded > loaded);
    }

    static string FindAssets(string folder)
    {
        while (!Directory.Exists(folder + "/Assets/StreamingAssets"))
            folder = Path.GetDirectoryName(folder);
        return folder + "/Assets";
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }
}
