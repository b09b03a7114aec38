using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Web;
using System.Drawing;
using Obvivia.ConnectorCommon;

namespace Obvivia.FacebookCommunity
{
    /// <summary>
    /// Receives the session together with the exception being reported.
    /// </summary>
    public delegate void FacebookActivityLogHandler(FacebookSession Session, Exception ex);

    /// <summary>
    /// This little tool logs in to Facebook and keeps track of the client-end user login.
    /// </summary>
    public class FacebookSession
    {
        /// <summary>
        /// Raised by LogError. Exceptions thrown by handlers are swallowed.
        /// </summary>
        public event FacebookActivityLogHandler ActivityLogged;
        
        public static string CurrentAPIVersion { get { return "1.0"; } }

        // CONNECTION IDs
        public string ApplicationID = "YOUR_FACEBOOK_APP_ID";        // "Image Exchange" connector application.
        private string sAccessToken = string.Empty;
        private DateTime dtExpiration = DateTime.Now;
        private bool bSessionExpires = false;
        private string sUserId = string.Empty;
        private string sDumpPath = string.Empty;
        // FACEBOOK_BASE_URL, where set, points the Graph API at another server, such as a stand-in.
        private string sGraphAPIBaseUrl = Environment.GetEnvironmentVariable("FACEBOOK_BASE_URL") ?? @"https://graph.facebook.com/";

        /// <summary>
        /// Verifies that the session is valid, or reconnects if necessary
        /// </summary>
        public bool CheckLogin()
        {
            if (IsActive)
            {
                return true;
            }
            else
            {
                return Login();
            }
        }
        
        /// <summary>
        /// Opens a Facebook login screen and returns a boolean success flag.  Saves data internally to this object for future requests.
        /// </summary>
        /// <returns></returns>
        public bool Login()
        {
            try
            {
                FormLogin frm = new FormLogin();

                if (!frm.Login(ApplicationID))
                {
                    return false;
                }

                sAccessToken = frm.AccessToken;
                // ExpiresIn "0" marks a token with no expiry, which IsActive then never times out.
                // Otherwise expiry is now plus that many seconds. Non-numeric text throws and is
                // handled by logging out.
                bSessionExpires = (frm.ExpiresIn != "0");
                dtExpiration = DateTime.Now.AddSeconds(Convert.ToInt32(frm.ExpiresIn));
                // The token must already be stored before QueryID("Me"), because every request URL
                // carries it. The cache, user, albums and photos are rebuilt on each successful
                // login; the previous cache is released first.
                GCSupport.SafeDispose(objCache);
                objCache = new InternetCache();

                objUser = new FacebookUser(this, QueryID("Me"), FacebookBase.BaseLoadState.Full);
                sUserId = objUser.ID;

                objAlbums = new FacebookAlbums(this);
                objPhotos = new FacebookPhotos(this);

                return true;    // worked!
            }
            catch (Exception ex)
            {
                LogError(ex);
                // Clearing the token makes IsActive false after a failed login.
                Logout();
            }
            return false;   // did not work!
        }

        /// <summary>
        /// Logs out of existing session, release API access.
        /// </summary>
        public void Logout()
        {
            sAccessToken = string.Empty;
            // SafeDispose returns null, so Cache reads null until the next Login.
            objCache = (InternetCache)GCSupport.SafeDispose(objCache);
        }

        /// <summary>
        /// True iff this session has a stored access token.
        /// </summary>
        public bool IsActive
        {
            get
            {
                // Active means a token is present and it either never expires or its expiry is
                // still ahead.
                if (string.IsNullOrEmpty(sAccessToken)) { return false; }
                if (!bSessionExpires) { return true; }
                return (dtExpiration > DateTime.Now);
            }
        }

        /// <summary>
        /// The unique identifier of the current user
        /// </summary>
        public string CurrentUserID
        {
            get { return this.sUserId; }
        }

        /// <summary>
        /// Represents a user account object
        /// </summary>
        public FacebookUser CurrentUser
        {
            get { return this.objUser; }
        }

        /// <summary>
        /// Provides access to all photo albums accessible to the current user account
        /// </summary>
        public FacebookAlbums Albums
        {
            get { return objAlbums; }
        }

        /// <summary>
        /// Provides access to all photos accessible to the current user account
        /// </summary>
        public FacebookPhotos Photos
        {
            get { return objPhotos; }
        }

        /// <summary>
        /// This object manages caching of files to a consistent location on the computer disk.  Useful for quick image loading.
        /// </summary>
        public InternetCache Cache
        {
            get { return this.objCache; }
        }

        /// <summary>
        /// Placeholder picture shown when an image cannot be loaded.
        /// </summary>
        public Bitmap MissingPicture
        {
            get
            {
                try
                {
                    // Created once per session and shared by all callers.
                    if (imgMissing == null)
                    {
                        imgMissing = BitmapSupport.CreateColored(Color.Gainsboro, 100, 100);
                    }
                    return imgMissing;
                }
                catch (Exception ex)
                {
                    LogError(ex);
                    imgMissing = BitmapSupport.CreateColored(Color.Gainsboro, 100, 100);
                }
                return imgMissing;
            }
        }

        private FacebookUser objUser = null;
        private FacebookAlbums objAlbums = null;
        private FacebookPhotos objPhotos = null;
        private InternetCache objCache = null;
        private Bitmap imgMissing = null;

        /// <summary>
        /// This routine is to be called inside an exception handling block when we get a connection timeout or other exception that
        /// doesn't necessarily result from a bad request.  Better to fail silently then to let the user sort it out for themselves.
        /// </summary>
        public void LogError(Exception ex)
        {
            try
            {
                if (ActivityLogged != null)
                {
                    ActivityLogged(this, ex);
                }
            }
            catch { }
        }

