// Starts the Facebook stand-in: FacebookStandIn.exe PORT [TOKEN-LIFETIME-SECONDS]
using System;
using System.IO;
using System.Threading;

namespace FacebookStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            FacebookServer objServer = new FacebookServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "facebook-data"));
            if (args.Length > 1)
                objServer.TokenLifetime = int.Parse(args[1]);
            objServer.Start(int.Parse(args[0]));
            Console.WriteLine("Facebook stand-in at " + objServer.BaseURL);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
