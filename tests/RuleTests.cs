/*
 * Tests drive a Display harness that writes an event list and CSV files, creates an EventManager
 * and pumps frames until loading ends, then read the parsed arrays. The first test checks type
 * sorting, per-type grouping, unknown volume names, unreadable numbers and the time range, then
 * reloads the second listed event. The second test checks that a parsed event only starts
 * animating once the intro has finished and time is unpaused.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class RuleTests
{
    [Fact]
    public void ParseEvent_SortsTypesAndReadsEachStep()
    {
        using (Display display = new Display())
        {
            // Two events are listed, so LoadEvent(1) below reads sorted.csv.
            display.Write("events.lis", "Unsorted, unsorted.csv, u.root, none.png\nSorted, sorted.csv, s.root, none.png\n");
            // Two of the three particles are e-, so that type gets count 2 and the optical photon
            // count 1.
            display.Write("unsorted.csv", Display.Header
                + Display.Row("1", "e-", "0.000511", "-1", 1, "moduleWindow", "CDC", "0,0,0,0.5,1,0,0", "100,0,0,1.0,1,0,0")
                + Display.Row("1", "e-", "0.000511", "-1", 2, "unknownVolume", "XYZ", "100,0,0,1.0,1,0,0", "150,80,0,1.5,1,0,0")
                + Display.Row("2", "opticalphoton", "2E-09", "0", 1, "TOP.moduleSensitive", "TOP", "0,0,0,0.3,1E-09,0,0", "10,0,0,0.4,1E-09,0,0")
                + Display.Row("3z", "e-", "0.000511", "-1", 1, "moduleWindow", "CDC", "2.5E+3,12a,-1.2.3,2.5E-1,0.01,0,0", "0,0,0,2.0,0.01,0,0"));
            display.Write("sorted.csv", Display.SmallEvent);
            EventManager eventManager = display.Create();
            display.RunUntilLoaded();

            Assert.Equal(new[] { "e-", "opticalphoton" }, eventManager.typeByIndex);
            Assert.Equal(new[] { false, true }, eventManager.isOpticalPhotonByIndex);
            Assert.Equal(2E-09f, eventManager.massByIndex[1]);
            Assert.Equal(-1.0f, eventManager.chargeByIndex[0]);
            Assert.Equal(255, eventManager.spriteColorByIndex[0].r);
            Assert.Equal(0, eventManager.spriteColorByIndex[0].b);
            // The e- particles fill slots 0 and 1 and the photon slot 2, which is why the first
            // index for type 1 is 2.
            Assert.Equal(new Dictionary<int, int> { { 0, 2 }, { 1, 1 } }, eventManager.particleCountByType);
            Assert.Equal(new Dictionary<int, int> { { 0, 0 }, { 1, 2 } }, eventManager.particleFirstIndexByType);
            Assert.Equal(new Dictionary<int, int> { { 0, 3 }, { 1, 1 } }, eventManager.measurementsByType);
            Assert.Equal(1, eventManager.particles[2].particleTypeIndex);
            Assert.Equal(3, eventManager.particles[2].measurementsFirstIndex);
            // The file IDs are 1 and 3z, so the IDs read back as 0 and 1 are renumbered after
            // sorting.
            Assert.Equal(new[] { 0, 1 }, eventManager.particles.Take(2).Select(p => p.trackID).OrderBy(id => id));
            Assert.Equal(0.25f, eventManager.earliestTime);
            Assert.Equal(2.0f, eventManager.latestTime);

            List<ParticleDataMeasurement> measurements = eventManager.particleMeasurements;
            // unknownVolume and XYZ have no match and come out as -1 for both volume and detector.
            Assert.Equal(new[] { 1, 2, -1, -1, 0, 3 }, new[] { measurements[0].volumeIndex, measurements[0].detectorIndex, measurements[1].volumeIndex, measurements[1].detectorIndex, measurements[3].volumeIndex, measurements[3].detectorIndex });
            // The file value 100 reads back as 0.1, so positions are divided by 1000.
            Assert.Equal(0.1f, measurements[1].position.x);
            Assert.True(measurements[0].scaledDirection < 0.0f);
            Assert.True(measurements[1].scaledDirection > 0.0f);
            Assert.Equal(0.06f, measurements[3].spriteSize);
            Assert.Equal(0.06f, measurements[4].spriteSize);
            Assert.Equal(0.012f, measurements[5].spriteSize);
            // 2.5E+3 becomes 2.5 by the same scaling, while the unreadable 12a and -1.2.3 read
            // back as 0.
            Assert.Equal(new[] { 2.5f, 0.0f, 0.0f, 0.25f }, new[] { measurements[5].position.x, measurements[5].position.y, measurements[5].position.z, eventManager.particleTimeStamps[5] });

            // The second event is already sorted by type and should give the same grouping.
            eventManager.LoadEvent(1);
            display.RunUntilLoaded();
            Assert.Equal(new Dictionary<int, int> { { 0, 0 }, { 1, 2 } }, eventManager.particleFirstIndexByType);
            Assert.Equal(new Dictionary<int, int> { { 0, 2 }, { 1, 1 } }, eventManager.particleCountByType);
        }
    }

    [Fact]
    public void Update_HoldsAParsedEventUntilTheIntroHasPlayedAndTimeRuns()
    {
        using (Display display = new Display())
        {
            EventManager eventManager = display.Create(1000.0f);
            display.RunUntil(() => eventManager.eventState == EventState.Parsed);
            // Three more frames with the intro unfinished still load no event.
            display.RunFrames(3);
            Assert.Equal(0, display.eventsLoaded);

            DetectorModelManager.instance.introFinished = true;
            // A finished intro is not enough while time is paused, so the event stays Parsed.
            TimeManager.instance.paused = true;
            display.RunFrames(3);
            Assert.Equal(EventState.Parsed, eventManager.eventState);

            // With both conditions met, the event moves on to Animating.
            TimeManager.instance.paused = false;
            display.RunUntilLoaded();
            Assert.Equal(EventState.Animating, eventManager.eventState);
        }
    }
}
