/*
 * Uploads photos to an album through a session and wraps one photo record so its small and
 * full-size images can be reached. Upload passes everything to the session in a single
 * PostConnectionData call. FacebookPhoto reads the "picture" field only when Thumbnail is first
 * read and the "source" field only when Picture is first read, then keeps and reuses each
 * resulting image object.
 */
using System;

using Obvivia.Interfaces.MediaExchange;

namespace Obvivia.FacebookCommunity
{
    public class FacebookPhotos
    {
        private FacebookSession objSession;

        // Ctor
        public FacebookPhotos(FacebookSession HostSession)
        {
            objSession = HostSession;
        }

        // Uploads a photo to the current session
        public void Upload(string AlbumID, string Caption, string FileName, byte[] FileData, string ContentType,
            Obvivia.ConnectorCommon.MediaAsyncOperation Progress)
        {
            // Targets the album's "photos" connection and sends the file bytes and content type.
            // The caption is sent under the "message" key, and Progress is passed through
            // unchanged.
            objSession.PostConnectionData(AlbumID, "photos", Progress, 
                FileName, FileData, ContentType, new string[] { "message", Caption });
        }
    }

    // Defines a Facebook photo.
    public class FacebookPhoto : FacebookBase
    {
        private FacebookImage pixThumbnail = null;
        private FacebookImage pixDownload = null;

        public FacebookPhoto(FacebookSession Host, ConnectorCommon.JSONObject Data, BaseLoadState InitState)
            : base(Host, Data, InitState)
        {
        }

        // Defines the Thumbnail for the photo
        public FacebookImage Thumbnail
        {
            get
            {
                // Built on first read and cached, so every later read returns the same
                // FacebookImage.
                if (pixThumbnail == null)
                {
                    string sPicture = GetString("picture");
                    pixThumbnail = new FacebookImage(objSession, sPicture);
                }

                return pixThumbnail;
            }
        }

        // Defines the picture itself
        public FacebookImage Picture
        {
            get
            {
                // Built and cached separately from Thumbnail, so reading one never triggers
                // building the other.
                if (pixDownload == null)
                {
                    string sPicture = GetString("source");
                    pixDownload = new FacebookImage(objSession, sPicture);
                }

                return pixDownload;
            }
        }
    }
}
