/*
 * Wraps one album's JSON data from the Graph session and adds the album's link, a small thumbnail
 * image built on first use, and a fetch of its photos through the session.
 */
using System.Collections.Generic;
using System.Text;
using Obvivia.ConnectorCommon;

namespace Obvivia.FacebookCommunity
{
    public class FacebookAlbum : FacebookBase
    {
        private FacebookImage pixThumbnail = null;

        /// <summary>
        /// Creates an instance of FacebookAlbum
        /// </summary>
        /// <param name="Host">FacebookSession instance</param>
        /// <param name="Data">JSONObject with the album data</param>
        /// <param name="InitState">BaseLoadState</param>
        public FacebookAlbum(FacebookSession Host, JSONObject Data, BaseLoadState InitState)
            : base(Host, Data, InitState)
        {
        }

        /// <summary>
        /// Gets the page URL.
        /// </summary>
        /// <value>The page URL.</value>
        public string Link
        {
            get
            {
                // Read from the "link" field of the album's JSON data through the base class.
                return this.GetString("link");
            }
        }

        public FacebookImage Thumbnail
        {
            get
            {
                // Built once on first read and then reused; the URL asks for the album's "picture"
                // connection with type=small.
                if (pixThumbnail == null)
                {
                    string sURL = objSession.BuildURL(this.ID, "picture",
                            "type", "small"
                        );
                    pixThumbnail = new FacebookImage(objSession, sURL);
                }
                return pixThumbnail;
            }
        }

        public FacebookPhoto[] GetPhotos()
        {
            List<FacebookPhoto> photos = new List<FacebookPhoto>();

            // Each call queries the "photos" connection again and caches nothing. Each result
            // becomes a Partial FacebookPhoto.
            JSONArray objList = objSession.QueryConnection(this.sID, "photos");
            foreach (JSONObject photo in objList.Values)
            {
                photos.Add(new FacebookPhoto(objSession, photo, FacebookBase.BaseLoadState.Partial));
            }

            return photos.ToArray();
        }
    }
}
