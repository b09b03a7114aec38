/*
 * Keeps downloaded URL contents as files in a temporary folder, with one CacheEntry per URL. Find
 * creates an entry on the first request for a URL, queues it, and starts at most eight WebClient
 * downloads at once. Each completion frees a slot and starts the next queued entry. DownloadData
 * and DownloadImage block, pumping UI messages, until the entry finishes or times out, and then
 * read the file back. Add seeds entries from in-memory bitmaps without any network use. A single
 * static lock guards the dictionary, the queue and the active list for all instances.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace Obvivia.ConnectorCommon
{
    /// <summary>
    /// Provides low-level support for caching working data from the Internet
    /// </summary>
    public class InternetCache : TempFolder
    {
        #region Lifetime and Properties

        /// <summary>
        /// The lock is static, so every InternetCache instance and every CacheEntry shares it.
        /// Monitor locks are reentrant, so Request can take it again when called from StartRequests
        /// inside Find.
        /// </summary>
        public static object ThreadingLock = new object();
        public static string BlankURL
        {
            get
            {
                return "about:blank";
            }
        }


        public InternetCache()
        {
            // The blank page address is pre-seeded with a white 160x160 image, so
            // DownloadImage(BlankURL) returns that image without a download.
            using (Bitmap bmp = BitmapSupport.CreateColored(Color.White, 160, 160))
            {
                Add(BlankURL, bmp);
            }
        }

        /// <summary>
        /// Maps each URL to its single entry. Entries are never removed, so a failed or timed-out
        /// URL keeps returning the same entry in Error for the life of this cache.
        /// </summary>
        private Dictionary<string, CacheEntry> lstFiles = new Dictionary<string, CacheEntry>();
        /// <summary>
        /// Entries created by Find that are waiting for a free download slot.
        /// </summary>
        private Queue<CacheEntry> queuePending = new Queue<CacheEntry>();
        /// <summary>
        /// Entries whose download has started and not yet completed. Its count is kept at or below
        /// nMaxPendingRequests.
        /// </summary>
        private List<CacheEntry> lstRequested = new List<CacheEntry>();
        private int nMaxPendingRequests = 8;
        #endregion
        #region Retrieve a cache entry

        /// <summary>
        /// Creates the entry and queues its download if the URL is new. Wait throws on timeout.
        /// GetData returns null unless the entry ended in Available.
        /// </summary>
        public byte[] DownloadData(string URL, int WaitSeconds)
        {
            CacheEntry ce = this.Find(URL);
            ce.Wait(WaitSeconds);
            return ce.GetData();
        }

        public Bitmap DownloadImage(string URL, int WaitSeconds)
        {
            // Fetch and decode jpg/png from the url; the stream stays open for the bitmap's
            // lifetime, as GDI+ requires.
            try
            {
                // If DownloadData returns null or throws, the MemoryStream constructor or
                // FromStream fails, and the catch turns that into a null result.
                return (Bitmap)Bitmap.FromStream(new MemoryStream(DownloadData(URL, WaitSeconds)));
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                return null;
            }

            
        }
        #endregion
        #region Threading

        /// <summary>
        /// Called from HandleDownloadDataCompleted while the shared lock is held. Removing the
        /// entry before starting more requests frees its slot for the next queued entry.
        /// </summary>
        private void CompleteRequest(CacheEntry Target)
        {
            lstRequested.Remove(Target);
            StartRequests();
        }

        private void StartRequests()
        {
            // For example, ten new URLs start eight downloads and leave two queued. Each
            // completion then starts one more.
            while ((lstRequested.Count < nMaxPendingRequests) && (queuePending.Count > 0))
            {
                CacheEntry ce = queuePending.Dequeue();
                // An entry that is not Pending or fails to start is dropped from the queue and is
                // not re-queued. Its state then decides what Wait and GetData see.
                if (ce.Request())
                {
                    lstRequested.Add(ce);
                }
            }
        }
        #endregion
        #region Managing cache entries

        public CacheEntry Find(string URL)
        {
            lock (ThreadingLock)
            {
                // A URL already known, whether downloading, finished, failed or seeded by Add,
                // returns its existing entry, so each URL is downloaded at most once per cache.
                if (lstFiles.ContainsKey(URL))
                {
                    return lstFiles[URL];
                }

                CacheEntry result = new CacheEntry(this, URL);
                lstFiles.Add(URL, result);
                queuePending.Enqueue(result);

                StartRequests();

                return result;
            }
        }

        public void Add(string URL, Bitmap Target)
        {
            lock (ThreadingLock)
            {
                // A duplicate URL is ignored, so the first image or download for a URL wins.
                if (lstFiles.ContainsKey(URL))
                {
                    return;
                }
            
                CacheEntry ce = new CacheEntry(this, URL);
                lstFiles.Add(URL, ce);
                ce.SetImage(Target);
            }
        }
        #endregion
        #region Tracking information

        /// <summary>
        /// Tracks one URL through Pending, Downloading and then Available or Error. Only Available
        /// entries have data on disk to read.
        /// </summary>
        public class CacheEntry
        {
            #region Lifetime

            private enum EntryState
            {
                Pending,
                Downloading,
                Available,
                Error
            }

            public string URL;
            public string Filename;
            private InternetCache host;
            private EntryState nState = EntryState.Pending;

            private WebClient webClient;
            private Exception exError;

            public CacheEntry(InternetCache Host, string TargetURL)
            {
                this.host = Host;
                this.URL = TargetURL;
                // A new GUID for each entry gives a unique file name in the host's folder,
                // independent of the URL's text.
                this.Filename = System.IO.Path.Combine(Host.sDir, Guid.NewGuid().ToString() + ".dat");
            }

            #endregion
            #region Threaded network operations

            /// <summary>
            /// Returns true only when an asynchronous download was started. A bad URI or any other
            /// start failure leaves the entry in Error with the exception stored.
            /// </summary>
            public bool Request()
            {
                try
                {
                    if (nState != EntryState.Pending)
                    {
                        return false;
                    }

                    lock (InternetCache.ThreadingLock)
                    {
                        webClient = new WebClient();
                        webClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(HandleDownloadDataCompleted);
                        nState = EntryState.Downloading;
                        // The state is set to Downloading before the call starts, so Wait keeps
                        // waiting even if the completion is raised quickly.
                        webClient.DownloadDataAsync(new Uri(URL));
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    webClient = (WebClient)GCSupport.SafeDispose(webClient);
                    exError = ex;
                    nState = EntryState.Error;
                    return false;
                }
            }

            public void Wait(int Seconds)
            {
                // Wait for something to happen, including the start of an entry still Pending in
                // the queue
                DateTime dtStop = DateTime.Now.AddSeconds(Seconds);
                // Pending also counts as unfinished, because a queued entry starts only when
                // another download completes.
                while (this.nState == EntryState.Downloading || this.nState == EntryState.Pending)
                {
                    if (DateTime.Now > dtStop)
                    {
                        // On timeout the entry stays in Error permanently, so a retry must use a
                        // new cache. A Pending entry has no client yet.
                        if (webClient != null)
                            webClient.CancelAsync();
                        nState = EntryState.Error;
                        exError = new TimeoutException();
                        throw new Exception("Download timed out");
                    }
                    else
                    {
                        // Application.DoEvents processes messages on the waiting thread, including
                        // a completion callback posted to it. Without it, a wait on the UI thread
                        // could not see the download finish.
                        Application.DoEvents();
                    }
                }

                return;

            }

            /// <summary>
            /// Runs under the shared lock, so the dictionary, the queue and the active list are not
            /// changed concurrently by Find or Add.
            /// </summary>
            private void HandleDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
            {
                lock (ThreadingLock)
                {
                    try
                    {
                        // A failed or cancelled download, including one cancelled by a timeout in
                        // Wait, ends in Error with no file written.
                        if ((e.Error != null) || e.Cancelled)
                        {
                            nState = EntryState.Error;
                        }
                        else
                        {
                            File.WriteAllBytes(Filename, e.Result);
                            nState = EntryState.Available;
                        }

                        // Freeing the slot may start queued downloads before the Complete event is
                        // raised for this entry.
                        host.CompleteRequest(this);
                        webClient = (WebClient)GCSupport.SafeDispose(webClient);
                        SignalComplete();
                    }
                    catch (Exception ex)
                    {
                        exError = ex;
                        nState = EntryState.Error;
                        // The slot is freed on a failure too, so queued downloads still start.
                        host.CompleteRequest(this);
                    }
                }
            }

            // Event:  Request is now complete
            private System.EventHandler completeHandler;
            /// <summary>
            /// Handler exceptions are swallowed so that a faulty subscriber cannot stop the
            /// completion path.
            /// </summary>
            public void SignalComplete()
            {
                try
                {
                    if (completeHandler != null)
                    {
                        completeHandler(this, EventArgs.Empty);
                    }
                }
                catch
                {
                }
            }

            public event EventHandler Complete
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                add
                {
                    completeHandler += value;
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                remove
                {
                    completeHandler -= value;
                }
            }

            #endregion

            /// <summary>
            /// True for Pending entries as well: only an active download counts as incomplete.
            /// </summary>
            public bool IsComplete
            {
                get
                {
                    return nState != EntryState.Downloading;
                }
            }

            public bool IsAvailable
            {
                get
                {
                    return nState == EntryState.Available;
                }
            }

            public byte[] GetData()
            {
                try
                {
                    // Pending, Downloading and Error entries all return null, so callers cannot
                    // tell a failure from data that is not ready yet.
                    if (nState != EntryState.Available)
                    {
                        return null;
                    }

                    return File.ReadAllBytes(Filename);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    return null;
                }
            }

            /// <summary>
            /// The image is saved as PNG in the entry's file, so later reads return PNG bytes
            /// whatever the source format was.
            /// </summary>
            public void SetImage(Image Target)
            {
                try
                {
                    Target.Save(Filename, ImageFormat.Png);
                    nState = EntryState.Available;
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    exError = ex;
                    nState = EntryState.Error;
                }
            }
        }

        #endregion    
    }
}
