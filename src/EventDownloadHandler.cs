using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Networking;

/// <summary>
/// Collects an event file into the given list, which it empties first, since a failed request
/// before it may have filled the list.
/// </summary>
public class EventDownloadHandler : DownloadHandlerScript
{
    List<byte> eventContents;

    public EventDownloadHandler(byte[] buffer, List<byte> eventContents) : base(buffer)
    {
        this.eventContents = eventContents;
        eventContents.Clear();
    }

    protected override bool ReceiveData(byte[] data, int dataLength)
    {
        for (int i = 0; i < dataLength; i++)
            eventContents.Add(data[i]);
        return true;
    }

    /// <summary>
    /// Gzip content, known by its first two bytes, is inflated in place.
    /// </summary>
    public int GetInflatedLength()
    {
        if (eventContents.Count < 2 || eventContents[0] != 0x1f || eventContents[1] != 0x8b)
            return eventContents.Count;

        MemoryStream inflated = new MemoryStream();
        using (GZipStream gzip = new GZipStream(new MemoryStream(eventContents.ToArray()), CompressionMode.Decompress))
            gzip.CopyTo(inflated);

        eventContents.Clear();
        eventContents.AddRange(inflated.ToArray());
        return eventContents.Count;
    }
}
