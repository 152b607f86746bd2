// Stand-in for UnityEngine.WWW: a real HTTP GET run in the background (a file:// address reads the
// file at once); a coroutine that yields it resumes once isDone. Images are not decoded.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly Task request;
        private byte[] data;
        private string failure;

        public WWW(string url)
        {
            this.url = url;
            request = Fetch(url);
        }

        public string url { get; }

        public bool isDone
        {
            get { return request.IsCompleted; }
        }

        public string error
        {
            get { return isDone ? failure : null; }
        }

        public byte[] bytes
        {
            get { return isDone && data != null ? data : Array.Empty<byte>(); }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); }
        }

        public Texture2D texture
        {
            // While the request is still running, or once any data has arrived, each read gives a
            // new blank 8x8 texture. It gives null only after a failure that left no data, whereas
            // Unity's texture takes the downloaded image's width, height and pixels.
            get { return isDone && data == null ? null : new Texture2D(); }
        }

        private async Task Fetch(string address)
        {
            try
            {
                Uri uri = new Uri(address);
                if (uri.IsFile)
                {
                    data = File.ReadAllBytes(uri.LocalPath);
                    return;
                }
                using (HttpResponseMessage response = await client.GetAsync(uri))
                {
                    data = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
        }

        /// <summary>URL-encodes s as UTF-8 like the engine: a space becomes '+', reserved characters %xx.</summary>
        public static string EscapeURL(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                if (b == ' ')
                {
                    sb.Append('+');
                }
                else if (b < 32 || b > 126 || "@&;:<>=?\"'/\\!#%+$,{}|^[]`".IndexOf((char)b) >= 0)
                {
                    sb.Append('%').Append(b.ToString("x2"));
                }
                else
                {
                    sb.Append((char)b);
                }
            }
            return sb.ToString();
        }
    }
}
