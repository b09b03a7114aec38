/*
 * A modal dialog in which the user picks or creates the photo album that uploads go to, with a
 * preview of its photos. SelectAlbum loads the current user's albums into the top list and shows
 * the form. Picking an album sets CurrentAlbum, which reloads the photo list and enables the start
 * button. Start upload stores the album's ID and closes with OK, and SelectAlbum returns that ID;
 * Cancel or an error returns an empty string. DoResize repeats the layout on every resize.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obvivia.FacebookCommunity
{
    public partial class FormStartUpload : Form
    {
        private FacebookController controller = null;
        private FacebookSession session = null;
        private FacebookUser objCurrentUser = null;
        private FacebookAlbum[] objCurrentAlbums = null;
        private FacebookAlbum objCurrentAlbum = null;
        private FacebookPhoto[] objCurrentPhotos = null;
        private string sAlbumID = string.Empty;

        public FormStartUpload()
        {
            InitializeComponent();
            this.Icon = FacebookController.AppIcon;
            DoResize();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Draws the dialog canvas after the base painting, then an outline around each list.
            Obvivia.ConnectorCommon.DrawSupport.DrawDialogCanvas(this, e.Graphics, buttonCancel);
            Obvivia.ConnectorCommon.DrawSupport.Outline(e.Graphics, dlistAlbums);
            Obvivia.ConnectorCommon.DrawSupport.Outline(e.Graphics, dlistPhotos);
        }

        protected override void OnResize(EventArgs e)
        {
            DoResize();
            base.OnResize(e);
        }

        /// <summary>
        /// Places controls top to bottom with 10 px gaps and anchors the buttons bottom right, from
        /// right to left: Cancel, Start upload, then New a further 30 px left. With a 462 px tall
        /// client and 24 px buttons, the buttons sit at y 428 and the photo list ends at 408.
        /// </summary>
        private void DoResize()
        {
            try
            {
                Rectangle rc = ClientRectangle;
                int nSpacer = 10;

                labelAlbums.Location = new Point(nSpacer, nSpacer);
                // nSpacer / 5 puts each list 2 px below its label; the album list keeps its
                // designer height.
                dlistAlbums.Location = new Point(nSpacer, labelAlbums.Bottom + nSpacer / 5);
                dlistAlbums.Width = rc.Width - nSpacer * 2;

                labelShowing.Location = new Point(nSpacer, dlistAlbums.Bottom + nSpacer * 2);
                dlistPhotos.Location = new Point(nSpacer, labelShowing.Bottom + nSpacer / 5);

                buttonCancel.Location = new Point(rc.Right - buttonCancel.Width - nSpacer, rc.Bottom - buttonCancel.Height - nSpacer);
                buttonSelect.Location = new Point(buttonCancel.Left - buttonSelect.Width - nSpacer, buttonCancel.Top);
                buttonNew.Location = new Point(buttonSelect.Left - buttonNew.Width - nSpacer * 3, buttonCancel.Top);

                // The photo list is stretched to the album list's width and down to 20 px above
                // the buttons.
                dlistPhotos.Size = new Size(dlistAlbums.Width, buttonCancel.Top - dlistPhotos.Top - (nSpacer*2));

            }
            catch { }
        }

        public string SelectAlbum(FacebookController Connector)
        {
            try
            {
                controller = Connector;
                session = controller.Session;
                objCurrentUser = session.CurrentUser;

                // Albums are fetched once per call, and every item shares the session cache for
                // its images.
                objCurrentAlbums = objCurrentUser.GetAlbums();
                foreach(FacebookAlbum album in objCurrentAlbums)
                {
                    dlistAlbums.AddItem(new FacebookAlbumItem(album, session.Cache));
                }

                // Starts with no album: the photo list is empty, the label reads "Nothing
                // selected" and Start upload is disabled.
                CurrentAlbum = null;
                SetEnable();

                // Any result except Cancel returns sAlbumID, which buttonSelect_Click sets before
                // closing with OK.
                if (ShowDialog() == DialogResult.Cancel)
                    return string.Empty;
                else
                    return sAlbumID;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return string.Empty;
            }
        }

        private bool IsValidAlbum(string AlbumLink)
        {
            try
            {
                return !AlbumLink.Contains("aid=-");
            }
            catch
            {
                return false;
            }
        }

        private FacebookAlbum CurrentAlbum
        {
            get
            {
                return objCurrentAlbum;
            }
            set
            {
                try
                {
                    // Old state is cleared before loading. If GetPhotos throws, the new album
                    // stays current with an empty photo list, and the error goes to the host.
                    dlistPhotos.ClearItems();
                    objCurrentAlbum = null;
                    objCurrentPhotos = null;
                    labelShowing.Text = "Nothing selected";

                    objCurrentAlbum = value;
                    if (objCurrentAlbum != null)
                    {
                        objCurrentPhotos = objCurrentAlbum.GetPhotos();
                        labelShowing.Text = string.Format("Showing photo album '{0}'", objCurrentAlbum.Name);

                        foreach (FacebookPhoto photo in objCurrentPhotos)
                        {
                            dlistPhotos.AddItem(new FacebookPhotoItem(photo, session.Cache));
                        }
                    }
                    SetEnable();
                }
                catch(Exception ex)
                {
                    controller.PostMessageToHost(ex, true);
                }
            }
        }

        private void SetEnable()
        {
            // Start upload is enabled only while an album is current.
            buttonSelect.Enabled = (objCurrentAlbum != null);
        }

        private void buttonSelect_Click(object sender, EventArgs e)
        {
            try
            {
                // Guards against a Click that arrives with no album current.
                if (objCurrentAlbum == null)
                    return;

                sAlbumID = objCurrentAlbum.ID;
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void dlistAlbums_SelectionChanged(object sender, EventArgs e)
        {
            // A selection that is not an album item, including null, leaves the current album
            // unchanged.
            if (dlistAlbums.SelectedItem is FacebookAlbumItem)
            {
                CurrentAlbum = ((FacebookAlbumItem)dlistAlbums.SelectedItem).Album;
            }
        }

        private void buttonNew_Click(object sender, EventArgs e)
        {
            try
            {
                string sName = Obvivia.ConnectorCommon.FormInputBox.Show(
                    "Create album",
                    "Enter the name for the new album",
                    "New Album",
                    32);
                // A null or empty answer is treated as a cancel.
                if (string.IsNullOrEmpty(sName))
                    return;

                Cursor.Current = Cursors.WaitCursor;
                // The album is created on the server before its item is added to the list. The
                // wait cursor is restored in finally, even when creation fails.
                FacebookAlbum album = session.Albums.CreateAlbum(sName);
                FacebookAlbumItem item = new FacebookAlbumItem(album, session.Cache);
                dlistAlbums.AddItem(item, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
    }
}
