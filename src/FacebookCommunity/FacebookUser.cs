using System.Collections.Generic;
using System.Linq;
using Obvivia.ConnectorCommon;

namespace Obvivia.FacebookCommunity
{
    /// <summary>
    /// This object is a facebook user object
    /// </summary>
    public class FacebookUser : FacebookBase
    {
        /// <summary>
        /// Created on first access and then reused.
        /// </summary>
        private FacebookImage pixThumbnail = null;

        public FacebookUser(FacebookSession Host, JSONObject Data, BaseLoadState InitState)
            : base(Host, Data, InitState)
        {
        }


        /// <summary>
        /// Returns the image for the thumbnail of this user
        /// </summary>
        public FacebookImage Thumbnail
        {
            get
            {
                if (pixThumbnail == null)
                {
                    // Builds, for example, graph base URL + ID +
                    // "/picture?type=small&access_token=<token>".
                    string sLink = objSession.BuildURL(ID, "picture", new string[] { "type", "small" });
                    pixThumbnail = new FacebookImage(objSession, sLink);
                }
                return pixThumbnail;
            }
        }

        public string FirstName
        {
            get { return GetString("first_name"); }
        }

        public string LastName
        {
            get { return GetString("last_name"); }
        }

        public string Locale
        {
            get { return GetString("locale"); }
        }

        public string Location
        {
            get { return GetString("location"); }
        }

        /// <summary>
        /// Returns the first batch of friends attached to this account.  This cannot be expanded, and returns nothing if
        /// the friend list is considered private by facebook.  Uses the currently logged in user's credentials.
        /// </summary>
        /// <returns></returns>
        public FacebookUser[] GetFriends()
        {
            List<FacebookUser> objUsers = new List<FacebookUser>();
            // Only the "data" array of a single response is read, and later pages are not
            // requested. Each friend starts Partial, so reading a field missing from the list
            // costs one query for that user.
            JSONArray objArray = objSession.QueryConnection(sID, "friends");
            foreach (JSONObject objUser in objArray.Values)
            {
                objUsers.Add(new FacebookUser(objSession, objUser, BaseLoadState.Partial));
            }
            return objUsers.ToArray();
        }

        public FacebookAlbum[] GetAlbums()
        {
            List<FacebookAlbum> objAlbums = new List<FacebookAlbum>();
            JSONArray objArray = objSession.QueryConnection(sID, "albums");
            foreach (JSONObject objAlbum in objArray.Values)
            {
                // Albums also start Partial and load their full node on the first missing field.
                objAlbums.Add(new FacebookAlbum(objSession, objAlbum, BaseLoadState.Partial));
            }
            return objAlbums.ToArray();
        }
    }
}