        private int nResponseDumpIndex = 0;

        internal string BuildURL(string ID, string Connection, params string[] Args)
        {
            if (!string.IsNullOrEmpty(Connection)) { Connection = "/" + Connection; }
            return string.Format("{0}{1}{2}?{3}", sGraphAPIBaseUrl, ID, Connection, EncodeDictionary(true, Args));
        }

        private string EncodeDictionary(bool AddAccessToken, params string[] Args)
        {
            // Args are name/value pairs, and both are URL-encoded. Example: {"type","small"} gives
            // "type=small&access_token=<token>". The token itself is appended unencoded.
            if ((Args.Length % 2) != 0) { throw new Exception("An even number of arguments required."); }

            // Encode the URI
            StringBuilder objContent = new StringBuilder();
            int nHalfCount = Args.Length / 2;
            for (int i = 0; i < nHalfCount; i++)
            {
                if (i > 0) { objContent.Append("&"); }
                int j = i * 2;
                objContent.Append(System.Web.HttpUtility.UrlEncode(Args[j]));
                objContent.Append("=");
                objContent.Append(System.Web.HttpUtility.UrlEncode(Args[j + 1]));
            }

            if (AddAccessToken)
            {
                if (objContent.Length > 0) { objContent.Append("&"); }
                objContent.Append("access_token=" + this.sAccessToken);
            }

            return objContent.ToString();
        }

        private JSONValue ProcessRequest(WebRequest webRequest)
        {
            // Perform post by constructing stream and then dump response stream
            using (WebResponse objResponse = webRequest.GetResponse())
            {
                using (StreamReader objReader = new StreamReader(objResponse.GetResponseStream()))
                {
                    // Query for response result
                    string strResponse = objReader.ReadToEnd();
                    JSONValue objValue = JSONParser.Parse(strResponse);
                    // With sDumpPath set, each raw response is written in order to
                    // FacebookResponse-001.txt, -002 and so on. The counter belongs to this
                    // session.
                    if (!string.IsNullOrEmpty(sDumpPath))
                    {
                        string sPath = string.Format("FacebookResponse-{0:000}.txt", ++nResponseDumpIndex);
                        sPath = Path.Combine(sDumpPath, sPath);
                        File.WriteAllText(sPath, strResponse);
                    }

                    // Verify that query was not rejected
                    if (objValue is JSONBoolean)
                    {
                        throw new Exception("Facebook request failed.  Possible problems with connector permissions.");
                    }

                    // Verify that query was not rejected
                    if (objValue is JSONObject)
                    {
                        JSONObject jsonResult = (JSONObject)objValue;
                        // Only an "error" that is an object raises here, reporting its type and
                        // message. Any other shape is returned as a normal result.
                        if (jsonResult.Values.ContainsKey("error"))
                        {
                            JSONValue objError = jsonResult.Values["error"];
                            if (objError is JSONObject)
                            {
                                JSONObject objErrorObject = (JSONObject)objError;
                                throw new Exception(string.Format("Facebook error {0}.  {1}", objErrorObject.Values["type"], objErrorObject.Values["message"]));
                            }
                        }
                    }

                    // This is considered reliable, so proceed
                    return objValue;
                }
            }
        }

        #region Request Systems

        internal JSONObject QueryID(string ID, params string[] Args)
        {
            // Reads are serialised on the shared InternetCache.ThreadingLock. PostConnection and
            // PostConnectionData do not take it.
            lock (InternetCache.ThreadingLock)
            {
                //  Construct the data link to move stuff over the network
                string sURL = BuildURL(ID, string.Empty, Args);
                WebRequest objWebRequest = WebRequest.Create(sURL);

                //  Request the web data
                objWebRequest.Method = "GET";
                // Any response other than a JSON object fails this cast.
                return (JSONObject)ProcessRequest(objWebRequest);
            }
        }

        internal JSONArray QueryConnection(string ID, string Connection, params string[] Args)
        {
            lock (InternetCache.ThreadingLock)
            {
                // Construct the data link to move stuff over the network
                string sURL = BuildURL(ID, Connection, Args);
                WebRequest objWebRequest = WebRequest.Create(sURL);

                // Open the stream and request the data
                objWebRequest.Method = "GET";
                JSONObject objResponse = (JSONObject)ProcessRequest(objWebRequest);
                // List results sit under "data". A response without that key throws.
                return (JSONArray)objResponse.Values["data"];
            }
        }

        internal JSONObject PostConnection(string ID, string Connection, params string[] Args)
        {
            // Construct the data link to move stuff over the network
            string sURL = BuildURL(ID, Connection, Args);
            WebRequest objWebRequest = WebRequest.Create(sURL);

            // Encode the URI
            objWebRequest.Method = "POST";
            objWebRequest.ContentType = "application/x-www-form-urlencoded";
            // All arguments travel in the query string, so the request stream is opened and closed
            // with nothing written.
            objWebRequest.ContentLength = 0;

            using (Stream objOutputStream = objWebRequest.GetRequestStream()) { }

            // Process the result
            return (JSONObject)ProcessRequest(objWebRequest);
        }

        internal JSONValue PostConnectionData(string ID, string Connection, MediaAsyncOperation Progress, string Filename, byte[] Data, string ContentType, params string[] Args)
        {
            //  Construct the data link to move stuff over the network
            string sURL = BuildURL(ID, Connection, Args);

            //  Encode the content
            MultiPartFormRequest objRequest = new MultiPartFormRequest();
            // The bytes go as a multipart part named "source". All other arguments stay in the
            // URL.
            objRequest.AddFile("source", Filename, ContentType, Data);

            //  Combine the queries, process the result
            return (JSONObject)ProcessRequest(objRequest.BuildRequest(sURL, Progress));
        }
        #endregion
    }
}
