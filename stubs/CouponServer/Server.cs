// Stand-in for the game's coupon server: answers GET /redeem?code=CODE on loopback from a codes file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace CouponServer
{
    public class Server
    {
        class Coupon
        {
            public string payload;
            public DateTime? expiry;
            public int uses;
        }

        readonly Dictionary<string, Coupon> coupons = new Dictionary<string, Coupon>();
        readonly HttpListener listener = new HttpListener();

        public Server(int port, string codesFile)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            // Line: CODE PAYLOAD [EXPIRY yyyy-MM-dd|-] [USES]
            foreach (string line in File.ReadAllLines(codesFile))
            {
                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length < 2 || f[0].StartsWith("#"))
                {
                    continue;
                }
                coupons[f[0]] = new Coupon
                {
                    payload = f[1],
                    expiry = f.Length > 2 && f[2] != "-" ? DateTime.ParseExact(f[2], "yyyy-MM-dd", CultureInfo.InvariantCulture) : null,
                    uses = f.Length > 3 ? int.Parse(f[3]) : 1,
                };
            }
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            listener.Close();
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                HttpListenerRequest request = context.Request;
                HttpListenerResponse response = context.Response;
                if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/redeem")
                {
                    byte[] body = Encoding.UTF8.GetBytes(Redeem(request.QueryString["code"]));
                    response.ContentType = "text/xml";
                    response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    response.StatusCode = 404;
                }
                response.Close();
            }
        }

        string Redeem(string code)
        {
            var answer = new XElement("coupon");
            lock (coupons)
            {
                if (code == null || !coupons.TryGetValue(code, out Coupon c))
                {
                    answer.SetAttributeValue("result", "invalid");
                }
                else if (c.expiry < DateTime.Today)
                {
                    answer.SetAttributeValue("result", "expired");
                }
                else if (c.uses <= 0)
                {
                    answer.SetAttributeValue("result", "redeemed");
                }
                else
                {
                    c.uses--;
                    answer.SetAttributeValue("result", "ok");
                    answer.SetAttributeValue("payload", c.payload);
                }
            }
            return answer.ToString();
        }
    }
}
