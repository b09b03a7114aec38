using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Obvivia.ConnectorCommon;
using Obvivia.Interfaces.MediaExchange;

namespace Obvivia.FacebookCommunity.Tests
{
    /// <summary>
    /// Each test gets its own Facebook stand-in, a separate process on a free loopback port, the
    /// setting that points the connector at it, and a controller whose messages to the host are kept.
    /// </summary>
    public abstract class StandInTest : IDisposable
    {
        protected Process objFacebook;
        protected string sBaseURL;
        protected FacebookController objController;
        protected List<MediaMessage> lstMessages = new List<MediaMessage>();

        protected StandInTest()
        {
            Restart(3600);
        }

        /// <summary>
        /// Starts a new stand-in whose sign-in dialog issues tokens of the given lifetime.
        /// </summary>
        protected void Restart(int TokenLifetime)
        {
            if (objFacebook != null)
                Dispose();

            // The test runner holds pool threads; the connector's requests need some too
            ThreadPool.SetMinThreads(32, 32);
            System.Net.ServicePointManager.DefaultConnectionLimit = 32;

            // A free port is found by trying: the stand-in prints its address once it listens
            Random objRandom = new Random();
            int nPort = 0;
            for (int nTry = 0; objFacebook == null || objFacebook.HasExited; nTry++)
            {
                nPort = objRandom.Next(20000, 60000);
                ProcessStartInfo objStart = new ProcessStartInfo("mono", string.Format("FacebookStandIn.exe {0} {1}", nPort, TokenLifetime));
                objStart.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                objStart.UseShellExecute = false;
                objStart.RedirectStandardOutput = true;
                objFacebook = Process.Start(objStart);
                if (objFacebook.StandardOutput.ReadLine() == null && nTry == 5)
                    throw new Exception("The Facebook stand-in did not start");
                objFacebook.WaitForExit(100);
            }

            sBaseURL = string.Format("http://127.0.0.1:{0}/", nPort);
            Environment.SetEnvironmentVariable("FACEBOOK_BASE_URL", sBaseURL);
            Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", "webkit");

            objController = new FacebookController(false);
            objController.MessagePosted += delegate (MediaController Sender, MediaMessage Message) { lock (lstMessages) lstMessages.Add(Message); };
        }

        public void Dispose()
        {
            objFacebook.Kill();
            objFacebook.WaitForExit();
        }

        /// <summary>
        /// Signs in on a UI thread, as an operation does before it shows its forms.
        /// </summary>
        protected bool SignIn()
        {
            bool bResult = false;
            UI.Run(() => bResult = objController.VerifyLogin());
            return bResult;
        }

        /// <summary>
        /// Has the controller create the operation for an invoke request and runs it as the host does.
        /// </summary>
        protected MediaOperation Invoke(string InvokePoint, MediaStream[] Streams, params Func<bool>[] Steps)
        {
            MediaOperation objOperation = objController.CreateOperation(new InvokeRequestMessage(InvokePoint, Guid.NewGuid().ToString(), Streams));
            UI.Run(objOperation.Run, Steps);
            return objOperation;
        }
    }

    /// <summary>
    /// Runs WinForms code on the one STA UI thread of the test run (Mono's WinForms posts to the
    /// first UI thread it saw), and drives its dialogs from a timer on that thread: each step is
    /// tried on every tick until it returns true, then the next one.
    /// </summary>
    internal static class UI
    {
        private static Control ctlUI = Start();

        private static Control Start()
        {
            Control ctlResult = null;
            ManualResetEvent evtReady = new ManualResetEvent(false);
            Thread objThread = new Thread(delegate ()
            {
                ctlResult = new Control();
                ctlResult.CreateControl();
                evtReady.Set();
                Application.Run();
            });
            objThread.SetApartmentState(ApartmentState.STA);
            objThread.IsBackground = true;
            objThread.Start();
            evtReady.WaitOne();
            return ctlResult;
        }

        public static void Run(Action Body, params Func<bool>[] Steps)
        {
            Exception exError = null;
            int nStep = 0;
            ManualResetEvent evtDone = new ManualResetEvent(false);
            ctlUI.BeginInvoke((MethodInvoker)delegate
            {
                using (System.Windows.Forms.Timer objTimer = new System.Windows.Forms.Timer())
                {
                    objTimer.Interval = 100;
                    objTimer.Tick += delegate
                    {
                        try
                        {
                            if (nStep < Steps.Length && Steps[nStep]())
                                nStep++;
                        }
                        catch (Exception ex)
                        {
                            // A failed step closes every dialog, so the body returns
                            exError = ex;
                            nStep = Steps.Length;
                            foreach (Form objForm in Application.OpenForms.Cast<Form>().ToArray())
                                objForm.Close();
                        }
                    };
                    objTimer.Start();
                    try
                    {
                        Body();
                    }
                    catch (Exception ex)
                    {
                        exError = exError ?? ex;
                    }
                }
                evtDone.Set();
            });
            if (!evtDone.WaitOne(TimeSpan.FromSeconds(120)))
                throw new TimeoutException("The dialogs did not close");
            if (exError != null)
                throw new Exception("UI failed: " + exError.Message, exError);
            if (nStep < Steps.Length)
                throw new Exception(string.Format("The dialogs closed before step {0} of {1}", nStep + 1, Steps.Length));
        }

        /// <summary>
        /// A step that waits for an open form of type T and acts on it; Act returns false to be
        /// tried again on the next tick.
        /// </summary>
        public static Func<bool> On<T>(Func<T, bool> Act) where T : Form
        {
            return () =>
            {
                T objForm = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible);
                return objForm != null && Act(objForm);
            };
        }

        public static Func<bool> On<T>(Action<T> Act) where T : Form
        {
            return On<T>(f => { Act(f); return true; });
        }

        public static C Find<C>(Form Host, string Name) where C : Control
        {
            return (C)Host.Controls.Find(Name, true).Single();
        }

        /// <summary>
        /// Clicks once the step has returned, so a dialog that the click opens does not hold the
        /// timer.
        /// </summary>
        public static void Click(Form Host, string Name)
        {
            Host.BeginInvoke((MethodInvoker)Find<Button>(Host, Name).PerformClick);
        }

        /// <summary>
        /// Picks the first item of a display list that matches, as a click would.
        /// </summary>
        public static void Pick(Form Host, string List, Func<DisplayListItem, bool> Match)
        {
            DisplayList dlist = Find<DisplayList>(Host, List);
            dlist.SelectedItem = dlist.AllItems.First(Match);
        }

        public static void DoubleClick(Form Host, string List)
        {
            typeof(Control).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Find<DisplayList>(Host, List), new object[] { EventArgs.Empty });
        }

        public static string[] Names(Form Host, string List)
        {
            return Find<DisplayList>(Host, List).AllItems.Select(i => i is FacebookAlbumItem ? ((FacebookAlbumItem)i).Album.Name : ((FacebookPhotoItem)i).Photo.Name).ToArray();
        }
    }
}
