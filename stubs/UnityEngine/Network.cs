// Stand-in for the engine: WWW (HTTP GET) and Ping, both real and non-blocking.
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task _task;

        public WWW(string url)
        {
            _task = Get(url);
        }

        public bool isDone { get { return _task.IsCompleted; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        // null on success; the message on failure or a non-2xx status such as "404 Not Found".
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        async Task Get(string url)
        {
            try
            {
                using (HttpResponseMessage r = await client.GetAsync(url).ConfigureAwait(false))
                {
                    bytes = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!r.IsSuccessStatusCode)
                    {
                        error = (int)r.StatusCode + " " + r.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }
    }

    public sealed class Ping
    {
        volatile int _time = -1;

        public Ping(string address)
        {
            Send(address);
        }

        // Done only once answered, as in the engine; an unanswered ping never completes.
        public bool isDone { get { return _time >= 0; } }

        async void Send(string address)
        {
            try
            {
                using (var p = new System.Net.NetworkInformation.Ping())
                {
                    PingReply r = await p.SendPingAsync(address).ConfigureAwait(false);
                    if (r.Status == IPStatus.Success)
                    {
                        _time = (int)r.RoundtripTime;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
