// Stand-in for the game's coupon server: runs it until the process is stopped (Ctrl+C or kill).
using System;
using System.Threading;

namespace CouponServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8787;
            string codes = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--codes")
                {
                    codes = args[i + 1];
                }
            }
            if (codes == null)
            {
                Console.Error.WriteLine("usage: CouponServer [--port N] --codes FILE");
                Environment.Exit(2);
            }
            var server = new Server(port, codes);
            server.Start();
            Console.WriteLine("coupon server on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
