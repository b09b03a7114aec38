// Stand-in for the browser engine behind FormLogin's WebBrowser: Mono's WebBrowser has no engine on
// Debian. It renders nothing. Navigation.Go fetches the address over HTTP once the message loop
// runs, follows redirects itself (so a redirect's #fragment survives), and raises LoadStarted,
// LoadCommited and LoadFinished for the address it lands on. Every other member does nothing.
using System;
using System.Net;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

#pragma warning disable 67 // events of the interface that this engine never raises

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser, INavigation
    {
        #region Navigation

        public void Go(string url)
        {
            // Navigate comes before the dialog's message loop starts; a timer waits for it.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 1;
            timer.Tick += delegate
            {
                timer.Dispose();
                Load(url);
            };
            timer.Start();
        }

        public void Go(string url, LoadFlags flags)
        {
            // The load flags are ignored.
            Go(url);
        }

        private void Load(string sURL)
        {
            // Redirects are followed by hand, at most ten hops; if the tenth answer still
            // redirects, the events name its target, which was never fetched.
            for (int nHops = 0; nHops < 10; nHops++)
            {
                HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(sURL);
                objRequest.AllowAutoRedirect = false;
                HttpWebResponse objResponse;
                try
                {
                    objResponse = (HttpWebResponse)objRequest.GetResponse();
                }
                catch (WebException ex)
                {
                    objResponse = (HttpWebResponse)ex.Response;
                    if (objResponse == null)
                        return;
                }
                using (objResponse)
                {
                    string sLocation = objResponse.Headers["Location"];
                    if ((int)objResponse.StatusCode / 100 != 3 || string.IsNullOrEmpty(sLocation))
                        break;
                    sURL = new Uri(new Uri(sURL), sLocation).ToString();
                }
            }

            if (LoadStarted != null) LoadStarted(this, new LoadStartedEventArgs(sURL, string.Empty));
            if (LoadCommited != null) LoadCommited(this, new LoadCommitedEventArgs(sURL));
            if (LoadFinished != null) LoadFinished(this, new LoadFinishedEventArgs(sURL));
        }

        public INavigation Navigation { get { return this; } }
        public bool CanGoBack { get { return false; } }
        public bool CanGoForward { get { return false; } }
        public int HistoryCount { get { return 0; } }
        public bool Back() { return false; }
        public bool Forward() { return false; }
        public void Home() { }
        public void Reload() { }
        public void Reload(ReloadOption option) { }
        public void Stop() { }
        public void Go(int index) { }
        public void Go(int index, bool relative) { }

        #endregion
        #region Engine

        public bool Load(IntPtr handle, int width, int height) { return true; }
        public void Shutdown() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }
        public void Render(byte[] data) { }
        public void Render(string html) { }
        public void Render(string html, string uri, string contentType) { }
        public void ExecuteScript(string script) { }
        public bool Initialized { get { return true; } }
        public IWindow Window { get { return null; } }
        /// <summary>
        /// The document is always null, so code that reads the loaded page's DOM gets nothing,
        /// where a real engine gives the page's document.
        /// </summary>
        public IDocument Document { get { return null; } }
        public bool Offline { get; set; }

        #endregion
        #region Events

        public event NodeEventHandler KeyDown, KeyPress, KeyUp;
        public event NodeEventHandler MouseClick, MouseDoubleClick, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseUp;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event ProgressChangedEventHandler ProgressChanged;
        public event LoadFinishedEventHandler LoadFinished;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;

        #endregion
    }
}
