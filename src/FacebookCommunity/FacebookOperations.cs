/*
 * Holds the two operations the Facebook controller creates for its invoke points. Each DoWork
 * first checks the session login. It then runs modal forms in sequence: a photo browser, or an
 * album picker followed by a parallel upload dialog with one FacebookPhotoUpload per stream. The
 * currently open form is kept in a field so that Show and OnCancel can bring it forward or close
 * it.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Obvivia.Interfaces.MediaExchange;
using Obvivia.ConnectorCommon;
 
namespace Obvivia.FacebookCommunity
{
    #region Browse/Search

    public class BrowseInvoke : MediaOperation
    {
        /// <summary>
        /// Refers to the browse form while it is open, so that OnCancel and Show can act on it.
        /// </summary>
        private FormBrowse frmBrowse = null;

        public BrowseInvoke(MediaController Host, string TargetID)
            : base(Host, TargetID)
        {
        }

        private FacebookController Facebook
        {
            get
            {
                return (FacebookController)(this.controller);
            }
        }

        /// <summary>
        /// Cancelling closes the open form, which ends its modal display in DoWork.
        /// </summary>
        protected override void OnCancel()
        {
            HelperCloseForm(frmBrowse);
        }

        public override void Show()
        {
            HelperShowForm(frmBrowse);
        }

        /// <summary>
        /// The user's selection becomes the operation's results. If the login check fails,
        /// lstResults is not set.
        /// </summary>
        protected override void DoWork()
        {
            // Verify login
            if (!(this.Facebook.VerifyLogin()))
            {
                return;
            }

            // Ask user to pick photos
            using (frmBrowse = new FormBrowse())
                this.lstResults = frmBrowse.ShowPhotos(this.Facebook);
        }
    }

    #endregion
    #region Upload

    /// <summary>
    /// Runs album selection and then the upload. Only one of its two form fields refers to an open
    /// form at a time.
    /// </summary>
    public class UploadInvoke : MediaOperation
    {
        private FormStartUpload frmStart = null;
        private FormUploadParallel frmUpload = null;
        string sAlbumID = string.Empty;
        MediaStream[] streams;

        public UploadInvoke(MediaController Host, string TargetID, MediaStream[] TargetStreams)
            : base(Host, TargetID)
        {
            this.streams = TargetStreams;
        }

        private FacebookController Facebook
        {
            get
            {
                return (FacebookController)(this.controller);
            }
        }

        /// <summary>
        /// Both forms are passed to the helpers because either one, or neither, may be open when
        /// cancel arrives.
        /// </summary>
        protected override void OnCancel()
        {
            HelperCloseForm(frmStart);
            HelperCloseForm(frmUpload);
        }

        public override void Show()
        {
            HelperShowForm(frmStart);
            HelperShowForm(frmUpload);
        }

        /// <summary>
        /// The steps run in order: login check, album selection, then a modal upload dialog that
        /// returns once every upload ends or is cancelled.
        /// </summary>
        protected override void DoWork()
        {
            // Verify Facebook login
            if (!this.Facebook.VerifyLogin())
            {
                return;
            }

            // Pick an album
            using (frmStart = new FormStartUpload())
            {
                sAlbumID = frmStart.SelectAlbum(this.Facebook);
            }
            // The field is cleared after disposal so that Show and OnCancel do not reach a
            // disposed form.
            frmStart = null;
            
            // An empty album ID, such as after the picker was closed, ends the operation without
            // uploading anything.
            if (string.IsNullOrEmpty(sAlbumID))
            {
                return;
            }

            // Upload photos
            List<FacebookPhotoUpload> lst = new List<FacebookPhotoUpload>();
            // One upload operation is created per stream, all going to the same album.
            foreach (MediaStream stream in streams)
            {
                lst.Add(new FacebookPhotoUpload(this.Facebook, sAlbumID, stream));
            }

            // ShowOperations starts all uploads and blocks until the dialog closes.
            using (frmUpload = new FormUploadParallel())
            {
                frmUpload.ShowOperations("Uploading to Facebook...", lst.ToArray());
            }
            frmUpload = null;
        }
    }

    #endregion
}
