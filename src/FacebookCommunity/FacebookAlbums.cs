/*
 * Creates albums for the session's current user by posting a name to the user's "albums"
 * connection.
 */
using Obvivia.ConnectorCommon;

namespace Obvivia.FacebookCommunity
{
    public class FacebookAlbums
    {
        private FacebookSession objSession;

        public FacebookAlbums(FacebookSession HostSession)
        {
            objSession = HostSession;
        }

        public FacebookAlbum CreateAlbum(string TargetName)
        {
            // The JSON returned by the post is wrapped as a Partial album.
            JSONObject obj = objSession.PostConnection(objSession.CurrentUserID, "albums",
                    "name", TargetName
                );

            FacebookAlbum album = new FacebookAlbum(objSession, obj, FacebookBase.BaseLoadState.Partial);
            string sName = album.Name;
            return album;
        }
    }
}
