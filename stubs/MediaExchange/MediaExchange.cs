// Stand-in for Obvivia.Interfaces.MediaExchange, the host program's interface assembly, which no
// registry serves. It holds only the members that the connector and the stand-in host call.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Obvivia.Interfaces.MediaExchange
{
    #region Invoke points

    public enum MediaInvokeGroup { Share, DocumentControl }

    public enum InvokeStreamDirection { FromController, ToController }

    /// <summary>
    /// One way for the host to call a connector, listed by MediaController.InvokePoints.
    /// </summary>
    public class MediaInvokePoint
    {
        private string sID;
        private Bitmap bmpIcon = null;

        public MediaInvokePoint(string ID)
        {
            this.sID = ID;
        }

        public string ID { get { return sID; } }
        public string Title = string.Empty;
        public string Description = string.Empty;
        public MediaInvokeGroup SinkGroup;
        public InvokeStreamDirection Direction;

        public Bitmap Icon { get { return bmpIcon; } }

        public void SetIcon(Bitmap Target)
        {
            bmpIcon = Target;
        }
    }

    /// <summary>
    /// What the host asks of a connector: the invoke point, a new operation id and, for points
    /// that go to the controller, the host's streams.
    /// </summary>
    public class InvokeRequestMessage
    {
        public InvokeRequestMessage(string TargetInvokePoint, string TargetOperationID, MediaStream[] TargetStreams)
        {
            InvokePoint = TargetInvokePoint;
            OperationID = TargetOperationID;
            Streams = TargetStreams;
        }

        public string InvokePoint;
        public string OperationID;
        public MediaStream[] Streams;
    }

    #endregion
    #region Streams

    /// <summary>
    /// A photo passed between host and connector: its source address and its name.
    /// </summary>
    public class MediaStream
    {
        private Uri uriSource;
        private string sName;

        public MediaStream(Uri Source, string Name)
        {
            this.uriSource = Source;
            this.sName = Name;
        }

        public Uri Source { get { return uriSource; } }
        public string Name { get { return sName; } }

        /// <summary>
        /// The caption is the name the stream was given.
        /// </summary>
        public string Caption { get { return sName; } }

        /// <summary>
        /// The last part of the source path, or the name when the path has none.
        /// </summary>
        public string Filename
        {
            get
            {
                string sFile = Path.GetFileName(uriSource.LocalPath);
                return string.IsNullOrEmpty(sFile) ? sName : sFile;
            }
        }

        public string ContentType
        {
            get
            {
                switch (Path.GetExtension(Filename).ToLowerInvariant())
                {
                    case ".jpg":
                    case ".jpeg":
                        return "image/jpeg";
                    case ".png":
                        return "image/png";
                    case ".gif":
                        return "image/gif";
                    default:
                        return "application/octet-stream";
                }
            }
        }
    }

    #endregion
    #region Messages and errors

    /// <summary>
    /// Base of everything a connector posts to the host.
    /// </summary>
    public abstract class MediaMessage
    {
    }

    /// <summary>
    /// An error for the host's log; ShowUser asks the host to tell the user as well.
    /// </summary>
    public class LogErrorMessage : MediaMessage
    {
        public LogErrorMessage(Exception ex, bool ShowUser)
        {
            this.Error = ex;
            this.ShowUser = ShowUser;
        }

        public Exception Error;
        public bool ShowUser;

        public override string ToString()
        {
            return "error: " + Error.Message;
        }
    }

    /// <summary>
    /// The host's error log. Log records an error; Show records it and shows it to the user.
    /// </summary>
    public static class MediaErrorLog
    {
        private static List<Exception> lstErrors = new List<Exception>();

        public static Exception[] Errors
        {
            get { lock (lstErrors) { return lstErrors.ToArray(); } }
        }

        public static void Log(Exception ex)
        {
            lock (lstErrors)
            {
                lstErrors.Add(ex);
            }
            Console.Error.WriteLine("logged: " + ex.Message);
        }

        public static void Show(Exception ex)
        {
            Log(ex);
            MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    #endregion
    #region Controller and operations

    public delegate void MediaMessageHandler(MediaController Sender, MediaMessage Message);

    /// <summary>
    /// Base of every connector. The host creates it, reads its names and invoke points, and has
    /// it create an operation for each invoke request.
    /// </summary>
    public abstract class MediaController : IDisposable
    {
        /// <summary>
        /// The host listens here for what the connector posts.
        /// </summary>
        public event MediaMessageHandler MessagePosted;

        public abstract string ControllerName { get; }
        public abstract string ShortName { get; }
        public abstract string LicenseID { get; }
        protected abstract string LicenseSecret { get; }
        public abstract string VendorNotice { get; }
        public abstract string Settings { get; set; }
        public abstract MediaInvokePoint[] InvokePoints { get; }

        protected abstract MediaOperation CreateInvokeHandler(InvokeRequestMessage Message);

        /// <summary>
        /// Called by the host for each invoke request.
        /// </summary>
        public MediaOperation CreateOperation(InvokeRequestMessage Message)
        {
            return CreateInvokeHandler(Message);
        }

        public void PostMessageToHost(MediaMessage Message)
        {
            MediaMessageHandler handler = MessagePosted;
            if (handler != null)
            {
                handler(this, Message);
            }
        }

        public void PostMessageToHost(Exception ex, bool ShowUser)
        {
            PostMessageToHost(new LogErrorMessage(ex, ShowUser));
        }

        /// <summary>
        /// Returns the bytes of the stream's source: a file, or an address on the web.
        /// </summary>
        public byte[] RequestStream(MediaStream Target)
        {
            if (Target.Source.IsFile)
            {
                return File.ReadAllBytes(Target.Source.LocalPath);
            }

            using (WebClient objClient = new WebClient())
            {
                return objClient.DownloadData(Target.Source);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// One invoked operation. The host runs it on its STA UI thread, may cancel it or bring it
    /// forward from another thread, and then reads its results.
    /// </summary>
    public abstract class MediaOperation
    {
        protected MediaController controller;
        protected MediaStream[] lstResults = null;
        private string sID;

        public MediaOperation(MediaController Host, string ID)
        {
            this.controller = Host;
            this.sID = ID;
        }

        public string ID { get { return sID; } }

        public MediaStream[] Results { get { return lstResults; } }

        protected abstract void DoWork();
        protected abstract void OnCancel();
        public abstract void Show();

        /// <summary>
        /// Runs the operation to its end on the calling thread.
        /// </summary>
        public void Run()
        {
            DoWork();
        }

        public void Cancel()
        {
            OnCancel();
        }

        /// <summary>
        /// Brings the form to the front on its own thread; a null or unshown form is passed over.
        /// </summary>
        protected void HelperShowForm(Form Target)
        {
            HelperInvoke(Target, delegate { Target.BringToFront(); Target.Activate(); });
        }

        protected void HelperCloseForm(Form Target)
        {
            HelperInvoke(Target, delegate { Target.Close(); });
        }

        private static void HelperInvoke(Form Target, MethodInvoker Action)
        {
            if (Target == null || !Target.IsHandleCreated)
            {
                return;
            }

            if (Target.InvokeRequired)
            {
                Target.BeginInvoke(Action);
            }
            else
            {
                Action();
            }
        }
    }

    #endregion
}
