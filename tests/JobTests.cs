/*
 * xUnit tests that drive EventManager through the Display helper. Each test builds a temporary
 * project, writes an event list or event files, creates the managers and runs frames until an
 * event has loaded. It then checks the labels, the particle counts, the per-type tables and the
 * title images. Together they cover a local events.lis with comments and bad rows, and a remote
 * list served by an in-process HttpListener. They also cover falling back to built-in events, gzip
 * files, next-event navigation with wrap-around, and the fade and bundle unloading.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class JobTests
{
    [Fact]
    public void Start_ShowsTheFirstEventOnceTheIntroHasPlayed()
    {
        using (Display display = new Display())
        {
            EventManager eventManager = display.Create();
            // Checked before any frame runs, so these pools and the volume and detector tables
            // already exist once Awake has run.
            Assert.Equal(30000, eventManager.particles.Count);
            Assert.Equal(150000, eventManager.particleMeasurements.Count);
            Assert.Equal("moduleWindow", eventManager.volumeByIndex[1]);
            // Detector keys are padded to 20 characters, so the lookup has to pad "CDC" as well.
            Assert.Equal(2, eventManager.indexByDetector["CDC".PadRight(20)]);

            // No list file is written, yet event 0 loads with five particles, as in the
            // comments-only list test.
            display.RunUntilLoaded();

            Assert.Equal(EventState.Animating, eventManager.eventState);
            Assert.Equal(0, eventManager.currentEventIndex);
            // 64 is the width of the bundled Event1.png, which the local-list test also reads with
            // height 32.
            Assert.Equal(64, eventManager.eventTitleImage.rect.width);
            Assert.Equal(5, eventManager.nParticlesInUse);
        }
    }

    [Fact]
    public void LocalList_SkipsCommentsAndShortRowsAndSharesTitleImages()
    {
        using (Display display = new Display())
        {
            // Comment lines, trailing "#" comments, blank and whitespace-only lines, and the
            // two-column "short" row are all dropped, which leaves First, Broken and Again.
            display.Write("events.lis", "# label, CSV, ROOT, image\nFirst, one.csv, one.root, title.png  # comment\n\n   \nshort, one.csv\nBroken, one.csv, one.root, broken.png\nAgain, one.csv, one.root, title.png\n");
            display.Write("one.csv", Display.SmallEvent);
            display.WriteBytes("title.png", Display.TitlePng);
            // Not an image, so the Broken event gets defaultEventTitleImage, as the assertion
            // after LoadEvent(1) checks.
            display.Write("broken.png", "not an image");
            EventManager eventManager = display.Create();
            Sprite defaultImage = Sprite.Create(new Texture2D(1, 1, TextureFormat.RGBA32, false), new Rect(0, 0, 1, 1), Vector2.one);
            eventManager.defaultEventTitleImage = defaultImage;

            display.RunUntilLoaded();
            Assert.Equal(new[] { "First", "Broken", "Again" }, eventManager.eventLabels);
            Assert.Equal(3, eventManager.nParticlesInUse);
            Sprite title = eventManager.eventTitleImage;
            Assert.Equal(32, title.rect.height);

            eventManager.LoadEvent(1);
            display.RunUntilLoaded();
            Assert.Same(defaultImage, eventManager.eventTitleImage);

            eventManager.LoadEvent(2);
            display.RunUntilLoaded();
            // Assert.Same shows that the second row naming title.png gets back the very same
            // Sprite object.
            Assert.Same(title, eventManager.eventTitleImage);
        }
    }

    [Fact]
    public void RemoteList_ReadsListImagesAndEventsFromTheServer()
    {
        // Port 0 lets the system pick a free port; the listener is stopped at once so that
        // HttpListener can bind that port.
        TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
        portFinder.Start();
        string baseURL = "http://127.0.0.1:" + ((IPEndPoint)portFinder.LocalEndpoint).Port + "/";
        portFinder.Stop();

        Dictionary<string, byte[]> files = new Dictionary<string, byte[]>
        {
            { "/events.lis", Encoding.ASCII.GetBytes("Remote, remote.csv, remote.root, title.png\nZipped, zipped.csv, zipped.root, title.png\n") },
            { "/remote.csv", Encoding.ASCII.GetBytes(Display.Event2) },
            { "/zipped.csv.gz", Display.Gzip(Display.SmallEvent) },
            { "/title.png", Display.TitlePng },
        };
        List<string> requested = new List<string>();
        HttpListener server = new HttpListener();
        server.Prefixes.Add(baseURL);
        server.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext context = await server.GetContextAsync();
                string path = context.Request.Url.AbsolutePath;
                // The server task runs on another thread while the test reads this list
                // afterwards, so each add is locked.
                lock (requested)
                    requested.Add(path);
                // Unknown paths answer 404; for /zipped.csv this sends the client on to
                // /zipped.csv.gz, as the expected request order shows.
                if (!files.ContainsKey(path))
                    context.Response.StatusCode = 404;
                context.Response.OutputStream.Write(files.ContainsKey(path) ? files[path] : Encoding.ASCII.GetBytes("Not found"));
                context.Response.Close();
            }
        });

        using (Display display = new Display())
        {
            // events.url holds the server's base URL, which EventManager exposes as eventsURL.
            display.Write("events.url", baseURL + "\n");
            EventManager eventManager = display.Create();
            display.RunUntilLoaded();
            Assert.Equal(new[] { "Remote", "Zipped" }, eventManager.eventLabels);
            Assert.Equal(baseURL, eventManager.eventsURL);
            Assert.Equal(64, eventManager.eventTitleImage.rect.width);
            // Four particles come from Event2.csv, served here as remote.csv.
            Assert.Equal(4, eventManager.nParticlesInUse);

            eventManager.LoadEvent(1);
            display.RunUntilLoaded();
            Assert.Equal(3, eventManager.nParticlesInUse);

            eventManager.PreloadNextEvent();
            // Preloading from event 1 wraps the current index to 0 and fetches /remote.csv a
            // second time.
            display.RunUntil(() => eventManager.currentEventIndex == 0);
            eventManager.LoadEvent(1);
            display.RunUntilLoaded();
            server.Stop();
            Assert.Equal(3, eventManager.nParticlesInUse);
            // The title image is fetched once for both rows, and no .root file is ever requested;
            // each zipped load tries the plain name first and then the .gz.
            Assert.Equal(new[] { "/events.lis", "/title.png", "/remote.csv", "/zipped.csv", "/zipped.csv.gz", "/remote.csv", "/zipped.csv", "/zipped.csv.gz" }, requested);
        }
    }

    [Fact]
    public void BuiltInEvents_FollowAListOfCommentsOnly()
    {
        using (Display display = new Display())
        {
            // A list holding only comments and blank lines gives the built-in events Event1 and
            // Event2.
            display.Write("events.lis", "# nothing here yet\n\n");
            EventManager eventManager = display.Create();
            display.RunUntilLoaded();

            Assert.Equal(new[] { "Event1", "Event2" }, eventManager.eventLabels);
            Assert.Equal(new[] { "e-", "gamma", "opticalphoton", "pi+" }, eventManager.typeByIndex);
            Assert.Equal(5, eventManager.nParticlesInUse);
        }
    }

    [Fact]
    public void ReadEvent_TriesTheGzipFileThenTheBuiltInEvents()
    {
        using (Display display = new Display())
        {
            // zipped.csv exists only as a .gz file, and gone.csv does not exist at all.
            display.Write("events.lis", "Zipped, zipped.csv, zipped.root, none.png\nGone, gone.csv, gone.root, none.png\n");
            display.WriteBytes("zipped.csv.gz", Display.Gzip(Display.SmallEvent));
            EventManager eventManager = display.Create();

            display.RunUntilLoaded();
            Assert.Equal(3, eventManager.nParticlesInUse);
            // The types appear in the same order as the rows of SmallEvent: two electrons, then a
            // gamma.
            Assert.Equal(new[] { "e-", "gamma" }, eventManager.typeByIndex);

            eventManager.LoadEvent(1);
            display.RunUntilLoaded();
            // The missing gone.csv makes the built-in labels replace the list, and index 1 then
            // loads with the types mu-, mu+ and proton.
            Assert.Equal(new[] { "Event1", "Event2" }, eventManager.eventLabels);
            Assert.Equal(new[] { "mu-", "mu+", "proton" }, eventManager.typeByIndex);
        }
    }

    [Fact]
    public void Navigate_LoadsTheNextEventAndWrapsAfterTheLast()
    {
        using (Display display = new Display())
        {
            EventManager eventManager = display.Create();
            display.RunUntilLoaded();

            eventManager.PreloadNextEvent();
            eventManager.LoadNextEvent();
            display.RunUntilLoaded();
            Assert.Equal(1, eventManager.currentEventIndex);
            Assert.Equal(4, eventManager.nParticlesInUse);

            eventManager.PreloadNextEvent();
            eventManager.LoadNextEvent();
            display.RunUntilLoaded();
            // With two events, moving on from index 1 wraps back to index 0 and its five
            // particles.
            Assert.Equal(0, eventManager.currentEventIndex);
            Assert.Equal(5, eventManager.nParticlesInUse);

            eventManager.LoadEvent(1);
            display.RunUntilLoaded();
            Assert.Equal(1, eventManager.currentEventIndex);
            Assert.Equal(4, eventManager.nParticlesInUse);
        }
    }

    [Fact]
    public void Fade_StartsOnceAListExistsAndOnDisableUnloadsTheBundles()
    {
        using (Display display = new Display())
        {
            EventManager eventManager = display.Create();
            // The sphere is fully opaque before any frame has run.
            Assert.Equal(1.0f, FadeSphereManager.instance.opacity);

            display.RunUntil(() => eventManager.eventLabels.Count > 0);
            // With fadeTime 0, the fade loop ends on its first step and sets opacity to 0, so a
            // single frame after the list appears is enough.
            display.RunFrames(1);
            Assert.Equal(0.0f, FadeSphereManager.instance.opacity);

            eventManager.OnDisable();
            // The private bundle field is read by reflection; after OnDisable the bundle hands out
            // nothing, so LoadAsset gives null.
            AssetBundle eventData = (AssetBundle)typeof(EventManager).GetField("eventDataBundle", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(eventManager);
            Assert.Null(eventData.LoadAsset("Event1"));
        }
    }
}
