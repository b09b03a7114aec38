/*
 * Exercises the Facebook connector end to end against the separate Facebook process that
 * StandInTest starts for each test. It covers sign-in and session reuse, Graph objects and URL
 * building, multipart uploads, and the browse and upload operations driven through their dialogs.
 * Each test inherits a process, a FacebookController and lstMessages, which collects what the
 * controller posts to the host. Restart swaps in a new process and controller mid-test but keeps
 * lstMessages, which is how tests simulate expired tokens or a Facebook that goes away. Dialog
 * steps run in order, each waiting for its form to be visible, so their order must match the order
 * the operation opens forms.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Obvivia.ConnectorCommon;
using Obvivia.Interfaces.MediaExchange;
using Xunit;

namespace Obvivia.FacebookCommunity.Tests
{
    /// <summary>
    /// Covers FacebookController.VerifyLogin through SignIn: a first sign-in, reuse of an active
    /// session, a second sign-in after expiry, a refused sign-in, and a failure after the token has
    /// been issued.
    /// </summary>
    public class SignInTests : StandInTest
    {
        [Fact]
        public void VerifyLoginSignsInOnceAndLoadsTheUser()
        {
            Assert.True(SignIn());
            // The name fields are read from the session's user, so these asserts prove the user
            // was loaded, not only that a token was obtained.
            Assert.Equal("Ann Example", objController.Session.CurrentUser.Name);
            Assert.Equal("Ann", objController.Session.CurrentUser.FirstName);
            Assert.Equal("Example", objController.Session.CurrentUser.LastName);
            InternetCache objCache = objController.Session.Cache;

            // The active session is reused: no new sign-in rebuilds the cache
            Assert.True(SignIn());
            // Reference equality is what tells reuse apart from a second sign-in that happens to
            // load the same user into a new cache.
            Assert.Same(objCache, objController.Session.Cache);
        }

        [Fact]
        public void ExpiredSessionSignsInAgain()
        {
            // Tokens issued after Restart(1) have a lifetime of 1, which the 1100 ms sleep below
            // outlasts, so IsActive turns false with no call to the server.
            Restart(1);
            Assert.True(SignIn());
            InternetCache objCache = objController.Session.Cache;
            Thread.Sleep(1100);
            Assert.False(objController.Session.IsActive);
            Assert.True(SignIn());
            // A different cache object shows that the second SignIn ran a full new sign-in instead
            // of reusing the expired session.
            Assert.NotSame(objCache, objController.Session.Cache);
        }

        [Fact]
        public void RefusedSignInReturnsFalse()
        {
            // With ApplicationID emptied, VerifyLogin must return false rather than throw; a throw
            // would surface through UI.Run and fail the test.
            objController.Session.ApplicationID = string.Empty;
            Assert.False(SignIn());
            Assert.False(objController.Session.IsActive);
        }

        [Fact]
        public void FailureAfterTheTokenIsLoggedToTheHostAndLogsOut()
        {
            // The token has expired by the time the Graph is asked for the user
            Restart(-1);
            // A negative lifetime gives a token that is already expired when the user is
            // requested, so the sign-in must fail after the token step.
            Assert.False(SignIn());
            Assert.False(objController.Session.IsActive);
            Assert.Null(objController.Session.Cache);
            // Single fails on zero or on several messages, so exactly one LogErrorMessage must
            // reach the host, and the session must also drop its cache.
            LogErrorMessage objMessage = Assert.IsType<LogErrorMessage>(lstMessages.Single());
            Assert.Contains("OAuthException", objMessage.Error.Message);
        }
    }

    /// <summary>
    /// Covers lazy field loading on Graph objects, URL building with the access token, and the
    /// progress and cancel behaviour of MultiPartFormRequest.
    /// </summary>
    public class GraphTests : StandInTest
    {
        [Fact]
        public void ObjectsLoadMissingFieldsOnceAndStayInErrorAfterAFailure()
        {
            Assert.True(SignIn());
            FacebookSession objSession = objController.Session;
            FacebookUser[] aFriends = objSession.CurrentUser.GetFriends();
            Assert.Equal("Ben Friend", aFriends[0].Name);
            Assert.Equal("Ben", aFriends[0].FirstName);

            // Facebook goes away: what is loaded stays readable, what is not fails once
            Restart(3600);
            // Locale was never read before the restart killed the server, so this read can only
            // succeed if the earlier FirstName read fetched all missing fields together.
            Assert.Equal("en_GB", aFriends[0].Locale);
            Assert.Equal("Ann", objSession.CurrentUser.FirstName);
            // GetString is non-public, so reflection reads a key the loaded user does not have; it
            // must give an empty string without throwing, even though the server is gone.
            Assert.Equal(string.Empty, typeof(FacebookBase).GetMethod("GetString", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(objSession.CurrentUser, new object[] { "missing" }));
            // The second friend never loaded its extra fields, so the first read needs the dead
            // server and throws; the next read gets an empty string instead of trying again.
            Assert.ThrowsAny<Exception>(() => aFriends[1].FirstName);
            Assert.Equal(string.Empty, aFriends[1].FirstName);
            // After Refresh even Name, which the sign-in had loaded, needs the server again, so
            // reading it throws.
            objSession.CurrentUser.Refresh();
            Assert.ThrowsAny<Exception>(() => objSession.CurrentUser.Name);
        }

        [Fact]
        public void UrlsCarryEncodedPairsAndTheToken()
        {
            Assert.True(SignIn());
            // The trailing arguments alternate key and value; the space in the value is
            // form-encoded as '+', and the access token follows the pairs.
            string sURL = objController.Session.BuildURL("1000", "picture", "type", "small x");
            Assert.StartsWith(sBaseURL + "1000/picture?type=small+x&access_token=", sURL);
            // An odd number of pair items leaves a key with no value, which must throw.
            Assert.ThrowsAny<Exception>(() => objController.Session.BuildURL("1000", "picture", "type"));
        }

        /// <summary>
        /// Only Changed, Percent, CancelRequested and CurrentState are used, so an empty subclass
        /// is enough.
        /// </summary>
        private class Upload : MediaAsyncOperation
        {
        }

        [Fact]
        public void MultipartRequestReportsProgressByBlocksAndStopsOnCancel()
        {
            Upload op = new Upload();
            System.Collections.Generic.List<float> lstPercent = new System.Collections.Generic.List<float>();
            // Each Changed event records Percent at that moment, giving the sequence of progress
            // reports made while the request body is written.
            op.Changed += delegate { lstPercent.Add(op.Percent); };
            MultiPartFormRequest objRequest = new MultiPartFormRequest();
            objRequest.AddFile("source", "a.png", "image/png", new byte[20000]);
            objRequest.BuildRequest(sBaseURL + "upload", op).GetResponse().Close();
            // For the 20000-byte file the test expects exactly three reports, the last one at 1.
            Assert.Equal(3, lstPercent.Count);
            Assert.Equal(1, lstPercent[2]);

            Upload opCancelled = new Upload();
            // With cancellation requested before writing starts, BuildRequest must throw and leave
            // the operation in Canceled.
            opCancelled.CancelRequested = true;
            MultiPartFormRequest objCancelled = new MultiPartFormRequest();
            objCancelled.AddFile("source", "a.png", "image/png", new byte[20000]);
            Assert.ThrowsAny<Exception>(() => objCancelled.BuildRequest(sBaseURL + "upload", opCancelled));
            Assert.Equal(MediaAsyncOperation.State.Canceled, opCancelled.CurrentState);
        }
    }

    /// <summary>
    /// Drives FaceboookBrowse through FormBrowse; the same form is revisited by several steps, each
    /// checking the list that the previous pick filled.
    /// </summary>
    public class BrowseTests : StandInTest
    {
        [Fact]
        public void BrowseHandsBackTheSelectedPhoto()
        {
            // No streams are passed, since browsing produces streams instead of taking them.
            MediaOperation objOperation = Invoke("FaceboookBrowse", null,
                UI.On<FormBrowse>(f => UI.Pick(f, "dlistFriends", i => ((FacebookUserItem)i).User.Name == "Ben Friend")),
                UI.On<FormBrowse>(f =>
                {
                    Assert.False(UI.Find<Label>(f, "labelSecurity").Visible);
                    Assert.Equal(new[] { "Ben's bikes" }, UI.Names(f, "dlistAlbums"));
                    UI.Pick(f, "dlistAlbums", i => true);
                }),
                UI.On<FormBrowse>(f =>
                {
                    Assert.Equal(new[] { "Red bike" }, UI.Names(f, "dlistPhotos"));
                    UI.Pick(f, "dlistPhotos", i => true);
                    // Double-clicking a photo opens panelImage, and while it is open buttonCancel
                    // reads "Hide photo" and closes only the preview.
                    UI.DoubleClick(f, "dlistPhotos");
                    Assert.True(UI.Find<Panel>(f, "panelImage").Visible);
                    Assert.Equal("Hide photo", UI.Find<Button>(f, "buttonCancel").Text);
                    UI.Click(f, "buttonCancel");
                }),
                UI.On<FormBrowse>(f =>
                {
                    Assert.False(UI.Find<Panel>(f, "panelImage").Visible);
                    // With the preview hidden, buttonSelect closes the dialog and hands back the
                    // picked photo as the only result.
                    UI.Click(f, "buttonSelect");
                }));

            MediaStream objResult = objOperation.Results.Single();
            // The source address is built on sBaseURL, so it points at the process started for
            // this test.
            Assert.Equal(sBaseURL + "static/3003", objResult.Source.ToString());
            Assert.Equal("Red bike", objResult.Name);
        }

        [Fact]
        public void BrowseGetAllHandsBackTheWholeAlbum()
        {
            MediaOperation objOperation = Invoke("FaceboookBrowse", null,
                UI.On<FormBrowse>(f => UI.Pick(f, "dlistFriends", i => ((FacebookUserItem)i).User.Name == "Dan Private")),
                UI.On<FormBrowse>(f =>
                {
                    // A friend without albums shows the security note
                    Assert.True(UI.Find<Label>(f, "labelSecurity").Visible);
                    // Picking another friend in the same dialog replaces the album list, so the
                    // following step finds that friend's albums.
                    UI.Pick(f, "dlistFriends", i => ((FacebookUserItem)i).User.Name == "Ann Example");
                }),
                UI.On<FormBrowse>(f => UI.Pick(f, "dlistAlbums", i => ((FacebookAlbumItem)i).Album.Name == "Holidays")),
                UI.On<FormBrowse>(f => UI.Click(f, "buttonAll")));

            // buttonAll hands back every photo of the selected album, in the album's order.
            Assert.Equal(new[] { "Beach", "Hills" }, objOperation.Results.Select(s => s.Name));
        }

        [Fact]
        public void BrowseCloseHandsBackNothing()
        {
            // Closing with buttonCancel leaves Results null, not empty.
            MediaOperation objOperation = Invoke("FaceboookBrowse", null, UI.On<FormBrowse>(f => UI.Click(f, "buttonCancel")));
            Assert.Null(objOperation.Results);
        }

        [Fact]
        public void HostCancelClosesTheBrowseDialog()
        {
            // The operation is created directly instead of through Invoke so the test holds a
            // reference before Run starts.
            MediaOperation objOperation = objController.CreateOperation(new InvokeRequestMessage("FaceboookBrowse", "1", null));
            bool bDone = false;
            // UI.Run returns only once every dialog has closed, so reaching the asserts shows that
            // Cancel from another thread closed the modal FormBrowse.
            UI.Run(objOperation.Run, UI.On<FormBrowse>(f =>
            {
                // The host calls from its own thread
                ThreadPool.QueueUserWorkItem(delegate { objOperation.Show(); objOperation.Cancel(); bDone = true; });
            }));
            // bDone shows that Show and Cancel both returned on the pool thread rather than
            // throwing or blocking.
            Assert.True(bDone);
            Assert.Null(objOperation.Results);
        }

        [Fact]
        public void BrowseFormFailureReachesTheHost()
        {
            // Tokens last 2 here, and the step sleeps 2100 ms on the UI thread, so the friend pick
            // runs with an expired token.
            Restart(2);
            Invoke("FaceboookBrowse", null,
                UI.On<FormBrowse>(f =>
                {
                    // The token expires while the user browses
                    Thread.Sleep(2100);
                    UI.Pick(f, "dlistFriends", i => ((FacebookUserItem)i).User.Name == "Ben Friend");
                }),
                UI.On<FormBrowse>(f => UI.Click(f, "buttonCancel")));

            // The Graph's refusal reaches the host as one LogErrorMessage while the dialog stays
            // open for the cancel step.
            LogErrorMessage objMessage = Assert.IsType<LogErrorMessage>(lstMessages.Single());
            Assert.Contains("Invalid OAuth access token", objMessage.Error.Message);

            // Facebook goes away before a photo is previewed: the failed download is reported and
            // the dialog stays on the lists
            Restart(3600);
            Invoke("FaceboookBrowse", null,
                UI.On<FormBrowse>(f => UI.Pick(f, "dlistFriends", i => ((FacebookUserItem)i).User.Name == "Ben Friend")),
                UI.On<FormBrowse>(f => UI.Pick(f, "dlistAlbums", i => true)),
                UI.On<FormBrowse>(f =>
                {
                    UI.Pick(f, "dlistPhotos", i => true);
                    // Restarting here kills the server that supplied the photo list, so the
                    // preview download triggered next has nothing to reach.
                    Restart(3600);
                    UI.DoubleClick(f, "dlistPhotos");
                    Assert.False(UI.Find<Panel>(f, "panelImage").Visible);
                    UI.Click(f, "buttonCancel");
                }));
            // Two messages in all, one per run: lstMessages is kept across both restarts.
            Assert.IsType<LogErrorMessage>(lstMessages.Last());
            Assert.Equal(2, lstMessages.Count);
        }
    }

    /// <summary>
    /// Drives FaceboookUpload: FormStartUpload picks or creates an album, then FormUploadParallel
    /// runs the uploads; results are read back through the session's current user.
    /// </summary>
    public class UploadTests : StandInTest
    {
        /// <summary>
        /// Copies the roses.png fixture to one temp file per name, overwriting any earlier copy,
        /// and names each MediaStream after it; these names become the uploaded photos' names.
        /// </summary>
        private MediaStream[] Files(params string[] Names)
        {
            return Names.Select(n =>
            {
                string sPath = Path.Combine(Path.GetTempPath(), n + ".png");
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "facebook-data", "roses.png"), sPath, true);
                return new MediaStream(new Uri(sPath), n);
            }).ToArray();
        }

        /// <summary>
        /// Single throws unless exactly one album has the given name.
        /// </summary>
        private FacebookPhoto[] PhotosOf(string AlbumName)
        {
            return objController.Session.CurrentUser.GetAlbums().Single(a => a.Name == AlbumName).GetPhotos();
        }

        [Fact]
        public void UploadStoresEveryStreamInThePickedAlbum()
        {
            MediaStream[] aStreams = Files("first", "second");
            Invoke("FaceboookUpload", aStreams,
                UI.On<FormStartUpload>(f => UI.Pick(f, "dlistAlbums", i => ((FacebookAlbumItem)i).Album.Name == "Garden")),
                UI.On<FormStartUpload>(f =>
                {
                    Assert.Equal(new[] { "Roses" }, UI.Names(f, "dlistPhotos"));
                    UI.Click(f, "buttonSelect");
                }),
                UI.On<FormUploadParallel>(f => { }));

            FacebookPhoto[] aPhotos = PhotosOf("Garden");
            // The new photos follow the album's existing one, in stream order.
            Assert.Equal(new[] { "Roses", "first", "second" }, aPhotos.Select(p => p.Name));
            using (WebClient objClient = new WebClient())
            {
                // Byte equality with the source file shows the upload sent the file unchanged.
                Assert.Equal(File.ReadAllBytes(aStreams[0].Source.LocalPath), objClient.DownloadData(aPhotos[1].Picture.URL));
            }
        }

        [Fact]
        public void CreateAlbumAsksForANameAndSelectsIt()
        {
            // The first buttonNew is cancelled and the second one names the album; the last step
            // returns false, and so is retried each tick, until the new album is shown as
            // selected.
            Invoke("FaceboookUpload", Files("third"),
                UI.On<FormStartUpload>(f => UI.Click(f, "buttonNew")),
                UI.On<FormInputBox>(f => UI.Click(f, "cmdCancel")),
                UI.On<FormStartUpload>(f => UI.Click(f, "buttonNew")),
                UI.On<FormInputBox>(f =>
                {
                    UI.Find<TextBox>(f, "txtInput").Text = "Trip";
                    UI.Click(f, "cmdOK");
                }),
                UI.On<FormStartUpload>(f =>
                {
                    DisplayListItem objSelected = UI.Find<DisplayList>(f, "dlistAlbums").SelectedItem;
                    if (objSelected == null || ((FacebookAlbumItem)objSelected).Album.Name != "Trip")
                        return false;
                    UI.Click(f, "buttonSelect");
                    return true;
                }));

            // The cancelled name created nothing
            Assert.Equal(new[] { "Holidays", "Garden", "Trip" }, objController.Session.CurrentUser.GetAlbums().Select(a => a.Name));
            Assert.Equal(new[] { "third" }, PhotosOf("Trip").Select(p => p.Name));
        }

        [Fact]
        public void HostCancelWhilePickingTheAlbumUploadsNothing()
        {
            MediaOperation objOperation = objController.CreateOperation(new InvokeRequestMessage("FaceboookUpload", "1", Files("fourth")));
            // Cancel from a pool thread while the album picker is open must close it before any
            // upload, so Garden keeps its one photo.
            UI.Run(objOperation.Run, UI.On<FormStartUpload>(f => ThreadPool.QueueUserWorkItem(delegate { objOperation.Cancel(); })));
            Assert.Equal(new[] { "Roses" }, PhotosOf("Garden").Select(p => p.Name));
        }

        [Fact]
        public void CancelInTheProgressDialogStopsTheUploads()
        {
            // Three streams go to Garden, which starts with one photo, so four or more photos
            // would mean the cancel stopped nothing.
            Invoke("FaceboookUpload", Files("fifth", "sixth", "seventh"),
                UI.On<FormStartUpload>(f => UI.Pick(f, "dlistAlbums", i => ((FacebookAlbumItem)i).Album.Name == "Garden")),
                UI.On<FormStartUpload>(f => UI.Click(f, "buttonSelect")),
                UI.On<FormUploadParallel>(f => UI.Click(f, "buttonCancel")));

            // At most the first upload started before the cancel
            Assert.True(PhotosOf("Garden").Length < 4);
        }
    }
}
