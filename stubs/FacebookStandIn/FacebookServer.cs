// Stand-in for Facebook: a small HTTP server on 127.0.0.1 that plays the OAuth sign-in dialog and the
// Graph API calls the connector makes, answering from a store seeded from data/facebook.json.
// Point the connector at it with FACEBOOK_BASE_URL=http://127.0.0.1:PORT/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace FacebookStandIn
{
    public class FacebookServer
    {
        #region Store

        private HttpListener objListener;
        private string sDataFolder;
        private string sBaseURL;
        private object objLock = new object();
        private int nNextID = 5000;
        private JavaScriptSerializer objJSON = new JavaScriptSerializer();

        // Every node by id: users, albums and photos, each with its "kind".
        private Dictionary<string, Dictionary<string, object>> dicNodes = new Dictionary<string, Dictionary<string, object>>();
        // Image bytes by node id.
        private Dictionary<string, byte[]> dicImages = new Dictionary<string, byte[]>();
        // Issued tokens: token to user id and expiry.
        private Dictionary<string, KeyValuePair<string, DateTime>> dicTokens = new Dictionary<string, KeyValuePair<string, DateTime>>();
        private string sSignedInUser;

        /// <summary>
        /// The lifetime, in seconds, of the tokens the sign-in dialog issues.
        /// </summary>
        public int TokenLifetime = 3600;

        public FacebookServer(string DataFolder)
        {
            sDataFolder = DataFolder;
            Dictionary<string, object> dicSeed = objJSON.Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(DataFolder, "facebook.json")));
            foreach (string sKind in new string[] { "users", "albums", "photos" })
            {
                foreach (Dictionary<string, object> dicNode in (ArrayList)dicSeed[sKind])
                {
                    dicNode["kind"] = sKind;
                    dicNodes[(string)dicNode["id"]] = dicNode;
                    dicImages[(string)dicNode["id"]] = dicNode.ContainsKey("image") ? File.ReadAllBytes(Path.Combine(DataFolder, (string)dicNode["image"])) : null;
                }
            }
            // The first user is the one who signs in.
            sSignedInUser = (string)((Dictionary<string, object>)((ArrayList)dicSeed["users"])[0])["id"];
        }

        public string BaseURL { get { return sBaseURL; } }

        public void Start(int Port)
        {
            sBaseURL = string.Format("http://127.0.0.1:{0}/", Port);
            objListener = new HttpListener();
            objListener.Prefixes.Add(sBaseURL);
            objListener.Start();
            Thread objThread = new Thread(Listen);
            objThread.IsBackground = true;
            objThread.Start();
        }

        private void Listen()
        {
            while (objListener.IsListening)
            {
                try
                {
                    HttpListenerContext objContext = objListener.GetContext();
                    Thread objWorker = new Thread(delegate () { Serve(objContext); });
                    objWorker.IsBackground = true;
                    objWorker.Start();
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        #endregion
        #region Requests

        private void Serve(HttpListenerContext Context)
        {
            try
            {
                HttpListenerRequest objRequest = Context.Request;
                string[] aPath = objRequest.Url.AbsolutePath.Trim('/').Split('/');
                Console.WriteLine("{0} {1}", objRequest.HttpMethod, objRequest.Url.PathAndQuery);
                lock (objLock)
                {
                    if (aPath[0] == "dialog" && aPath.Length == 2 && aPath[1] == "oauth")
                        SignIn(Context);
                    else if (aPath[0] == "CoreServices")
                        Reply(Context, 200, "text/html", Encoding.UTF8.GetBytes("<html><body>Signed in.</body></html>"));
                    else if (aPath[0] == "static" && aPath.Length == 2 && dicImages.ContainsKey(aPath[1]) && dicImages[aPath[1]] != null)
                        Reply(Context, 200, "image/png", dicImages[aPath[1]]);
                    else
                        Graph(Context, aPath);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Context.Response.Abort();
            }
        }

        /// <summary>
        /// The sign-in dialog: signs the seeded user in at once and redirects with a new token, or
        /// refuses a request without client_id the OAuth way.
        /// </summary>
        private void SignIn(HttpListenerContext Context)
        {
            string sClient = Context.Request.QueryString["client_id"];
            string sRedirect = Context.Request.QueryString["redirect_uri"];
            if (string.IsNullOrEmpty(sRedirect))
            {
                Reply(Context, 400, "text/plain", Encoding.UTF8.GetBytes("redirect_uri is required"));
                return;
            }

            if (string.IsNullOrEmpty(sClient))
            {
                Redirect(Context, sRedirect + "?error=invalid_request&error_description=Missing+client_id+parameter.");
                return;
            }

            string sToken = Guid.NewGuid().ToString("N");
            dicTokens[sToken] = new KeyValuePair<string, DateTime>(sSignedInUser, DateTime.Now.AddSeconds(TokenLifetime));
            Redirect(Context, string.Format("{0}#access_token={1}&expires_in={2}", sRedirect, sToken, TokenLifetime));
        }

        private void Graph(HttpListenerContext Context, string[] Path)
        {
            HttpListenerRequest objRequest = Context.Request;
            KeyValuePair<string, DateTime> token;
            // The token is read only from the query string; the real Graph API also takes it from
            // an Authorization header or a POST form field, which this stub treats as a missing
            // token and answers with the invalid-token error.
            string sToken = objRequest.QueryString["access_token"] ?? string.Empty;
            if (!dicTokens.TryGetValue(sToken, out token) || token.Value < DateTime.Now)
            {
                Error(Context, "OAuthException", "Invalid OAuth access token.");
                return;
            }

            string sID = Path[0].ToLowerInvariant() == "me" ? token.Key : Path[0];
            string sConnection = Path.Length > 1 ? Path[1] : string.Empty;
            Dictionary<string, object> dicNode;
            if (Path.Length > 2 || !dicNodes.TryGetValue(sID, out dicNode))
            {
                Error(Context, "GraphMethodException", "Unsupported get request.");
                return;
            }

            string sKind = (string)dicNode["kind"];
            if (objRequest.HttpMethod == "POST")
            {
                // Album names and photo messages are read only from the query string, while the
                // real Graph API also takes them as form fields of the body; a name sent only in
                // the body gives an empty name here, since Create turns null into "".
                if (sConnection == "albums" && sKind == "users" && sID == token.Key)
                    Answer(Context, Create("albums", "owner", sID, objRequest.QueryString["name"], null));
                else if (sConnection == "photos" && sKind == "albums")
                {
                    // A post without a complete "source" part creates no photo
                    byte[] aSource = ReadSource(objRequest);
                    if (aSource != null)
                        Answer(Context, Create("photos", "album", sID, objRequest.QueryString["message"], aSource));
                    else
                        Error(Context, "OAuthException", "(#324) Requires upload file");
                }
                else
                    Error(Context, "GraphMethodException", "Unsupported post request.");
                return;
            }

            switch (sConnection)
            {
                case "":
                    Answer(Context, Describe(dicNode));
                    break;
                case "friends":
                    Answer(Context, List(((ArrayList)dicNode["friends"]).Cast<string>().Select(s => dicNodes[s]), true));
                    break;
                case "albums":
                    Answer(Context, List(dicNodes.Values.Where(n => (string)n["kind"] == "albums" && (string)n["owner"] == sID), false));
                    break;
                case "photos":
                    Answer(Context, List(dicNodes.Values.Where(n => (string)n["kind"] == "photos" && (string)n["album"] == sID), false));
                    break;
                case "picture":
                    // The image bytes come back directly with status 200, whereas the real Graph
                    // API answers /picture with a 302 redirect to the image unless asked not to
                    // redirect.
                    Reply(Context, 200, "image/png", Picture(sID));
                    break;
                default:
                    Error(Context, "GraphMethodException", "Unknown path components: /" + sConnection);
                    break;
            }
        }

        #endregion
        #region Nodes

        private Dictionary<string, object> Create(string Kind, string ParentKey, string ParentID, string Name, byte[] Image)
        {
            string sID = (nNextID++).ToString();
            Dictionary<string, object> dicNode = new Dictionary<string, object>();
            dicNode["id"] = sID;
            dicNode["kind"] = Kind;
            dicNode[ParentKey] = ParentID;
            dicNode["name"] = Name ?? string.Empty;
            dicNodes[sID] = dicNode;
            dicImages[sID] = Image;
            Dictionary<string, object> dicAnswer = new Dictionary<string, object>();
            dicAnswer["id"] = sID;
            return dicAnswer;
        }

        /// <summary>
        /// The fields the Graph API gives for a node, with the addresses worked out for this server.
        /// </summary>
        private Dictionary<string, object> Describe(Dictionary<string, object> Node)
        {
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            foreach (string sKey in new string[] { "id", "name", "first_name", "last_name", "locale", "location" })
            {
                if (Node.ContainsKey(sKey))
                    dicResult[sKey] = Node[sKey];
            }

            string sID = (string)Node["id"];
            switch ((string)Node["kind"])
            {
                case "users":
                    dicResult["link"] = sBaseURL + "profile.php?id=" + sID;
                    break;
                case "albums":
                    dicResult["link"] = string.Format("{0}album.php?aid={1}&id={2}", sBaseURL, sID, Node["owner"]);
                    break;
                case "photos":
                    dicResult["link"] = string.Format("{0}photo.php?pid={1}", sBaseURL, sID);
                    // Serve ignores the ?size=small query, so "picture" gives the same full image
                    // as "source", unlike Facebook, where a photo's picture field is a smaller
                    // thumbnail.
                    dicResult["picture"] = sBaseURL + "static/" + sID + "?size=small";
                    dicResult["source"] = sBaseURL + "static/" + sID;
                    break;
            }
            return dicResult;
        }

        /// <summary>
        /// A connection's answer: {"data":[...]}. Friends come with id and name only.
        /// </summary>
        private Dictionary<string, object> List(IEnumerable<Dictionary<string, object>> Nodes, bool Short)
        {
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            // The answer carries no paging object, so every matching node comes back in one "data"
            // array, unlike the real Graph API, which pages long connections.
            dicResult["data"] = Nodes.Select(n => Short ? new Dictionary<string, object> { { "id", n["id"] }, { "name", n["name"] } } : Describe(n)).ToArray();
            return dicResult;
        }

        /// <summary>
        /// A user's own picture, or an album's first photo; an album without photos gets a plain one.
        /// </summary>
        private byte[] Picture(string ID)
        {
            byte[] aImage = dicImages[ID];
            if (aImage == null)
            {
                Dictionary<string, object> dicFirst = dicNodes.Values.FirstOrDefault(n => (string)n["kind"] == "photos" && (string)n["album"] == ID);
                aImage = dicFirst != null ? dicImages[(string)dicFirst["id"]] : File.ReadAllBytes(Path.Combine(sDataFolder, "album.png"));
            }
            return aImage;
        }

        #endregion
        #region Wire

        /// <summary>
        /// Reads the multipart part named "source" from a photo upload; null when it is missing or cut short.
        /// </summary>
        private static byte[] ReadSource(HttpListenerRequest Request)
        {
            string sType = Request.ContentType ?? string.Empty;
            int nPos = sType.IndexOf("boundary=");
            if (nPos < 0)
                return null;
            byte[] aBoundary = Encoding.ASCII.GetBytes("--" + sType.Substring(nPos + 9).Trim('"'));

            byte[] aBody;
            using (MemoryStream ms = new MemoryStream())
            {
                Request.InputStream.CopyTo(ms);
                aBody = ms.ToArray();
            }

            // Each part: boundary line, headers, a blank line, the data, then CRLF and the next boundary.
            int nStart = IndexOf(aBody, aBoundary, 0);
            while (nStart >= 0)
            {
                int nHeaders = nStart + aBoundary.Length + 2;
                int nData = IndexOf(aBody, Encoding.ASCII.GetBytes("\r\n\r\n"), nHeaders);
                int nNext = IndexOf(aBody, aBoundary, nHeaders);
                if (nData < 0 || nNext < 0)
                    break;
                string sHeaders = Encoding.UTF8.GetString(aBody, nHeaders, nData - nHeaders);
                if (sHeaders.Contains("name=\"source\""))
                {
                    nData += 4;
                    byte[] aData = new byte[nNext - 2 - nData];
                    Array.Copy(aBody, nData, aData, 0, aData.Length);
                    return aData;
                }
                nStart = nNext;
            }
            return null;
        }

        private static int IndexOf(byte[] Data, byte[] Pattern, int Start)
        {
            for (int i = Start; i <= Data.Length - Pattern.Length; i++)
            {
                int j = 0;
                while (j < Pattern.Length && Data[i + j] == Pattern[j])
                    j++;
                if (j == Pattern.Length)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Errors come Facebook's way, as a JSON object "error" with its type and message.
        /// </summary>
        private void Error(HttpListenerContext Context, string Type, string Message)
        {
            Dictionary<string, object> dicError = new Dictionary<string, object>();
            dicError["type"] = Type;
            dicError["message"] = Message;
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            dicResult["error"] = dicError;
            Answer(Context, dicResult);
        }

        private void Answer(HttpListenerContext Context, object Value)
        {
            // The serializer writes compact JSON, with no white space between tokens.
            Reply(Context, 200, "text/javascript; charset=UTF-8", Encoding.UTF8.GetBytes(objJSON.Serialize(Value)));
        }

        private static void Redirect(HttpListenerContext Context, string Location)
        {
            Context.Response.Headers["Location"] = Location;
            Reply(Context, 302, "text/plain", new byte[0]);
        }

        private static void Reply(HttpListenerContext Context, int Status, string ContentType, byte[] Body)
        {
            Context.Response.StatusCode = Status;
            Context.Response.ContentType = ContentType;
            Context.Response.ContentLength64 = Body.Length;
            Context.Response.OutputStream.Write(Body, 0, Body.Length);
            Context.Response.Close();
        }

        #endregion
    }
}
