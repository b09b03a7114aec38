/*
 * Unit tests for the helpers the connector relies on: the JSON parser and writer, FormInputBox,
 * image resizing and thumbnails, XmlHelper, InternetCache, SettingsContainer, MediaAsyncOperation,
 * DisplayList and FormUploadParallel. Tests that create forms or controls run their bodies through
 * UI.Run so they execute on the shared STA UI thread, and UI.On steps answer any modal dialogs.
 * Several tests compare MediaErrorLog.Errors.Length before and after a call, so a logged error
 * counts as an expected result; this only holds because tests do not run in parallel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Obvivia.ConnectorCommon;
using Obvivia.Interfaces.MediaExchange;
using Xunit;

namespace Obvivia.FacebookCommunity.Tests
{
    public class JsonTests
    {
        [Fact]
        public void ParsesEveryKindOfValueAndWritesItBack()
        {
            JSONObject obj = (JSONObject)JSONParser.Parse(" {\"s\":\"a\\\"\\\\\\/\\n\\u00e9\",\"n\":[-1.25e2,1.05,7],\"t\":TRUE,\"f\":false,\"z\":null,\"o\":{},\"e\":[]} ");
            Assert.Equal("a\"\\/\n\u00e9", obj.Values["s"].ToString());
            // -1.25e2 is -1.25 × 100 = -125.
            Assert.Equal(new[] { -125.0, 1.05, 7.0 }, ((JSONArray)obj.Values["n"]).Values.Select(v => ((JSONNumber)v).Value));
            Assert.True(((JSONBoolean)obj.Values["t"]).Value);
            Assert.False(((JSONBoolean)obj.Values["f"]).Value);
            Assert.Equal(JSONType.Null, obj.Values["z"].Type);
            Assert.Empty(((JSONObject)obj.Values["o"]).Values);
            Assert.Empty(((JSONArray)obj.Values["e"]).Values);

            JSONObject objOut = new JSONObject();
            objOut.Values.Add("s", obj.Values["s"]);
            objOut.Values.Add("n", obj.Values["n"]);
            Assert.Equal("{\"s\":\"a\\\"\\\\\\/\\n\\u00e9\",\"n\":[-125,1.05,7]}", objOut.ToJSON());
        }

        [Fact]
        public void RejectsMalformedDocuments()
        {
            // Each input breaks a single rule: an unclosed object, a non-string key, a missing
            // comma, an unknown escape, a bare word, a duplicate key, an exponent without digits,
            // an unterminated string, a minus followed by a non-digit, and a lone minus.
            foreach (string sBad in new[] { "{\"a\":1", "{1:2}", "[1 2]", "\"\\x\"", "nope", "{\"a\":1,\"a\":2}", "1e", "{\"a\":\"cut", "[-x]", "-" })
            {
                // Parsed apart, so that a parse that never ends fails the test
                Task<Exception> objParse = Task.Run(() => Record.Exception(() => JSONParser.Parse(sBad)));
                Assert.True(objParse.Wait(5000), sBad);
                // A parse that returns a value instead of throwing also fails.
                Assert.NotNull(objParse.Result);
            }
        }
    }

    public class InputBoxTests
    {
        [Fact]
        public void AsksForTextAndPasswordAndKeepsOkDisabledOnAnEmptyLine()
        {
            string sName = null, sPassword = "old", sCancelled = "kept";
            bool bPassword = false, bCancelled = true;
            // The three dialogs open one after another in one body; the later steps check the
            // title so that each acts only on its own dialog.
            UI.Run(() =>
                {
                    sName = FormInputBox.Show("Create album", "Name", "New Album", 32);
                    bPassword = FormInputBox.ShowPassword("Sign in", "Password", ref sPassword, 16);
                    bCancelled = FormInputBox.Show("Other", "Value", ref sCancelled, 16);
                },
                UI.On<FormInputBox>(f =>
                {
                    UI.Find<TextBox>(f, "txtInput").Text = string.Empty;
                    // OK is disabled while the line is empty, so an empty value can't be
                    // confirmed.
                    Assert.False(UI.Find<Button>(f, "cmdOK").Enabled);
                    UI.Find<TextBox>(f, "txtInput").Text = "Trip";
                    UI.Click(f, "cmdOK");
                }),
                UI.On<FormInputBox>(f =>
                {
                    if (f.Text != "Sign in") return false;
                    Assert.Equal('*', UI.Find<TextBox>(f, "txtInput").PasswordChar);
                    UI.Find<TextBox>(f, "txtInput").Text = "secret";
                    UI.Click(f, "cmdOK");
                    return true;
                }),
                UI.On<FormInputBox>(f =>
                {
                    if (f.Text != "Other") return false;
                    UI.Find<TextBox>(f, "txtInput").Text = "changed";
                    // Cancel makes Show return false and leaves the ref argument as it was passed,
                    // even though the text was edited.
                    UI.Click(f, "cmdCancel");
                    return true;
                }));

            Assert.Equal("Trip", sName);
            Assert.True(bPassword);
            Assert.Equal("secret", sPassword);
            Assert.False(bCancelled);
            Assert.Equal("kept", sCancelled);
        }
    }

    public class ImageTests
    {
        [Fact]
        public void ResizeAndThumbnailsKeepTheAspect()
        {
            using (Bitmap bmp = BitmapSupport.CreateColored(Color.Red, 400, 300))
            using (Bitmap bmpSmall = FilterResize.Resize(bmp, 200))
            {
                // Resizing 400×300 to width 200 keeps the aspect: height = 300 × 200 / 400 = 150.
                Assert.Equal(new Size(200, 150), bmpSmall.Size);
                Assert.Equal(Color.Red.ToArgb(), bmpSmall.GetPixel(100, 75).ToArgb());
                // A 200×100 image zoomed into 100×100 is scaled to 100×50 and centred: top = (100
                // − 50) / 2 = 25.
                Assert.Equal(new Rectangle(0, 25, 100, 50), DrawSupport.ZoomImage(BitmapSupport.CreateNew(200, 100), new Rectangle(0, 0, 100, 100), 0));
            }

            string sFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (Bitmap bmp = BitmapSupport.CreateColored(Color.Blue, 300, 400))
                bmp.Save(sFile);
            using (Bitmap bmpThumb = ImageMetadataSupport.GenerateThumbnail(sFile, 100))
                Assert.Equal(new Size(75, 100), bmpThumb.Size);
            File.Delete(sFile);

            // A file that is no image is logged and gives no thumbnail
            int nLogged = MediaErrorLog.Errors.Length;
            // sFile was deleted above, so GenerateThumbnail gets a missing file; it must return
            // null and log one error instead of throwing.
            Assert.Null(ImageMetadataSupport.GenerateThumbnail(sFile, 100));
            Assert.Equal(nLogged + 1, MediaErrorLog.Errors.Length);

            using (System.Drawing.Drawing2D.GraphicsPath pth = DrawSupport.RoundedRectangle(new RectangleF(0, 0, 100, 50), 10))
                Assert.Equal(new RectangleF(0, 0, 100, 50), pth.GetBounds());
        }
    }

    public class XmlAndFileTests
    {
        [Fact]
        public void XmlHelperReadsChildrenWithDefaults()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<r><s>text</s><b>TRUE</b><n>12</n><bad>yes</bad><s>second</s></r>");
            XmlElement xml = doc.DocumentElement;
            Assert.Equal("text", XmlHelper.Read(xml, "s", "none"));
            Assert.Equal("none", XmlHelper.Read(xml, "missing", "none"));
            // The default's type picks the conversion: "TRUE" parses as true regardless of case,
            // while "yes" is not a boolean and falls back to the default.
            Assert.True(XmlHelper.Read(xml, "b", false));
            Assert.True(XmlHelper.Read(xml, "bad", true));
            Assert.Equal(12, XmlHelper.Read(xml, "n", 0));
            // "text" is not an integer, so the default 5 comes back; the first of the two <s>
            // elements is the one read.
            Assert.Equal(5, XmlHelper.Read(xml, "s", 5));
            Assert.Equal(string.Empty, XmlHelper.GetChildText(xml, "missing"));
            Assert.Equal(new[] { "text", "second" }, XmlHelper.GetChildren(xml, "s").Select(x => x.InnerText));
        }

        [Fact]
        public void TempFolderIsRemovedWithItsContents()
        {
            string sDir;
            using (InternetCache objFolder = new InternetCache())
            {
                // The cached file for BlankURL lies inside the cache's own temporary folder, which
                // reveals that folder's path.
                sDir = Path.GetDirectoryName(objFolder.Find(InternetCache.BlankURL).Filename);
                Directory.CreateDirectory(Path.Combine(sDir, "sub"));
                File.WriteAllText(Path.Combine(sDir, "sub", "a.txt"), "a");
                // A read-only file in a subfolder must not stop Dispose from removing the whole
                // folder.
                File.SetAttributes(Path.Combine(sDir, "sub", "a.txt"), FileAttributes.ReadOnly);
            }
            Assert.False(Directory.Exists(sDir));
        }

        [Fact]
        public void ShowPageFailureGoesToTheErrorLog()
        {
            int nLogged = MediaErrorLog.Errors.Length;
            // The step returns false until a form appears, then closes it so that ShowPage can
            // return.
            UI.Run(() => WebSupport.ShowPage("/nonexistent/page.html"),
                () =>
                {
                    Form objBox = Application.OpenForms.Cast<Form>().LastOrDefault();
                    if (objBox == null) return false;
                    objBox.Close();
                    return true;
                });
            // A page that doesn't exist must add exactly one log entry.
            Assert.Equal(nLogged + 1, MediaErrorLog.Errors.Length);
        }
    }

    public class RuleTests
    {
        [Fact]
        public void SettingsWithDuplicateKeyKeepThePairsBeforeIt()
        {
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                // The raw form is a count followed by each key and its value as BinaryWriter
                // strings; the count of 3 covers the three pairs, and the third repeats key "a".
                bw.Write(3);
                foreach (string s in new[] { "a", "1", "b", "2", "a", "3" })
                    bw.Write(s);
            }
            SettingsContainer objSettings = new SettingsContainer();
            objSettings.Load(Convert.ToBase64String(ms.ToArray()));
            // Loading stops at the repeated key, so a keeps its first value 1 and b keeps 2.
            Assert.Equal("1", objSettings.GetValue("a"));
            Assert.Equal("2", objSettings.GetValue("b"));
            objSettings.SetValue("a", "4");
            Assert.Equal("4", objSettings.GetValue("a"));
            // A missing key reads as an empty string, not null.
            Assert.Equal(string.Empty, objSettings.GetValue("missing"));
        }

        /// <summary>
        /// Blocks DoOperation until evtRelease is set and records the worker thread, so the test
        /// decides when the work ends and can join that thread.
        /// </summary>
        private class WaitingOperation : MediaAsyncOperation
        {
            public ManualResetEvent evtRelease = new ManualResetEvent(false);
            public Thread objWorker;
            public Exception exFailure;
            protected override void DoOperation()
            {
                objWorker = Thread.CurrentThread;
                evtRelease.WaitOne();
                if (exFailure != null)
                    throw exFailure;
            }
        }

        [Fact]
        public void AsyncOperationRunsOnceAndOnlyTheFirstWayOutCounts()
        {
            WaitingOperation op = new WaitingOperation();
            op.Start();
            Assert.Equal(MediaAsyncOperation.State.Running, op.CurrentState);
            // A second Start while running throws.
            Assert.Throws<Exception>(() => op.Start());

            // Percent is clamped to 0..1: 1.3 reads back as 1 and -0.2 as 0.
            op.Percent = 1.3f;
            Assert.Equal(1, op.Percent);
            op.Percent = -0.2f;
            Assert.Equal(0, op.Percent);

            // Complete comes first, so releasing the worker, a late Abort and Cancel must all
            // leave the state at Complete.
            op.Complete();
            op.evtRelease.Set();
            op.Abort(new Exception("late"));
            op.Cancel();
            Assert.Equal(MediaAsyncOperation.State.Complete, op.CurrentState);

            // Cancel before the start wins
            WaitingOperation opCancelled = new WaitingOperation();
            opCancelled.Cancel();
            Assert.Equal(MediaAsyncOperation.State.Canceled, opCancelled.CurrentState);
            Assert.True(opCancelled.CancelRequested);

            // A worker that fails aborts itself and ends at once, without waiting on itself
            WaitingOperation opFailed = new WaitingOperation();
            opFailed.exFailure = new Exception("failed");
            opFailed.Start();
            opFailed.evtRelease.Set();
            // objWorker is set by the worker itself, so the test waits for it before joining; a
            // Join that returns shows the failure path did not wait on its own thread.
            SpinWait.SpinUntil(() => opFailed.objWorker != null, 5000);
            Assert.True(opFailed.objWorker.Join(5000));
            Assert.Equal(MediaAsyncOperation.State.Aborted, opFailed.CurrentState);
        }

        [Fact]
        public void InternetCacheKeepsOneEntryPerAddress()
        {
            UI.Run(() =>
            {
              using (InternetCache objCache = new InternetCache())
              {
                Assert.True(objCache.Find(InternetCache.BlankURL).IsAvailable);
                // BlankURL is served from the cache itself, and its image is 160×160.
                Assert.Equal(new Size(160, 160), objCache.DownloadImage(InternetCache.BlankURL, 1).Size);

                // Nothing listens on port 9 here: the download fails and gives nothing
                InternetCache.CacheEntry objEntry = objCache.Find("http://127.0.0.1:9/missing.png");
                // The same address gives the same entry object, which is the one-entry-per-address
                // rule.
                Assert.Same(objEntry, objCache.Find("http://127.0.0.1:9/missing.png"));
                Assert.Null(objCache.DownloadData("http://127.0.0.1:9/missing.png", 10));
                Assert.Null(objCache.DownloadImage("http://127.0.0.1:9/missing.png", 10));

                // With eight downloads under way, a ninth waits its turn and still gets its data
                string sFile = Path.GetTempFileName();
                File.WriteAllBytes(sFile, new byte[] { 1, 2, 3 });
                for (int n = 0; n < 8; n++)
                    objCache.Find("http://127.0.0.1:9/" + n + ".png");
                // The file is reached through a file URI, so its download can succeed while the
                // eight downloads queued above stay stuck.
                Assert.Equal(new byte[] { 1, 2, 3 }, objCache.DownloadData(new Uri(sFile).ToString(), 10));
                File.Delete(sFile);
              }
            });
        }

        /// <summary>
        /// DisplayListItem needs no members for selection tests, so an empty subclass is enough.
        /// </summary>
        private class Item : DisplayListItem
        {
        }

        [Fact]
        public void DisplayListSelectionFollowsItsMode()
        {
            UI.Run(() =>
            {
            using (DisplayList dlist = new DisplayList())
            {
                Item a = new Item(), b = new Item(), c = new Item();
                int nChanged = 0;
                dlist.SelectionChanged += delegate { nChanged++; };
                dlist.AddItem(a);
                dlist.AddItem(b, true);
                dlist.AddItem(b);
                // Adding b a second time is ignored, so the list holds two items and the selection
                // raised a single change event.
                Assert.Equal(2, dlist.AllItems.Length);
                Assert.Same(b, dlist.SelectedItem);
                Assert.Equal(1, nChanged);

                // A plain pick in Multi mode leaves only that item selected
                dlist.AddItem(c, true);
                Assert.Equal(new DisplayListItem[] { c }, dlist.SelectedItems);

                a.Selected = true;
                // Switching to Single mode clears the whole selection, including an item selected
                // directly through its Selected property.
                dlist.SelectionMode = DisplayList.SelectMode.Single;
                Assert.Empty(dlist.SelectedItems);

                dlist.SelectedItem = a;
                Assert.Equal(new DisplayListItem[] { a }, dlist.SelectedItems);
                dlist.SelectedItem = null;
                Assert.Null(dlist.SelectedItem);

                dlist.SelectionMode = DisplayList.SelectMode.None;
                // In None mode, the request to select the new item is ignored.
                dlist.AddItem(new Item(), true);
                Assert.Empty(dlist.SelectedItems);
            }
            });
        }

        /// <summary>
        /// The static counters are shared by all instances: nRunning counts operations inside
        /// DoOperation, and nMost records the highest count seen.
        /// </summary>
        private class CountingOperation : MediaAsyncOperation
        {
            public static int nRunning, nMost;
            protected override void DoOperation()
            {
                int n = Interlocked.Increment(ref nRunning);
                nMost = Math.Max(nMost, n);
                // The long sleep makes the operations overlap for long enough that the peak shows
                // how many the dialog runs at once.
                Thread.Sleep(1200);
                Interlocked.Decrement(ref nRunning);
            }
        }

        [Fact]
        public void ProgressDialogRunsTwoAtOnceAndClosesWhenAllAreDone()
        {
            CountingOperation[] aOps = { new CountingOperation(), new CountingOperation(), new CountingOperation() };
            UI.Run(() =>
            {
                using (FormUploadParallel frm = new FormUploadParallel())
                    frm.ShowOperations("Uploading", aOps);
            });
            // Three operations with a peak of 2 show the dialog runs two at a time, and it returns
            // only after all three are Complete.
            Assert.Equal(2, CountingOperation.nMost);
            Assert.All(aOps, op => Assert.Equal(MediaAsyncOperation.State.Complete, op.CurrentState));
        }
    }
}
