// Starts the Facebook stand-in: FacebookStandIn.exe PORT [DATA-FOLDER]
using System;
using System.IO;
using System.Threading;

namespace FacebookStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string sData = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "facebook-data");
            FacebookServer objServer = new FacebookServer(sData);
            objServer.Start(int.Parse(args[0]));
            Console.WriteLine("Facebook stand-in at " + objServer.BaseURL);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
