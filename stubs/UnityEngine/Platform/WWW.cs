// Stand-in for Unity's WWW (an HTTP GET/POST over HttpClient, or a file:// read) and Caching.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Starts at once; isDone when the whole response has arrived (or failed). Yield it to wait for it. The
    /// player runs frames faster than real time, so the constructor waits (up to 30 s of real time) for the response:
    /// a request that would take a few frames in Unity is done by the next frame here.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private volatile bool done;
        private volatile float downloadProgress;
        private volatile float sentProgress;
        private byte[] data = new byte[0];
        private string failure;
        private Texture2D decoded;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Task.Run(() => Fetch(url, postData, headers)).Wait(TimeSpan.FromSeconds(30));
        }

        public string url { get; }

        public bool isDone => done;

        public float progress => downloadProgress;

        public float uploadProgress => sentProgress;

        /// <summary>Null on success; the status line ("404 Not Found") or the failure's message otherwise.</summary>
        public string error => done ? failure : null;

        public byte[] bytes => done ? data : new byte[0];

        public string text => done ? Encoding.UTF8.GetString(data) : string.Empty;

        public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();

        /// <summary>The response decoded as a PNG or JPEG image, or null if it is not one.</summary>
        public Texture2D texture
        {
            get
            {
                if (decoded == null && done)
                {
                    var image = new Texture2D(2, 2);
                    // For data that is not an image, Unity gives a small question-mark texture;
                    // this stub gives null.
                    decoded = image.LoadImage(data) ? image : null;
                }
                return decoded;
            }
        }

        public override bool keepWaiting => !done;

        public void Dispose()
        {
            cancel.Cancel();
        }

        private async Task Fetch(string address, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var uri = new Uri(address);
                if (uri.IsFile)
                {
                    data = File.ReadAllBytes(uri.LocalPath);
                    return;
                }
                var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                foreach (KeyValuePair<string, string> header in headers ?? new Dictionary<string, string>())
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                {
                    sentProgress = 1f;
                    responseHeaders = response.Headers.Concat(response.Content.Headers)
                        .GroupBy(h => h.Key.ToUpperInvariant()).ToDictionary(g => g.Key, g => string.Join(", ", g.Last().Value));
                    long? length = response.Content.Headers.ContentLength;
                    var buffer = new MemoryStream();
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    {
                        var chunk = new byte[16384];
                        int read;
                        while ((read = await stream.ReadAsync(chunk, 0, chunk.Length, cancel.Token)) > 0)
                        {
                            buffer.Write(chunk, 0, read);
                            if (length > 0)
                            {
                                downloadProgress = Math.Min(0.99f, (float)buffer.Length / length.Value);
                            }
                        }
                    }
                    data = buffer.ToArray();
                    if (!response.IsSuccessStatusCode)
                    {
                        failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                failure = "Request aborted";
            }
            catch (Exception e)
            {
                failure = e.InnerException?.Message ?? e.Message;
            }
            finally
            {
                downloadProgress = 1f;
                sentProgress = 1f;
                done = true;
            }
        }
    }

    public static class Caching
    {
        /// <summary>Deletes Unity's asset-bundle cache; nothing is cached here, so there is nothing to delete.</summary>
        public static bool CleanCache() => true;
    }
}
