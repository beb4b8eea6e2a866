using System;
using UnityEngine.Networking;

/// <summary>
/// Copies an image file into the given buffer, as much of it as fits.
/// </summary>
public class ImageDownloadHandler : DownloadHandlerScript
{
    byte[] imageBuffer;
    int imageLength;

    public ImageDownloadHandler(byte[] buffer, byte[] imageBuffer) : base(buffer)
    {
        this.imageBuffer = imageBuffer;
    }

    protected override bool ReceiveData(byte[] data, int dataLength)
    {
        int length = Math.Min(dataLength, imageBuffer.Length - imageLength);
        Array.Copy(data, 0, imageBuffer, imageLength, length);
        imageLength += length;
        return true;
    }
}
