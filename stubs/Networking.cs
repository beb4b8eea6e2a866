// Stand-in for the Unity engine: web requests and their download handlers, file:// read from disk
// and http:// through HttpClient, and the older WWW built on them. Handlers are fed on the thread
// that sees the request done, in chunks through a script handler's preallocated buffer.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly string url;
        byte[] body;

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public DownloadHandler downloadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }

        public AsyncOperation SendWebRequest()
        {
            return new AsyncOperation(Task.Run(Fetch), () =>
            {
                // Handlers get the whole body only when isDone is first read after the fetch ends,
                // whereas Unity feeds them while data arrives.
                if (body != null && downloadHandler != null)
                    downloadHandler.Receive(body);
            });
        }

        async Task Fetch()
        {
            try
            {
                Uri uri = new Uri(url);
                if (uri.IsFile)
                {
                    body = await File.ReadAllBytesAsync(uri.LocalPath);
                    return;
                }
                using (HttpResponseMessage response = await client.GetAsync(uri))
                {
                    responseCode = (long)response.StatusCode;
                    body = await response.Content.ReadAsByteArrayAsync();
                    isHttpError = responseCode >= 400;
                    if (isHttpError)
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }
        }

        /// <summary>
        /// Empty here, so disposeDownloadHandlerOnDispose has no effect; Unity's Dispose frees the
        /// request and, when that flag is set, its handler.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public abstract class DownloadHandler
    {
        public virtual string text
        {
            get { return null; }
        }

        internal abstract void Receive(byte[] body);
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        byte[] data = new byte[0];

        public override string text
        {
            get { return Encoding.UTF8.GetString(data); }
        }

        internal override void Receive(byte[] body)
        {
            data = body;
        }
    }

    public class DownloadHandlerScript : DownloadHandler
    {
        readonly byte[] preallocatedBuffer;

        public DownloadHandlerScript(byte[] preallocatedBuffer)
        {
            this.preallocatedBuffer = preallocatedBuffer;
        }

        /// <summary>
        /// Returning false stops the download.
        /// </summary>
        protected virtual bool ReceiveData(byte[] data, int dataLength)
        {
            return true;
        }

        internal override void Receive(byte[] body)
        {
            for (int offset = 0; offset < body.Length; offset += preallocatedBuffer.Length)
            {
                int length = Math.Min(preallocatedBuffer.Length, body.Length - offset);
                Array.Copy(body, offset, preallocatedBuffer, 0, length);
                // Returning false here only stops the remaining chunks, because the body was
                // already fetched; Unity aborts the transfer.
                if (!ReceiveData(preallocatedBuffer, length))
                    return;
            }
        }
    }
}

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        readonly UnityWebRequest request;
        readonly AsyncOperation operation;

        public WWW(string url)
        {
            request = new UnityWebRequest(url);
            request.downloadHandler = new DownloadHandlerBuffer();
            operation = request.SendWebRequest();
        }

        public bool isDone
        {
            get { return operation.isDone; }
        }

        public string error
        {
            get { return request.error; }
        }

        public string text
        {
            get { return request.downloadHandler.text; }
        }

        public void Dispose()
        {
            request.Dispose();
        }
    }
}
