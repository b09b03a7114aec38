/*
 * Uploads one media stream to a chosen Facebook album as a MediaAsyncOperation. The work runs on
 * the operation's worker thread. This object is passed as the progress target so the upload can
 * report percent and check for cancellation.
 */
using Obvivia.Interfaces.MediaExchange;
using Obvivia.ConnectorCommon;

namespace Obvivia.FacebookCommunity
{
    public class FacebookPhotoUpload: MediaAsyncOperation
    {
        private FacebookController controller;
        private string sAlbumID;
        private MediaStream stream;

        public FacebookPhotoUpload(FacebookController Host, string AlbumID, MediaStream TargetStream)
        {
            this.controller = Host;
            this.sAlbumID = AlbumID;
            this.stream = TargetStream;
            // The file name is used as the title the progress dialog displays for this upload.
            Title = stream.Filename;
        }

        /// <summary>
        /// Runs on the worker thread. The stream's bytes are requested from the controller first
        /// and then uploaded with the stream's caption, file name and content type.
        /// </summary>
        protected override void DoOperation()
        {
            byte[] data = controller.RequestStream(stream);
            controller.Session.Photos.Upload(sAlbumID, stream.Caption, stream.Filename, data, stream.ContentType, this);
        }
    }
}
