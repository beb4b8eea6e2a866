/*
 * Runs the event display as a console program. It points Application.dataPath at the project
 * folder named by the first argument, or at the current folder, and adds the five managers to one
 * GameObject. It subscribes to EventManager's three events, then runs a frame every 10 ms until
 * OnEventLoaded fires. After that it reads one console line and asks EventManager for the next
 * event or a chosen index, or it stops. The local loaded flag hands control between running frames
 * and reading input: the event handler sets it and the loop clears it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

/// <summary>
/// Does the engine's part: one GameObject of managers, run frame by frame, with the event list and
/// each loaded event printed. An empty line loads the next event, a number that event, q ends.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // Backslashes become slashes and a trailing slash is trimmed, so "/Assets" joins cleanly;
        // for example "C:\proj\" becomes "C:/proj".
        string projectFolder = Path.GetFullPath(args.Length > 0 ? args[0] : ".").Replace('\\', '/').TrimEnd('/');
        Application.dataPath = projectFolder + "/Assets";

        GameObject managers = new GameObject("Managers");
        managers.AddComponent<TimeManager>();
        managers.AddComponent<ParticleConstantsManager>();
        managers.AddComponent<DetectorModelManager>();
        managers.AddComponent<FadeSphereManager>();
        EventManager eventManager = managers.AddComponent<EventManager>();

        bool loaded = false;
        eventManager.OnEventListLoaded += () => Console.WriteLine("Events: " + string.Join(" | ", eventManager.eventLabels));
        eventManager.OnEventParsing += () => Console.WriteLine("Parsing...");
        eventManager.OnEventLoaded += () =>
        {
            loaded = true;
            PrintEvent(eventManager);
        };

        while (true)
        {
            while (!loaded)
            {
                managers.RunFrame();
                Thread.Sleep(10);
            }
            // Cleared before reading input, so the frame loop runs again until the next
            // OnEventLoaded.
            loaded = false;

            // Input that is not q, blank or an integer sets loaded itself, so no frames run and
            // another line is read straight away.
            string line = Console.ReadLine();
            int eventIndex;
            // A null line means input has ended, which stops the program just as q does.
            if (line == null || line.Trim() == "q")
                break;
            if (line.Trim().Length == 0)
            {
                eventManager.PreloadNextEvent();
                eventManager.LoadNextEvent();
            }
            else if (int.TryParse(line, out eventIndex))
                eventManager.LoadEvent(eventIndex);
            else
                loaded = true;
        }
        // This GameObject never sends OnDisable itself, so the host calls it before exit.
        eventManager.OnDisable();
    }

    static void PrintEvent(EventManager eventManager)
    {
        int index = eventManager.currentEventIndex;
        Sprite image = eventManager.eventTitleImage;
        int measurements = eventManager.nParticlesInUse + eventManager.measurementsByType.Values.Sum();
        // The title image prints as its rect size, for example "64x32" for the bundled Event1.png,
        // or "none" when there is no sprite.
        Console.WriteLine("Event {0}: {1}, title image {2}", index, eventManager.eventLabels[index], image == null ? "none" : image.rect.width + "x" + image.rect.height);
        Console.WriteLine("  {0} particles, {1} measurements, time {2} to {3} ns", eventManager.nParticlesInUse, measurements, eventManager.earliestTime, eventManager.latestTime);
        // Index t selects the same type in typeByIndex and in each of the per-type tables read
        // below.
        for (int t = 0; t < eventManager.typeByIndex.Count; t++)
        {
            Color32 color = eventManager.spriteColorByIndex[t];
            Console.WriteLine("  {0,-14} count {1}, first {2}, measurements {3}, mass {4}, charge {5}, colour {6},{7},{8}",
                eventManager.typeByIndex[t], eventManager.particleCountByType[t], eventManager.particleFirstIndexByType[t],
                eventManager.measurementsByType[t], eventManager.massByIndex[t], eventManager.chargeByIndex[t], color.r, color.g, color.b);
        }
    }
}
