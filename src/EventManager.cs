/*
 * Finds a list of simulated particle events, reads one event's comma-separated step records into a
 * byte buffer, and turns them into pooled particle and measurement lists that other components
 * read after OnEventLoaded. Start loads two asset bundles and runs ReadListOfEventFiles, which
 * tries a remote server named in events.url, then a local events.lis, then the bundled events, and
 * ends by calling LoadEvent for index 0. LoadEvent runs ReadEvent and ParseEvent side by side. The
 * parser waits until eventContentsLength turns nonzero, parses over several frames, and sets
 * EventState.Parsed, which Update turns into Animating once time is not paused. The byte buffer,
 * the column offsets, the 20-character StringBuilder and the cached particle-type name are shared
 * by every parse helper, so they assume one parse at a time, which the parseCoroutineActive flag
 * and LoadEvent's StopCoroutine calls keep.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using AssetBundles;
using System;

public class EventManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it is null until this component's Awake has run.
    /// </summary>
    public static EventManager instance
    {
        get;
        private set;
    }

    private void Awake()
    {
        instance = this;
        // Fills the pools up front so GetNextParticleIndex and GetNextMeasurementIndex can hand
        // out existing objects instead of allocating during a parse.
        CreateParticles();
        CreateParticleMeasurements();

        // Capacity and maximum capacity are both 20, so appending a 21st character would throw;
        // every helper that writes here clamps its input to mutableStringCapacity first.
        // Prefilling with spaces gives the builder a length of 20 from the start.
        mutableString = new StringBuilder(mutableStringCapacity, mutableStringCapacity);
        mutableString.Append(' ', mutableStringCapacity);

        // Builds the format "{0,-20}", which left-aligns a name and pads it with spaces to 20
        // characters; "moduleWindow" (12 characters) gets 8 trailing spaces.
        string volumeNameFormat = string.Format("{{0,-{0}}}", mutableStringCapacity);
        // Each name goes unpadded into the list and padded into the dictionary, with the
        // dictionary value equal to its list position, so an index from GetStringIndex reads back
        // the plain name.
        volumeByIndex.Add("TOP.moduleSensitive");
        indexByVolume.Add(string.Format(volumeNameFormat, "TOP.moduleSensitive"), indexByVolume.Count);
        volumeByIndex.Add("moduleWindow");
        indexByVolume.Add(string.Format(volumeNameFormat, "moduleWindow"), indexByVolume.Count);

        // Same pairing for detector names; this order fixes the detectorIndex stored on
        // measurements, from 0 for PXD to 7 for EKLM.
        detectorByIndex.Add("PXD");
        indexByDetector.Add(string.Format(volumeNameFormat, "PXD"), indexByDetector.Count);
        detectorByIndex.Add("SVD");
        indexByDetector.Add(string.Format(volumeNameFormat, "SVD"), indexByDetector.Count);
        detectorByIndex.Add("CDC");
        indexByDetector.Add(string.Format(volumeNameFormat, "CDC"), indexByDetector.Count);
        detectorByIndex.Add("TOP");
        indexByDetector.Add(string.Format(volumeNameFormat, "TOP"), indexByDetector.Count);
        detectorByIndex.Add("ARICH");
        indexByDetector.Add(string.Format(volumeNameFormat, "ARICH"), indexByDetector.Count);
        detectorByIndex.Add("ECL");
        indexByDetector.Add(string.Format(volumeNameFormat, "ECL"), indexByDetector.Count);
        detectorByIndex.Add("BKLM");
        indexByDetector.Add(string.Format(volumeNameFormat, "BKLM"), indexByDetector.Count);
        detectorByIndex.Add("EKLM");
        indexByDetector.Add(string.Format(volumeNameFormat, "EKLM"), indexByDetector.Count);
    }

    void Start()
    {
        // Both bundle loads run alongside the list reading; AssetBundlesLoaded reports when both
        // have finished.
        StartCoroutine(LoadEventDataBundle());
        StartCoroutine(LoadEventTitlesBundle());
        StartCoroutine(FadeScene());

        eventContents = new List<byte>(32768000); // for speed, allocate a large chunk
        particleComparer = new ParticleComparer();
        // Start runs after every Awake in the scene, so these singletons' instance properties are
        // set by now.
        timeManager = TimeManager.instance;
        particleConstantsManager = ParticleConstantsManager.instance;

        eventsURL = "file://" + Application.dataPath.Substring(0, Application.dataPath.LastIndexOf('/')) + "/events/";
        StartCoroutine(ReadListOfEventFiles());
    }

    void Update()
    {
        // wait until the detector intro has finished
        if (!initializationDone)
            initializationDone = DetectorModelManager.instance.introFinished;
        else if (!timeManager.GetPausedStatus() && (eventState == EventState.Parsed))
        {
            // Switching to Animating straight away makes this branch fire once per parsed event.
            eventState = EventState.Animating;
            // Picks the title sprite through the event's image index; index 0 is the default image
            // when the list came from events.lis.
            eventTitleImage = eventTitleImages[eventTitleImageIndices[currentEventIndex]];
            OnEventLoaded();
        }
    }

    /// <summary>
    /// Starts reading the following event while the current one is shown, wrapping from the last
    /// event to index 0. It does nothing while a read or parse is still running. Parsing is left to
    /// LoadNextEvent.
    /// </summary>
    public void PreloadNextEvent()
    {
        if (!readCoroutineActive && !parseCoroutineActive)
        {
            int nextIndex = currentEventIndex + 1;
            if (nextIndex >= eventLabels.Count)
                nextIndex = 0;
            readCoroutine = StartCoroutine(ReadEvent(nextIndex));
        }
    }
    /// <summary>
    /// ParseEvent waits until a read has set eventContentsLength, so this can be called before a
    /// preload has finished.
    /// </summary>
    public void LoadNextEvent()
    {
        if (!parseCoroutineActive)
            parseCoroutine = StartCoroutine(ParseEvent());
    }

    /// <summary>
    /// Jumps straight to one event: stops any read or parse in flight, then starts a fresh pair,
    /// relying on ParseEvent to wait for the new read.
    /// </summary>
    public void LoadEvent(int eventIndex)
    {
        if (readCoroutineActive)
            StopCoroutine(readCoroutine);
        if (parseCoroutineActive)
            StopCoroutine(parseCoroutine);

        readCoroutine = StartCoroutine(ReadEvent(eventIndex));
        parseCoroutine = StartCoroutine(ParseEvent());
    }

    IEnumerator ReadEvent(int eventIndex)
    {
        readCoroutineActive = true;
        eventState = EventState.Reading;
        // Zeroing the length first keeps a waiting ParseEvent from starting on a partly filled
        // buffer; it only becomes nonzero once every byte is in place.
        eventContentsLength = 0;

        if (eventLoadingMethod == EventLoadingMethod.Remote)
        {
            UnityEngine.Networking.UnityWebRequest eventWWW = new UnityEngine.Networking.UnityWebRequest(eventCSVFilenames[eventIndex]);
            // The handler fills eventContents through the shared downloadBuffer and reports the
            // total byte count with GetInflatedLength.
            EventDownloadHandler eventDownloadHandler = new EventDownloadHandler(downloadBuffer, eventContents);
            eventWWW.downloadHandler = eventDownloadHandler;
            eventWWW.disposeDownloadHandlerOnDispose = true;

            yield return eventWWW.SendWebRequest();

            // An HTTP error with response code 0 is not treated as a failure; only a network error
            // or an HTTP error with a real status code sends it to the .gz attempt.
            if (eventWWW.isNetworkError || (eventWWW.isHttpError && eventWWW.responseCode != 0))
            {
                // also try getting gzipped versions of the events
                UnityEngine.Networking.UnityWebRequest eventWWWGzip = new UnityEngine.Networking.UnityWebRequest(eventCSVFilenames[eventIndex] + ".gz");
                EventDownloadHandler eventDownloadHandlerGzip = new EventDownloadHandler(downloadBuffer, eventContents);
                eventWWWGzip.downloadHandler = eventDownloadHandlerGzip;
                eventWWWGzip.disposeDownloadHandlerOnDispose = true;

                yield return eventWWWGzip.SendWebRequest();

                if (eventWWWGzip.isNetworkError || (eventWWWGzip.isHttpError && eventWWWGzip.responseCode != 0))
                {
                    // something went wrong, so default back to internal events
                    eventLoadingMethod = EventLoadingMethod.UseInternalEvents;
                    // From here on every read uses the bundled events, and the index passed in now
                    // selects from the bundled list that AssignInternalEventLabels has just put in
                    // eventLabels.
                    AssignInternalEventLabels();
                }
                else
                    eventContentsLength = eventDownloadHandlerGzip.GetInflatedLength();

                eventWWWGzip.Dispose();
            }
            else
                eventContentsLength = eventDownloadHandler.GetInflatedLength();

            eventWWW.Dispose();
        }

        // A separate if rather than an else, so a remote read that just failed falls through to
        // the bundled copy within the same call.
        if (eventLoadingMethod == EventLoadingMethod.UseInternalEvents)
        {
            // wait until the bundles have completed loading before trying to
            // read the standard events
            while (!AssetBundlesLoaded())
                yield return null;

            eventContents.Clear();
            // The bundled event asset carries the same name as its label, which
            // AssignInternalEventLabels took from the title sprite.
            eventContents.AddRange((eventDataBundle.LoadAsset(eventLabels[eventIndex]) as TextAsset).bytes);
            eventContentsLength = eventContents.Count;
        }

        // currentEventIndex changes only when a read finishes, so after a preload it already names
        // the event waiting to be parsed.
        currentEventIndex = eventIndex;
        readCoroutineActive = false;
        yield break;
    }

    IEnumerator ParseEvent()
    {
        parseCoroutineActive = true;

        // wait until the event has been read
        while (eventContentsLength == 0)
            yield return null;

        // Subscribers hear about the parse before any of the lists below are reset.
        OnEventParsing();
        eventState = EventState.Parsing;

        // Extreme starting values, so the first timestamp seen replaces each bound.
        earliestTime = 1E35f;
        latestTime = -1E35f;

        // start new set of particles
        ParticleData theParticleData = null;
        ParticleDataMeasurement theMeasurement = null;
        int m = 0;

        // Resetting the cached length forces GetParticleTypeIndex to look up the first name
        // afresh, since typeByIndex is cleared below and an old cached index would point nowhere.
        currentParticleTypeLength = 0;
        currentParticleTypeIndex = 0;
        particleFirstIndexByType.Clear();
        particleCountByType.Clear();
        measurementsByType.Clear();
        isOpticalPhotonByIndex.Clear();
        massByIndex.Clear();
        chargeByIndex.Clear();
        spriteColorByIndex.Clear();

        nParticlesInUse = 0;
        nMeasurementsInUse = 0;

        typeByIndex.Clear();
        indexByType.Clear();

        float mass = 0.0f;
        float charge = 0.0f;
        bool isOpticalPhoton = false;
        // Stays true while each type's particles arrive in one unbroken run; SortByType is skipped
        // when they do.
        bool sortedByType = true;

        // parse the events here
        int yieldCounter = 2000;

        // Starts at the first line feed, so the first line is never parsed as data. With no line
        // feed at all IndexOf gives -1, and the whole buffer is treated as one row.
        int startOfLineIndex = eventContents.IndexOf(LF, 0, eventContentsLength);
        while (startOfLineIndex < eventContentsLength)
        {
            // Yields a frame every 2000 lines, empty lines included, so a large event does not
            // stall rendering.
            if (--yieldCounter <= 0)
            {
                yieldCounter = 2000;
                yield return null; // distribute parse over several frames
            }
            // columnIndex[0] holds this line's leading line feed (or -1), so column c always spans
            // columnIndex[c] + 1 up to columnIndex[c + 1].
            columnIndex[0] = startOfLineIndex++;
            int endOfLineIndex = eventContents.IndexOf(LF, startOfLineIndex, eventContentsLength - startOfLineIndex);
            if (endOfLineIndex < startOfLineIndex)
                endOfLineIndex = eventContentsLength;

            // Two line feeds in a row make an empty line; startOfLineIndex has already moved onto
            // the second one, which then opens the next line.
            if (endOfLineIndex == startOfLineIndex)
                continue;

            // Records each comma position. When a line has fewer than 31 fields, the missing
            // columns collapse onto endOfLineIndex and read as empty, which GetInt and GetFloat
            // turn into 0.
            for (int c = 1; c < NCOLUMNS; c++)
            {
                int prevIndex = columnIndex[c - 1] + 1;

                if (prevIndex < endOfLineIndex)
                {
                    columnIndex[c] = eventContents.IndexOf(COMMA, prevIndex, endOfLineIndex - prevIndex);
                    if (columnIndex[c] < prevIndex)
                        columnIndex[c] = endOfLineIndex;
                }
                else
                    columnIndex[c] = endOfLineIndex;
            }
            // The sentinel closes the last column at the line end; a CR left before it is a
            // terminator for the number readers.
            columnIndex[NCOLUMNS] = endOfLineIndex;

            int stepNumber = GetInt(columnIndex[STEP_NUMBER] + 1, columnIndex[STATUS]);

            // Step number 1 starts a new particle, and the row's pre-step point becomes its first
            // measurement. Every row, first or not, then adds its post-step point, so a particle
            // with k steps owns k + 1 consecutive measurements.
            if (stepNumber == 1)
            {
                // new particle!

                // close off the old particle
                if (m > 0)
                {
                    // m is still the previous particle's last measurement; it is 0 only before the
                    // first particle, which has nothing to close.
                    theParticleData.measurementsLastIndex = m;
                    // Adds last minus first, the particle's step count; a particle with first 10
                    // and last 14 adds 4.
                    measurementsByType[theParticleData.particleTypeIndex] += m - theParticleData.measurementsFirstIndex;
                    latestTime = Mathf.Max(latestTime, particleTimeStamps[m]);
                }

                int n = GetNextParticleIndex();
                theParticleData = particles[n];
                theParticleData.trailIndex = -1;

                theParticleData.trackID = GetInt(columnIndex[TRACKID] + 1, columnIndex[PARENT_TRACKID]);
                theParticleData.parentTrackID = GetInt(columnIndex[PARENT_TRACKID] + 1, columnIndex[PARTICLETYPE]);

                // load intial measurement
                m = GetNextMeasurementIndex();
                theMeasurement = particleMeasurements[m];

                // Positions are scaled by 1E-3 as they are read; times and momenta are stored as
                // read.
                theMeasurement.position.x = GetFloat(columnIndex[PREPOINT_X] + 1, columnIndex[PREPOINT_Y]) * 1E-3f;
                theMeasurement.position.y = GetFloat(columnIndex[PREPOINT_Y] + 1, columnIndex[PREPOINT_Z]) * 1E-3f;
                theMeasurement.position.z = GetFloat(columnIndex[PREPOINT_Z] + 1, columnIndex[PREPOINT_TIME]) * 1E-3f;
                particleTimeStamps[m] = GetFloat(columnIndex[PREPOINT_TIME] + 1, columnIndex[PREPOINT_MOMENTUM_X]);
                earliestTime = Mathf.Min(earliestTime, particleTimeStamps[m]);
                theMeasurement.momentum.x = GetFloat(columnIndex[PREPOINT_MOMENTUM_X] + 1, columnIndex[PREPOINT_MOMENTUM_Y]);
                theMeasurement.momentum.y = GetFloat(columnIndex[PREPOINT_MOMENTUM_Y] + 1, columnIndex[PREPOINT_MOMENTUM_Z]);
                theMeasurement.momentum.z = GetFloat(columnIndex[PREPOINT_MOMENTUM_Z] + 1, columnIndex[PREPOINT_ENERGY]);
                // The pre-point's scaledDirection is filled in below, once this row's post-point
                // is known.
                theMeasurement.scaledDirection = 0.0f;

                int particleTypeIndex = GetParticleTypeIndex(columnIndex[PARTICLETYPE] + 1, columnIndex[MASS]);

                theParticleData.particleTypeIndex = particleTypeIndex;

                theParticleData.measurementsPreviousIndex = m;
                theParticleData.measurementsFirstIndex = m;
                theParticleData.currentState = ParticleState.Undefined;
                theParticleData.isHidden = 0; // false

                // The first particle of a type fixes that type's mass, charge, optical-photon flag
                // and colour; those columns are not read again for later particles of the same
                // type.
                if (!particleCountByType.ContainsKey(particleTypeIndex))
                {
                    // nParticlesInUse - 1 equals n, the slot just taken.
                    particleFirstIndexByType.Add(particleTypeIndex, nParticlesInUse - 1);
                    particleCountByType.Add(particleTypeIndex, 0);
                    measurementsByType.Add(particleTypeIndex, 0);

                    // add particle count
                    string particleNameLowerCase = typeByIndex[particleTypeIndex];
                    isOpticalPhotonByIndex.Add(particleNameLowerCase.Equals("opticalphoton", StringComparison.Ordinal));
                    massByIndex.Add(GetFloat(columnIndex[MASS] + 1, columnIndex[CHARGE]));
                    chargeByIndex.Add(GetFloat(columnIndex[CHARGE] + 1, columnIndex[STEP_NUMBER]));
                    spriteColorByIndex.Add(particleConstantsManager.GetColorByType(particleNameLowerCase));
                }
                else
                {
                    // A known type arriving right after a particle of another type means its
                    // particles are split into separate runs, as with types A, B, A. A type seen
                    // for the first time never clears the flag.
                    if (n > 0)
                    {
                        if (particleTypeIndex != particles[n - 1].particleTypeIndex)
                            sortedByType = false;
                    }
                }

                mass = massByIndex[particleTypeIndex];

                float momentum = theMeasurement.momentum.magnitude;
                // Energy and mass share units here, so kinetic energy is E - m; p = 0.3 and m =
                // 0.4 give E = 0.5 and 0.1 kinetic, above the 0.05 threshold.
                float energy = Mathf.Sqrt(momentum * momentum + mass * mass);
                float kineticEnergy = energy - mass;
                theParticleData.kineticEnergyAboveThreshold = kineticEnergy > kineticEnergyThreshold;

                charge = chargeByIndex[particleTypeIndex];
                isOpticalPhoton = isOpticalPhotonByIndex[particleTypeIndex];

                // 0.06 is kept for optical photons and for kinetic energies of 2.5 and above.
                theMeasurement.spriteSize = 0.06f;
                if (!isOpticalPhotonByIndex[particleTypeIndex])
                {
                    // At 0.065 the arctangent branch gives 3.8197186E-02 × atan(0.325) ≈ 0.0120,
                    // meeting the constant below. Since 3.8197186E-02 × π/2 = 0.06, the curve
                    // rises toward the 0.06 used from 2.5 on; at 2.5 it gives about 0.057.
                    if (kineticEnergy < 2.5f)
                    {
                        // logarithmic shape until 2 GeV then linear
                        // derivative at 2.5 GeV is 1.0 i.e. sprite's size in world units
                        // minimum 2 mm sprite size
                        if (kineticEnergy < 0.065f)
                            // make constant at minimum
                            theMeasurement.spriteSize = 1.2E-02f;
                        else
                            theMeasurement.spriteSize = 3.8197186E-02f * Mathf.Atan(5.0f * kineticEnergy);
                    }
                }

                particleCountByType[particleTypeIndex] += 1;
            }

            // These indices go on the measurement that starts this step, not on the post-point
            // read next; names missing from the Awake tables give -1.
            theMeasurement.volumeIndex = GetStringIndex(columnIndex[VOLUME_NAME] + 1, columnIndex[DETECTOR_NAME], ref indexByVolume);
            theMeasurement.detectorIndex = GetStringIndex(columnIndex[DETECTOR_NAME] + 1, columnIndex[MATERIAL_NAME], ref indexByDetector);

            ParticleDataMeasurement oldMeasurement = particleMeasurements[m];

            m = GetNextMeasurementIndex();
            theMeasurement = particleMeasurements[m];

            theMeasurement.position.x = GetFloat(columnIndex[POSTPOINT_X] + 1, columnIndex[POSTPOINT_Y]) * 1E-3f;
            theMeasurement.position.y = GetFloat(columnIndex[POSTPOINT_Y] + 1, columnIndex[POSTPOINT_Z]) * 1E-3f;
            theMeasurement.position.z = GetFloat(columnIndex[POSTPOINT_Z] + 1, columnIndex[POSTPOINT_TIME]) * 1E-3f;
            particleTimeStamps[m] = GetFloat(columnIndex[POSTPOINT_TIME] + 1, columnIndex[POSTPOINT_MOMENTUM_X]);
            theMeasurement.momentum.x = GetFloat(columnIndex[POSTPOINT_MOMENTUM_X] + 1, columnIndex[POSTPOINT_MOMENTUM_Y]);
            theMeasurement.momentum.y = GetFloat(columnIndex[POSTPOINT_MOMENTUM_Y] + 1, columnIndex[POSTPOINT_MOMENTUM_Z]);
            theMeasurement.momentum.z = GetFloat(columnIndex[POSTPOINT_MOMENTUM_Z] + 1, columnIndex[POSTPOINT_ENERGY]);

            // calculate scaled effective step size for curved particles
            if (charge != 0)
            {
                // https://en.wikipedia.org/wiki/Lorentz_factor
                // s / c = t / γ
                // s = (E / m c^2) c = (p / m c) c = p / m
                // get relativistic gamma factor
                // since c = 1 then E = m c^2 = m
                float p = oldMeasurement.momentum.magnitude;
                // For a charged particle, the start point's scaledDirection holds the step's path
                // length divided by its momentum. v is p/E times 0.29979247, and s is v times the
                // gap between the two timestamps. With p = 1, m = 0 and stamps 0 and 2: v =
                // 0.29979247, s ≈ 0.5996, scaledDirection ≈ 0.5996.
                if (p > 0.0f)
                {
                    float E = Mathf.Sqrt(p * p + mass * mass);
                    float v = 0.29979247f * (oldMeasurement.momentum.magnitude / E);
                    float s = v * (particleTimeStamps[m] - particleTimeStamps[m - 1]);
                    oldMeasurement.scaledDirection = s / p;
                    Vector3 d0 = oldMeasurement.momentum.normalized;
                    Vector3 d1 = (theMeasurement.position - oldMeasurement.position).normalized;
                    // When the chord from start to end lies within about 0.8 degrees of the
                    // starting momentum, the value turns negative, so the sign marks a nearly
                    // straight step. Zero charge or zero momentum leaves it at 0.
                    if (Vector3.Dot(d0, d1) > 0.9999f)
                        oldMeasurement.scaledDirection = -oldMeasurement.scaledDirection;
                }
            }

            // The new point has no following step yet; if the next row continues this particle, it
            // becomes that step's start and is updated above.
            theMeasurement.scaledDirection = 0;

            theMeasurement.spriteSize = 0.06f;
            // Same size rule as for the first point, now using the post-point momentum and the
            // type's mass.
            if (!isOpticalPhoton)
            {
                float momentum1 = theMeasurement.momentum.magnitude;
                float energy1 = Mathf.Sqrt(momentum1 * momentum1 + mass * mass);
                float kineticEnergy1 = energy1 - mass;
                if (kineticEnergy1 < 2.5f)
                {
                    // logarithmic shape until 2 GeV then linear
                    // derivative at 2.5 GeV is 1.0 i.e. sprite's size in world units
                    // minimum 2 mm sprite size
                    if (kineticEnergy1 < 0.065f)
                        // make constant at minimum
                        theMeasurement.spriteSize = 1.2E-02f;
                    else
                        theMeasurement.spriteSize = 3.8197186E-02f * Mathf.Atan(5.0f * kineticEnergy1);
                }
            }
            // The next pass starts from this line's closing line feed; at the buffer end the loop
            // stops.
            startOfLineIndex = endOfLineIndex;
        }

        // close off the last particle
        theParticleData.measurementsLastIndex = nMeasurementsInUse - 1;
        // nMeasurementsInUse - 1 equals m here, so this closes the last particle exactly as the
        // new-particle branch closes the others.
        measurementsByType[theParticleData.particleTypeIndex] += nMeasurementsInUse - theParticleData.measurementsFirstIndex - 1;
        latestTime = Mathf.Max(latestTime, particleTimeStamps[m]);

        if (!sortedByType)
            SortByType();

        eventState = EventState.Parsed;
        // Zeroing the length and clearing the bytes readies the buffer for the next ReadEvent and
        // makes the next ParseEvent wait for it.
        eventContentsLength = 0;
        eventContents.Clear();

        parseCoroutineActive = false;
        yield break;
    }

    /// <summary>
    /// Reorders only the slots in use, then rebuilds the first-index map by noting where each run
    /// of equal particleTypeIndex begins. Measurement indices stored in each ParticleData stay
    /// valid, because only particle slots move. If one type still formed two separate runs,
    /// Dictionary.Add would throw on the repeated key.
    /// </summary>
    void SortByType()
    {
        particles.Sort(0, nParticlesInUse, particleComparer);

        particleFirstIndexByType.Clear();
        int prevTypeIndex = particles[0].particleTypeIndex;
        particleFirstIndexByType.Add(prevTypeIndex, 0);

        for (int t = 1; t < nParticlesInUse; t++)
        {
            int currTypeIndex = particles[t].particleTypeIndex;
            if (currTypeIndex != prevTypeIndex)
                particleFirstIndexByType.Add(currTypeIndex, t);
            prevTypeIndex = currTypeIndex;
        }
    }

    IEnumerator ReadListOfEventFiles()
    {
        string[] eventIdentifiers = null;

        // provide a means to gather events from a remote server
        UnityEngine.Networking.UnityWebRequest remoteEventsURL = new UnityEngine.Networking.UnityWebRequest(eventsURL + "events.url");
        UnityEngine.Networking.DownloadHandlerBuffer downloadHandlerBuffer = new UnityEngine.Networking.DownloadHandlerBuffer();
        remoteEventsURL.downloadHandler = downloadHandlerBuffer;
        yield return remoteEventsURL.SendWebRequest();

        if (remoteEventsURL.error == null)
        {
            // delimiters splits on CRLF or LF, and empty entries are dropped.
            string[] remoteURL = downloadHandlerBuffer.text.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

            if (remoteURL.Length > 0)
            {
                // remote session?
                if (remoteURL[0].StartsWith("http://", StringComparison.Ordinal) || remoteURL[0].StartsWith("https://", StringComparison.Ordinal))
                {
                    UnityEngine.Networking.UnityWebRequest listOfRemoteEventsWWW = new UnityEngine.Networking.UnityWebRequest(remoteURL[0] + "events.lis");
                    listOfRemoteEventsWWW.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();

                    yield return listOfRemoteEventsWWW.SendWebRequest();

                    if (listOfRemoteEventsWWW.error == null)
                    {
                        // eventsURL changes only after the remote list downloads, so every file
                        // the list names is then fetched from the remote base.
                        eventsURL = remoteURL[0];
                        eventIdentifiers = listOfRemoteEventsWWW.downloadHandler.text.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    }

                    listOfRemoteEventsWWW.Dispose();
                }
            }
        }
        remoteEventsURL.Dispose();

        // no remote session, so look for a events.lis file locally
        if (eventIdentifiers == null)
        {
            // Legacy WWW request for the list in the local folder built in Start.
            WWW listOfEventsWWW = new WWW(eventsURL + "events.lis");
            yield return listOfEventsWWW;

            if (listOfEventsWWW.error == null)
            {
                eventIdentifiers = listOfEventsWWW.text.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            }
            listOfEventsWWW.Dispose();
        }

        if (eventIdentifiers != null)
        {
            Dictionary<string, int> eventTitleImageDictionary = new Dictionary<string, int>();
            // Index 0 is the default image, so events whose image fails to download or decode
            // point at it.
            eventTitleImages.Add(defaultEventTitleImage);

            for (int i = 0; i < eventIdentifiers.Length; i++)
            {
                string row = eventIdentifiers[i];

                // Text after # is dropped, so a line holding only a comment, or blank after
                // trimming, is skipped.
                int comment = row.IndexOf('#');
                if (comment >= 0)
                    row = row.Substring(0, comment);

                row = row.Trim();

                if (row.Length == 0)
                    continue;

                string[] columns = row.Split(',');

                // Rows with fewer than four comma-separated columns are ignored, and columns past
                // the fourth are not read.
                if (columns.Length >= 4)
                {
                    // fourth column is event image label
                    // check to see if corresponding image exists in the dictionary
                    // if not, then load it from the server
                    // there can be repeats in the image label column
                    // but then the image is only downloaded and assigned once

                    eventLabels.Add(columns[0].Trim());
                    // File names in the list are relative to eventsURL, local or remote.
                    eventCSVFilenames.Add(eventsURL + columns[1].Trim());
                    eventROOTFilenames.Add(eventsURL + columns[2].Trim());

                    string imageName = columns[3].Trim();
                    if (!eventTitleImageDictionary.ContainsKey(imageName)) // didn't find it, so try to load it from the server
                    {
                        eventTitleImageDictionary[imageName] = 0; // placeholder which will be overwritten from the server or if the download fails

                        UnityEngine.Networking.UnityWebRequest imageWWW = new UnityEngine.Networking.UnityWebRequest(eventsURL + imageName);
                        // The handler writes the image bytes into rawImageBuffer through the
                        // shared downloadBuffer.
                        ImageDownloadHandler imageDownloadHandler = new ImageDownloadHandler(downloadBuffer, rawImageBuffer);
                        imageWWW.downloadHandler = imageDownloadHandler;

                        yield return imageWWW.SendWebRequest();

                        if (!imageWWW.isNetworkError && (!imageWWW.isHttpError || imageWWW.responseCode == 0))
                        {
                            // LoadImage replaces this starting size with the image's own. rect is
                            // then resized to match before the sprite is made, with its pivot at
                            // the centre.
                            Texture2D theTexture2D = new Texture2D(2 * 500, 446, TextureFormat.RGBA32, true);
                            theTexture2D.filterMode = FilterMode.Bilinear;
                            theTexture2D.anisoLevel = 3;

                            if (theTexture2D.LoadImage(rawImageBuffer))
                            {
                                eventTitleImageDictionary[imageName] = eventTitleImages.Count;
                                rect.width = theTexture2D.width;
                                rect.height = theTexture2D.height;
                                eventTitleImages.Add(Sprite.Create(theTexture2D, rect, pivot));
                            }
                        }
                        imageWWW.Dispose();
                    }

                    eventTitleImageIndices.Add(eventTitleImageDictionary[imageName]);
                }
            }
            if (eventLabels.Count == 0)
                // fall through to loading an internal event if the events.lis file is empty or all comments
                eventIdentifiers = null;
            else
                OnEventListLoaded();
        }

        // don't fall through here from the previous if statement
        // nor can we just call ... else { AssignInternalEventLabels(); }
        // to cover up to three cases:
        //      1) no remote events URL file
        //      2) no events.lis file
        //      3) is events.lis file but it is empty or all comments
        if (eventIdentifiers == null)
        {
            eventLoadingMethod = EventLoadingMethod.UseInternalEvents;

            // wait until the bundles have completed loading before trying to
            // read the standard events
            while (!AssetBundlesLoaded())
                yield return null;

            // AssignInternalEventLabels raises OnEventListLoaded itself.
            AssignInternalEventLabels();
        }
        // Always begins at the first event, whichever source supplied the list.
        currentEventIndex = 0;

        // wait until the data file for particle constants is loaded
        while (!particleConstantsManager.bDataReady)
            yield return null;

        // The wait above matters because ParseEvent asks particleConstantsManager for each new
        // type's colour.
        LoadEvent(currentEventIndex);
        yield break;
    }

    /// <summary>
    /// Uses the list's initial capacity of 30000 as the pool size, so every index below Count holds
    /// an object.
    /// </summary>
    void CreateParticles()
    {
        int n = particles.Capacity;

        for (int i = 0; i < n; i++)
            particles.Add(new ParticleData());
    }

    /// <summary>
    /// Measurements and their timestamps grow together, so one index m addresses both; the starting
    /// pool is 150000.
    /// </summary>
    void CreateParticleMeasurements()
    {
        int n = particleMeasurements.Capacity;

        for (int i = 0; i < n; i++)
        {
            particleMeasurements.Add(new ParticleDataMeasurement());
            particleTimeStamps.Add(0.0f);
        }
    }

    /// <summary>
    /// Hands out the next pooled slot and grows the pool by half as often as needed. With 30000
    /// slots, asking for slot 30000 raises the pool to 45000 and adds 15000 new objects. It relies
    /// on the pool being non-empty, as Awake makes it.
    /// </summary>
    int GetNextParticleIndex()
    {
        int m = nParticlesInUse;
        nParticlesInUse++;

        int n = particles.Count;

        if (nParticlesInUse > n)
        {
            // expand the list by 50%
            while (nParticlesInUse > n)
                n += n / 2;

            particles.Capacity = n;
            int d = n - particles.Count;
            for (int i = 0; i < d; i++)
                particles.Add(new ParticleData());
        }

        return m;
    }

    /// <summary>
    /// Same growth rule as GetNextParticleIndex, applied to measurements and timestamps together so
    /// their counts stay equal.
    /// </summary>
    int GetNextMeasurementIndex()
    {
        int m = nMeasurementsInUse;
        nMeasurementsInUse++;

        int n = particleMeasurements.Count;

        if (nMeasurementsInUse > n)
        {
            // expand the list by 50%
            while (nMeasurementsInUse > n)
                n += n / 2;

            particleMeasurements.Capacity = n;
            particleTimeStamps.Capacity = n;
            int d = n - particleMeasurements.Count;
            for (int i = 0; i < d; i++)
            {
                particleMeasurements.Add(new ParticleDataMeasurement());
                particleTimeStamps.Add(0.0f);
            }
        }

        return m;
    }

    /// <summary>
    /// Copies bytes i up to n, one character each, into the shared builder and returns a new string
    /// of at most 20 characters; an empty or reversed range gives an empty string.
    /// </summary>
    string GetString(int i, int n)
    {
        if (i >= n)
            return string.Empty;

        if ((n - i) > mutableStringCapacity)
            n = i + mutableStringCapacity;

        mutableString.Length = 0;

        while (i < n)
        {
            mutableString.Append((char)eventContents[i]);
            i++;
        }

        return mutableString.ToString();
    }

    /// <summary>
    /// Returns the index of the type name in bytes i up to n, cut to 20 bytes, or -1 for an empty
    /// field. The last name's bytes are kept in currentParticleType, so consecutive rows of the
    /// same type match by byte comparison with no new string. A different name is built into a
    /// string, given the next index if unseen, and becomes the cached name.
    /// </summary>
    int GetParticleTypeIndex(int i, int n)
    {
        // check for invalid inputs
        if (i >= n)
            return -1;

        if ((n - i) > mutableStringCapacity)
            n = i + mutableStringCapacity;

        int count = n - i;

        bool sameAsCurrentParticleType = (count == currentParticleTypeLength);
        if (sameAsCurrentParticleType)
        {
            for (int j = 0; j < count; j++)
            {
                if (eventContents[i + j] != currentParticleType[j])
                {
                    sameAsCurrentParticleType = false;
                    break;
                }
            }
        }

        if (!sameAsCurrentParticleType)
        {
            mutableString.Length = 0;

            for (int j = 0; j < count; j++)
            {
                mutableString.Append((char)eventContents[i + j]);
                currentParticleType[j] = eventContents[i + j];
            }

            currentParticleTypeLength = count;

            string stringIndex = mutableString.ToString();

            if (!indexByType.ContainsKey(stringIndex))
            {
                indexByType.Add(stringIndex, typeByIndex.Count);
                typeByIndex.Add(stringIndex);
            }

            currentParticleTypeIndex = indexByType[stringIndex];
        }

        return currentParticleTypeIndex;
    }

    /// <summary>
    /// Looks a name up in one of the padded tables built in Awake; an empty field or an unknown
    /// name gives -1, and names longer than 20 bytes are cut to 20 first.
    /// </summary>
    int GetStringIndex(int i, int n, ref Dictionary<string, int> dict)
    {
        // check for invalid inputs
        if (i >= n)
            return -1;

        mutableString.Length = 0;

        if ((n - i) > mutableStringCapacity)
            n = i + mutableStringCapacity;

        int count = n - i;

        while (i < n)
        {
            mutableString.Append((char)eventContents[i]);
            i++;
        }
        if (count < mutableStringCapacity)
            mutableString.Append(' ', mutableStringCapacity - count);

        // The lookup key is the builder's own internal string, read through reflection instead of
        // ToString. It only equals a dictionary key when it holds all 20 characters, which is why
        // the name is padded with spaces above. For example, "CDC" must become "CDC" followed by
        // 17 spaces to match the key made in Awake. A runtime without that field gets ToString.
        string stringIndex = _sb_str_info != null ? _sb_str_info.GetValue(mutableString) as string : mutableString.ToString();

        return dict.ContainsKey(stringIndex) ? dict[stringIndex] : -1;
    }

    /// <summary>
    /// True only when the first byte after leading spaces and tabs is '1', so "1" and "10" give
    /// true, while a blank field or "true" gives false.
    /// </summary>
    bool GetBool(int i, int n)
    {
        if (i >= n)
            return false;

        while (i < n)
        {
            if (eventContents[i] != SPACE && eventContents[i] != TAB)
                break;
            else
                i++;
        }

        if (i == n)
            return false;

        return eventContents[i] == ONE;
    }

    /// <summary>
    /// Reads an optional sign and decimal digits after leading spaces and tabs. Digits end at a CR,
    /// LF, space or tab, and any other byte makes the whole value 0: " -42" gives -42, while "4x"
    /// gives 0, as does an empty field.
    /// </summary>
    int GetInt(int i, int n)
    {
        int result = 0;
        bool isNegative = false;

        while (i < n)
        {
            if (eventContents[i] != SPACE && eventContents[i] != TAB)
                break;
            else
                i++;
        }

        if (i >= n)
            return 0;

        if (eventContents[i] == MINUS)
        {
            isNegative = true;
            i++;
        }
        else if (eventContents[i] == PLUS)
            i++;

        while (i < n)
        {
            byte b = eventContents[i];

            if (b >= ZERO && b <= NINE)
                result = result * 10 + (b - ZERO);
            else if (b == CR || b == LF || b == SPACE || b == TAB)
                break;
            else
                return 0;
            i++;
        }

        return isNegative ? -result : result;
    }

    /// <summary>
    /// Parses an optionally signed decimal with fraction and exponent straight from the bytes. For
    /// "-1.25e2" the digits give 1.25, exponent 2 multiplies by 100, and the sign makes -125. A
    /// second decimal point or any unexpected byte gives 0.
    /// </summary>
    float GetFloat(int i, int n)
    {
        float result = 0.0f;
        bool isNegative = false;

        // skip any leading white space
        //
        while (i < n)
        {
            if (eventContents[i] != SPACE && eventContents[i] != TAB)
                break;
            else
                i++;
        }

        if (i >= n)
            return 0.0f;

        if (eventContents[i] == MINUS)
        {
            isNegative = true;
            i++;
        }
        else if (eventContents[i] == PLUS)
            i++;

        bool is_E_Format = false;
        bool beforeDecimalPoint = true;
        // Beware multiple decimal points in the same number like 12345.678.9

        float decimalScale = 1.0f;
        while (i < n)
        {
            byte b = eventContents[i];

            if (b >= ZERO && b <= NINE)
            {
                if (beforeDecimalPoint)
                    result = result * 10.0f + (b - ZERO);
                else
                {
                    // Each fractional digit weighs a further tenth, so ".25" adds 0.2 and then
                    // 0.05.
                    decimalScale = decimalScale * 0.1f;
                    result = result + (b - ZERO) * decimalScale;
                }
            }
            else if (b == PERIOD)
            {
                if (!beforeDecimalPoint)
                    return 0.0f;
                beforeDecimalPoint = false;
            }
            else if (b == LOWER_E || b == UPPER_E)
            {
                is_E_Format = true;
                break;
            }
            else if (b == CR || b == LF || b == SPACE || b == TAB)
                break;
            else
                return 0.0f;
            i++;
        }

        // E-notation
        //
        if (is_E_Format)
        {
            int iExp = 0;
            int exp_sgn = 1;

            // A bare exponent marker with no digits leaves iExp at 0 and the mantissa unchanged.
            i++; // skip e or E
            if (i < n)
            {
                if (eventContents[i] == MINUS)
                {
                    exp_sgn = -1;
                    i++;
                }
                else if (eventContents[i] == PLUS)
                    i++;

                while (i < n)
                {
                    byte b = eventContents[i];
                    if (b >= ZERO && b <= NINE)
                        iExp = iExp * 10 + (b - ZERO);
                    else if (b == CR || b == LF || b == SPACE || b == TAB)
                        break;
                    else
                        return 0.0f;
                    i++;
                }
            }
            if (iExp != 0)
                result *= Mathf.Pow(10.0f, iExp * exp_sgn);
        }

        return isNegative ? -result : result;
    }

    /// <summary>
    /// Loads the bundle of event text assets for the current platform; the flag feeds
    /// AssetBundlesLoaded.
    /// </summary>
    IEnumerator LoadEventDataBundle()
    {
        string path = Application.streamingAssetsPath + "/AssetBundles/" + Utility.GetPlatformName() + "/eventdata";
        AssetBundleCreateRequest int_request = AssetBundle.LoadFromFileAsync(path);
        yield return int_request;
        eventDataBundle = int_request.assetBundle;
        eventDataBundleLoaded = true;
    }
    /// <summary>
    /// Loads every sprite from the title bundle, yielding between steps to spread the work over
    /// frames, then unloads the bundle with false, which keeps the loaded sprites usable. The flag
    /// is set last, so AssetBundlesLoaded turns true only once bundleEventTitleImages is filled.
    /// </summary>
    IEnumerator LoadEventTitlesBundle()
    {
        string path = Application.streamingAssetsPath + "/AssetBundles/" + Utility.GetPlatformName() + "/eventtitles";
        AssetBundleCreateRequest int_request = AssetBundle.LoadFromFileAsync(path);
        yield return int_request;
        eventTitlesBundle = int_request.assetBundle;
        yield return null;

        Sprite[] images = eventTitlesBundle.LoadAllAssets<Sprite>();
        yield return null;

        bundleEventTitleImages.Clear();
        for (int i = 0; i < images.Length; i++)
            bundleEventTitleImages.Add(images[i]);
        yield return null;

        eventTitlesBundle.Unload(false);

        eventTitlesBundleLoaded = true;
    }

    /// <summary>
    /// Rebuilds the event list from the bundled title sprites. Each sprite's name serves both as
    /// the label and as the name of the event asset ReadEvent loads, and event i uses sprite i as
    /// its title.
    /// </summary>
    void AssignInternalEventLabels()
    {
        eventCSVFilenames.Clear();
        eventROOTFilenames.Clear();
        eventLabels.Clear();
        eventTitleImageIndices.Clear();
        eventTitleImages.Clear();

        for (int i = 0; i < bundleEventTitleImages.Count; i++)
        {
            eventCSVFilenames.Add(bundleEventTitleImages[i].name);
            eventROOTFilenames.Add(string.Empty);
            eventLabels.Add(bundleEventTitleImages[i].name);
            eventTitleImageIndices.Add(i);
            eventTitleImages.Add(bundleEventTitleImages[i]);
        }
        OnEventListLoaded();
    }

    /// <summary>
    /// Waits until some source has filled eventLabels, then starts the fade.
    /// </summary>
    IEnumerator FadeScene()
    {
        while (eventLabels.Count == 0)
            yield return null;

        FadeSphereManager.instance.Fade();
    }
    bool AssetBundlesLoaded()
    {
        return eventDataBundleLoaded && eventTitlesBundleLoaded;
    }
    public void OnDisable()
    {
        // Unload(true) also destroys any assets loaded from the bundle.
        if (eventDataBundle != null)
            eventDataBundle.Unload(true);
        if (eventTitlesBundle != null)
            eventTitlesBundle.Unload(true);
    }

    /// <summary>
    /// Raised from Update when a parsed event moves to Animating.
    /// </summary>
    public delegate void EventLoadedHandler();
    public event EventLoadedHandler OnEventLoaded;
    public delegate void EventListLoadedHandler();
    /// <summary>
    /// Raised when the event list is filled, from either source.
    /// </summary>
    public event EventListLoadedHandler OnEventListLoaded;
    public delegate void EventParsingHandler();
    /// <summary>
    /// Raised at the start of each parse, before the particle lists are reset.
    /// </summary>
    public event EventParsingHandler OnEventParsing;

    /// <summary>
    /// Handles kept so LoadEvent can stop a read or parse in flight; the flags are cleared by the
    /// coroutines themselves when they finish.
    /// </summary>
    Coroutine readCoroutine;
    Coroutine parseCoroutine;
    bool readCoroutineActive;
    bool parseCoroutineActive;
    [HideInInspector]
    public int currentEventIndex = -1;

    [HideInInspector]
    public List<string> eventLabels = new List<string>();

    /// <summary>
    /// One entry per event, each an index into eventTitleImages.
    /// </summary>
    List<int> eventTitleImageIndices = new List<int>();

    [HideInInspector]
    public Sprite eventTitleImage;
    List<Sprite> eventTitleImages = new List<Sprite>();
    List<Sprite> bundleEventTitleImages = new List<Sprite>();

    List<string> eventCSVFilenames = new List<string>();
    List<string> eventROOTFilenames = new List<string>();

    public Sprite defaultEventTitleImage;

    public string eventsURL;

    // a dictionary of particle types found in the event data
    // where the key is the ASCII name of the particle (limited to 20 chars)
    // and the value is its position in the list
    // the index value is also used to index into the other lists
    // which store the mass and charge of the particles
    //
    // there are about 30 particle types considered in Belle2
    [HideInInspector]
    public List<string> typeByIndex = new List<string>(30);
    Dictionary<string, int> indexByType = new Dictionary<string, int>(30);

    // related lists indexed by particleTypeIndex
    [HideInInspector]
    public List<float> massByIndex = new List<float>(30);
    [HideInInspector]
    public List<float> chargeByIndex = new List<float>(30);
    [HideInInspector]
    public List<bool> isOpticalPhotonByIndex = new List<bool>(30);
    [HideInInspector]
    public List<Color32> spriteColorByIndex = new List<Color32>(30);

    [HideInInspector]
    public List<ParticleDataMeasurement> particleMeasurements = new List<ParticleDataMeasurement>(150000);
    /// <summary>
    /// Pooled like particles; index m in both lists refers to the same point, and only the first
    /// nMeasurementsInUse belong to the current event.
    /// </summary>
    [HideInInspector]
    public List<float> particleTimeStamps = new List<float>(150000);

    /// <summary>
    /// Pooled slots; only the first nParticlesInUse belong to the current event, and the rest keep
    /// old values.
    /// </summary>
    [HideInInspector]
    public List<ParticleData> particles = new List<ParticleData>(30000);
    [HideInInspector]
    public float earliestTime = 1E35f;
    [HideInInspector]
    public float latestTime = -1E35f;

    // number of particlesInUse <= particles.Count
    [HideInInspector]
    public int nParticlesInUse;
    int nMeasurementsInUse;
    [HideInInspector]
    public Dictionary<int, int> particleCountByType = new Dictionary<int, int>(30);
    /// <summary>
    /// Slot of each type's first particle; it locates a whole type only when that type's particles
    /// are contiguous, which SortByType ensures.
    /// </summary>
    [HideInInspector]
    public Dictionary<int, int> particleFirstIndexByType = new Dictionary<int, int>(30);
    /// <summary>
    /// Per type, the summed count of measurements past each particle's first, that is, its steps.
    /// </summary>
    [HideInInspector]
    public Dictionary<int, int> measurementsByType = new Dictionary<int, int>(30);

    /// <summary>
    /// Keys are names padded to 20 characters, as built in Awake.
    /// </summary>
    Dictionary<string, int> indexByVolume = new Dictionary<string, int>(10);
    [HideInInspector]
    public List<string> volumeByIndex = new List<string>(10);
    [HideInInspector]
    public Dictionary<string, int> indexByDetector = new Dictionary<string, int>(10);
    [HideInInspector]
    public List<string> detectorByIndex = new List<string>(10);

    string[] delimiters = new string[] { "\r\n", "\n" };

    /// <summary>
    /// Scratch buffer shared by the event and image download handlers.
    /// </summary>
    byte[] downloadBuffer = new byte[64 * 1024];
    byte[] rawImageBuffer = new byte[128 * 1024];

    /// <summary>
    /// Positions of the line's leading line feed, its 30 commas, and its end.
    /// </summary>
    int[] columnIndex = new int[NCOLUMNS + 1];

    // reusable buffer for string parsing
    int currentParticleTypeLength;
    int currentParticleTypeIndex;
    /// <summary>
    /// Bytes of the last particle-type name seen; only the first currentParticleTypeLength are
    /// meaningful.
    /// </summary>
    byte[] currentParticleType = new byte[mutableStringCapacity];

    AssetBundle eventDataBundle;
    AssetBundle eventTitlesBundle;
    bool eventDataBundleLoaded;
    bool eventTitlesBundleLoaded;

    EventLoadingMethod eventLoadingMethod;

    /// <summary>
    /// Resized to each downloaded image before Sprite.Create.
    /// </summary>
    Rect rect = new Rect(0, 0, 1, 1);
    Vector2 pivot = Vector2.one * 0.5f;

    [HideInInspector]
    public EventState eventState;

    TimeManager timeManager;
    ParticleConstantsManager particleConstantsManager;
    /// <summary>
    /// Depends on StringBuilder keeping its text in a private instance field named "_str", as on
    /// Mono. If the runtime has no such field, GetField returns null and GetStringIndex uses ToString.
    /// </summary>
    static FieldInfo _sb_str_info = typeof(StringBuilder).GetField("_str", BindingFlags.NonPublic | BindingFlags.Instance);

    bool initializationDone;

    // buffer for all the incoming event ascii characters
    List<byte> eventContents;
    /// <summary>
    /// 0 while no complete event is in the buffer; ParseEvent waits on it.
    /// </summary>
    int eventContentsLength;
    ParticleComparer particleComparer;

    /// <summary>
    /// Column positions in each row.
    /// </summary>
    const int TRACKID = 0;
    const int PARENT_TRACKID = 1;
    const int PARTICLETYPE = 2;
    const int MASS = 3;
    const int CHARGE = 4;
    const int STEP_NUMBER = 5;
    const int STATUS = 6;
    const int VOLUME_NAME = 7;
    const int DETECTOR_NAME = 8;
    const int MATERIAL_NAME = 9;
    const int IS_FIRST_STEP_IN_VOLUME = 10;
    const int IS_LAST_STEP_IN_VOLUME = 11;
    const int ENERGY_DEPOSIT = 12;
    const int PROCESS_TYPE = 13;
    const int PROCESS_NAME = 14;
    const int PREPOINT_X = 15;
    const int PREPOINT_Y = 16;
    const int PREPOINT_Z = 17;
    const int PREPOINT_TIME = 18;
    const int PREPOINT_MOMENTUM_X = 19;
    const int PREPOINT_MOMENTUM_Y = 20;
    const int PREPOINT_MOMENTUM_Z = 21;
    const int PREPOINT_ENERGY = 22;
    const int POSTPOINT_X = 23;
    const int POSTPOINT_Y = 24;
    const int POSTPOINT_Z = 25;
    const int POSTPOINT_TIME = 26;
    const int POSTPOINT_MOMENTUM_X = 27;
    const int POSTPOINT_MOMENTUM_Y = 28;
    const int POSTPOINT_MOMENTUM_Z = 29;
    const int POSTPOINT_ENERGY = 30;

    const int NCOLUMNS = 31;

    /// <summary>
    /// Compared with each particle's first-point kinetic energy to set kineticEnergyAboveThreshold.
    /// </summary>
    const float kineticEnergyThreshold = 0.05f;

    // constants used in string conversion routines
    const int mutableStringCapacity = 20;

    // constants used in GetInt(...)
    const byte SPACE = (byte)' ';
    const byte PLUS = (byte)'+';
    const byte MINUS = (byte)'-';
    const byte PERIOD = (byte)'.';
    const byte COMMA = (byte)',';
    const byte LOWER_E = (byte)'e';
    const byte UPPER_E = (byte)'E';
    const byte ZERO = (byte)'0';
    const byte ONE = (byte)'1';
    const byte NINE = (byte)'9';
    const byte TAB = (byte)'\t';
    const byte LF = (byte)'\n';
    const byte CR = (byte)'\r';

    /// <summary>
    /// Shared fixed-length builder used by every string helper; each call overwrites its contents.
    /// </summary>
    StringBuilder mutableString;
}
