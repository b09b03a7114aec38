// Stand-in for the host program: Host.exe browse | upload FILE...
// It loads the connector as a host does, prints its names and invoke points, runs the invoke point
// named on the command line on this STA thread, then prints the results and what the connector
// posted to the host.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Obvivia.Interfaces.MediaExchange;

namespace Host
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            try
            {
                // Create the connector from its assembly, as a host does with a plug-in
                Assembly asmConnector = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Obvivia.FacebookCommunity.dll"));
                Type typController = asmConnector.GetTypes().First(t => typeof(MediaController).IsAssignableFrom(t) && !t.IsAbstract);
                using (MediaController objController = (MediaController)Activator.CreateInstance(typController))
                {
                    objController.MessagePosted += delegate (MediaController Sender, MediaMessage Message) { Console.WriteLine("message: " + Message); };

                    Console.WriteLine("{0} ({1}) by {2}, licence {3}", objController.ControllerName, objController.ShortName, objController.VendorNotice, objController.LicenseID);
                    foreach (MediaInvokePoint objPoint in objController.InvokePoints)
                    {
                        Console.WriteLine("invoke point {0}: {1} - {2} [{3}, {4}]", objPoint.ID, objPoint.Title, objPoint.Description, objPoint.SinkGroup, objPoint.Direction);
                    }

                    // browse gets photos from the connector; upload hands the files to it
                    bool bUpload = args.Length > 0 && args[0] == "upload";
                    InvokeStreamDirection nDirection = bUpload ? InvokeStreamDirection.ToController : InvokeStreamDirection.FromController;
                    MediaInvokePoint objInvoke = objController.InvokePoints.First(p => p.Direction == nDirection);
                    MediaStream[] aStreams = args.Skip(1).Select(f => new MediaStream(new Uri(Path.GetFullPath(f)), Path.GetFileNameWithoutExtension(f))).ToArray();

                    MediaOperation objOperation = objController.CreateOperation(new InvokeRequestMessage(objInvoke.ID, Guid.NewGuid().ToString(), aStreams));
                    objOperation.Run();

                    foreach (MediaStream objResult in objOperation.Results ?? new MediaStream[0])
                    {
                        Console.WriteLine("result: {0} \"{1}\"", objResult.Source, objResult.Name);
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex.Message);
                return 1;
            }
        }
    }
}
