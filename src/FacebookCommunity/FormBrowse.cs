/*
 * A modal picker for photos from the user's own and friends' albums. ShowPhotos fills the friend
 * list and opens the dialog. Choosing a friend sets CurrentUser, which loads that person's albums,
 * and choosing an album sets CurrentAlbum, which loads its photos. Double-clicking a photo
 * downloads a preview into bmpImage and switches nState to Image, and the panel paint handler
 * draws it until Hide photo calls CloseImage. The two get buttons turn photo addresses into
 * MediaStream objects in lstPhotos and close with OK, and SetEnable keeps buttons and labels in
 * step with nState after every change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Obvivia.Interfaces.MediaExchange;
using Obvivia.ConnectorCommon;

namespace Obvivia.FacebookCommunity
{
	//*******************************************************************
	/// <summary>
	/// UI to allow a user to select the images that they want to get
    /// from a photo or web service
	/// </summary>
	//*******************************************************************
	public class FormBrowse : Form
	{
		#region Constructors

		//*******************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		//*******************************************************************
		public FormBrowse()
		{
			InitializeComponent();

			// The preview panel and the security note start hidden; SetEnable and the CurrentUser
			// setter show them when their state calls for it.
			this.panelImage.Visible = false;
			this.labelSecurity.Visible = false;

			this.labelSecurity.Text =
				"This user may have their profile security settings " +
				"set to prevent this or other applications from accessing " +
				"their photos.";

			// Lays out the controls for the designer client size before the form is first shown,
			// because OnResize may not run before then.
			DoResize();
		}

		#endregion

		#region Enums

		//*******************************************************************
		/// <summary>
		/// States
		/// </summary>
		//*******************************************************************
		private enum DisplayState
		{
			/// <summary>
			/// Lists is the enum's zero value, so nState, which is never set at construction,
			/// starts the form in list view.
			/// </summary>
			Lists,
			Image
		}

		#endregion

		#region Fields

		private System.ComponentModel.IContainer components = null;
		private Button buttonSelect;
		private Button buttonCancel;
		private DisplayList dlistPhotos;
		private Button buttonAll;
		private Label labelShowing;
		private DisplayList dlistAlbums;
		private Label labelAlbums;
		private DisplayList dlistFriends;
		private Panel panelImage;
		private Label labelSecurity;
		private Label labelFriends;

		private FacebookUser objUser;
		private FacebookController controller;
		private FacebookSession session;
		/// <summary>
		/// Filled only by the two get buttons just before they close the dialog with OK; ShowPhotos
		/// returns it as an array.
		/// </summary>
		private List<MediaStream> lstPhotos = new List<MediaStream>();
		private DisplayState nState;
		private FacebookUser objCurrentUser;
		private FacebookAlbum[] objCurrentAlbums;
		private FacebookAlbum objCurrentAlbum;
		private FacebookPhoto[] objCurrentPhotos;
		/// <summary>
		/// The preview bitmap: set by OpenImage, drawn by panelImage_Paint, and handed to
		/// GCSupport.SafeDispose by CloseImage and Dispose.
		/// </summary>
		private Bitmap bmpImage;
		private FacebookPhoto objCurrentPhoto;

		#endregion

		#region Designer

		//*******************************************************************
		/// <summary>
		/// Clean up any resources being used
		/// </summary>
		//*******************************************************************
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			// A preview still shown when the dialog closes is released here.
			if (disposing)
				this.bmpImage = GCSupport.SafeDispose(this.bmpImage);
			base.Dispose(disposing);
		}

		//*******************************************************************
		/// <summary>
		/// Create and lay out the controls
		/// </summary>
		//*******************************************************************
		private void InitializeComponent()
		{
			this.buttonSelect = new Button();
			this.buttonCancel = new Button();
			this.buttonAll = new Button();
			this.labelShowing = new Label();
			this.labelAlbums = new Label();
			this.panelImage = new Panel();
			this.dlistFriends = new DisplayList();
			this.dlistAlbums = new DisplayList();
			this.dlistPhotos = new DisplayList();
			this.labelSecurity = new Label();
			this.labelFriends = new Label();
			this.SuspendLayout();
			// 
			// buttonSelect
			// 
			this.buttonSelect.Location = new Point(324, 356);
			this.buttonSelect.Name = "buttonSelect";
			this.buttonSelect.Size = new Size(125, 24);
			this.buttonSelect.TabIndex = 0;
			this.buttonSelect.Text = "Get selected";
			this.buttonSelect.UseVisualStyleBackColor = true;
			this.buttonSelect.Click += new EventHandler(this.buttonSelect_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new Point(472, 356);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(117, 24);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Close";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
			// 
			// buttonAll
			// 
			this.buttonAll.Location = new Point(200, 356);
			this.buttonAll.Name = "buttonAll";
			this.buttonAll.Size = new Size(104, 24);
			this.buttonAll.TabIndex = 9;
			this.buttonAll.Text = "Get all";
			this.buttonAll.UseVisualStyleBackColor = true;
			this.buttonAll.Click += new EventHandler(this.buttonAll_Click);
			// 
			// labelShowing
			// 
			this.labelShowing.AutoSize = true;
			this.labelShowing.Location = new Point(323, 222);
			this.labelShowing.Name = "labelShowing";
			this.labelShowing.Size = new Size(58, 13);
			this.labelShowing.TabIndex = 10;
			this.labelShowing.Text = "<showing>";
			// 
			// labelAlbums
			// 
			this.labelAlbums.AutoSize = true;
			this.labelAlbums.Location = new Point(323, 13);
			this.labelAlbums.Name = "labelAlbums";
			this.labelAlbums.Size = new Size(52, 13);
			this.labelAlbums.TabIndex = 16;
			this.labelAlbums.Text = "<albums>";
			// 
			// panelImage
			// 
			this.panelImage.BackColor = Color.WhiteSmoke;
			this.panelImage.Location = new Point(506, 117);
			this.panelImage.Name = "panelImage";
			this.panelImage.Size = new Size(227, 187);
			this.panelImage.TabIndex = 18;
			this.panelImage.Paint += new PaintEventHandler(this.panelImage_Paint);
			// 
			// dlistFriends
			// 
			this.dlistFriends.BackColor = Color.White;
			this.dlistFriends.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.dlistFriends.IconAspect = 5F;
			this.dlistFriends.IconMargin = 4;
			this.dlistFriends.IconPadding = 0;
			this.dlistFriends.IconSize = 256;
			this.dlistFriends.IsVerticalScroll = true;
			this.dlistFriends.Location = new Point(12, 33);
			this.dlistFriends.Margin = new Padding(3, 4, 3, 4);
			this.dlistFriends.Name = "dlistFriends";
			this.dlistFriends.SelectionMode = DisplayList.SelectMode.Single;
			this.dlistFriends.Size = new Size(224, 271);
			this.dlistFriends.TabIndex = 17;
			this.dlistFriends.SelectionChanged += new EventHandler(this.dlistFriends_SelectionChanged);
			// 
			// dlistAlbums
			// 
			this.dlistAlbums.BackColor = Color.WhiteSmoke;
			this.dlistAlbums.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.dlistAlbums.IconAspect = 1F;
			this.dlistAlbums.IconMargin = 12;
			this.dlistAlbums.IconPadding = 12;
			this.dlistAlbums.IconSize = 100;
			this.dlistAlbums.IsVerticalScroll = false;
			this.dlistAlbums.Location = new Point(323, 33);
			this.dlistAlbums.Margin = new Padding(3, 4, 3, 4);
			this.dlistAlbums.Name = "dlistAlbums";
			this.dlistAlbums.SelectionMode = DisplayList.SelectMode.Single;
			this.dlistAlbums.Size = new Size(358, 167);
			this.dlistAlbums.TabIndex = 15;
			this.dlistAlbums.SelectionChanged += new EventHandler(this.dlistAlbums_SelectionChanged);
			// 
			// dlistPhotos
			// 
			this.dlistPhotos.BackColor = Color.WhiteSmoke;
			this.dlistPhotos.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.dlistPhotos.IconAspect = 1F;
			this.dlistPhotos.IconMargin = 12;
			this.dlistPhotos.IconPadding = 12;
			this.dlistPhotos.IconSize = 100;
			this.dlistPhotos.IsVerticalScroll = true;
			this.dlistPhotos.Location = new Point(323, 242);
			this.dlistPhotos.Margin = new Padding(3, 4, 3, 4);
			this.dlistPhotos.Name = "dlistPhotos";
			this.dlistPhotos.SelectionMode = DisplayList.SelectMode.Multi;
			this.dlistPhotos.Size = new Size(358, 116);
			this.dlistPhotos.TabIndex = 8;
			this.dlistPhotos.DoubleClick += new EventHandler(this.dlistPhotos_DoubleClick);
			this.dlistPhotos.SelectionChanged += new EventHandler(this.dlistPhotos_SelectionChanged);
			// 
			// labelSecurity
			// 
			this.labelSecurity.BackColor = Color.Transparent;
			this.labelSecurity.Location = new Point(443, 204);
			this.labelSecurity.Name = "labelSecurity";
			this.labelSecurity.Size = new Size(278, 75);
			this.labelSecurity.TabIndex = 19;
			this.labelSecurity.Text = "<security>";
			this.labelSecurity.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// labelFriends
			// 
			this.labelFriends.AutoSize = true;
			this.labelFriends.Location = new Point(9, 13);
			this.labelFriends.Name = "labelFriends";
			this.labelFriends.Size = new Size(93, 13);
			this.labelFriends.TabIndex = 20;
			this.labelFriends.Text = "My friends and me";
			// 
			// FormBrowse
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.White;
			this.ClientSize = new Size(734, 462);
			this.Controls.Add(this.labelFriends);
			this.Controls.Add(this.labelSecurity);
			this.Controls.Add(this.panelImage);
			this.Controls.Add(this.dlistFriends);
			this.Controls.Add(this.labelAlbums);
			this.Controls.Add(this.dlistAlbums);
			this.Controls.Add(this.labelShowing);
			this.Controls.Add(this.buttonAll);
			this.Controls.Add(this.dlistPhotos);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonSelect);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new Size(600, 440);
			this.Name = "FormBrowse";
			this.ShowIcon = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Get photos from Facebook";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		#region Overridden procedures

		//*******************************************************************
		/// <summary>
		/// Called by the framework when the form needs to be repainted
		/// </summary>
		//*******************************************************************
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			DrawSupport.DrawDialogCanvas(this, e.Graphics, this.buttonAll);

			// In Image state the panel covers the album and photo lists, so only the panel gets an
			// outline.
			if (this.nState == DisplayState.Lists)
			{
				DrawSupport.Outline(e.Graphics, this.dlistPhotos);
				DrawSupport.Outline(e.Graphics, this.dlistAlbums);
			}
			else
			{
				DrawSupport.Outline(e.Graphics, this.panelImage);
			}
		}

		//*******************************************************************
		/// <summary>
		/// Called by the framework when the form is resized
		/// </summary>
		//*******************************************************************
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			DoResize();
		}

		//*******************************************************************
		/// <summary>
		/// Perform dynamic layout.  Called by both OnResize and after the
		/// constructor runs.
		/// </summary>
		//*******************************************************************
		private void DoResize()
		{
			// The buttons are placed from the bottom-right corner leftwards, 8 px apart. With a
			// client width of 734 and a Cancel width of 117, Cancel's left edge is 734 - 8 - 117 =
			// 609.
			try
			{
				int nMargin = 8;
				Rectangle rect = this.ClientRectangle;
				
				this.buttonCancel.Location = new Point
					(
						rect.Right - nMargin - this.buttonCancel.Width,
						rect.Bottom - nMargin - this.buttonCancel.Height
					);

				this.buttonSelect.Location = new Point
					(
						this.buttonCancel.Left - nMargin - this.buttonSelect.Width,
						this.buttonCancel.Top
					);

				this.buttonAll.Location = new Point
					(
						this.buttonSelect.Left - nMargin - this.buttonAll.Width,
						this.buttonCancel.Top
					);

				// Removes the button row plus three margins and 2 px from the usable height. With
				// a client height of 462 that is 24 + 24 + 2 = 50, so the lists end at 412 and the
				// friend list, whose top is 33, becomes 379 tall.
				rect.Height -= this.buttonCancel.Height + nMargin * 3 + 2;

				this.dlistFriends.Height = rect.Height - this.dlistFriends.Top;
				// The album list stretches to 16 px from the right edge, for example 734 - 323 -
				// 16 = 395, and the photo list takes the same width.
				this.dlistAlbums.Width = rect.Width - this.dlistAlbums.Left - 16;
				this.dlistPhotos.Width = this.dlistAlbums.Width;
				this.dlistPhotos.Height = rect.Height - this.dlistPhotos.Top;

				rect = new Rectangle(this.dlistAlbums.Location, this.dlistAlbums.Size);
				// The security note sits 24 px inside the album list and takes its background
				// colour, so it reads as a message inside the empty list.
				rect.Inflate(-24, -24);
				
				this.labelSecurity.Location = rect.Location;
				this.labelSecurity.Size = rect.Size;
				this.labelSecurity.BackColor = this.dlistAlbums.BackColor;

				// The preview panel covers the whole album and photo area, from the album list's
				// top to the photo list's bottom.
				this.panelImage.Location = this.dlistAlbums.Location;
				this.panelImage.Size = new Size
					(
						this.dlistAlbums.Width,
						this.dlistPhotos.Bottom - this.dlistAlbums.Top
					);

				this.panelImage.Invalidate();
				this.Invalidate();
			}
			catch (Exception oError)
			{
				// Layout errors are shown in a message box, so they do not escape from the
				// constructor or the resize handler.
				MessageBox.Show(oError.Message);
			}
		}

		#endregion

		#region Public methods

		//*******************************************************************
		/// <summary>
		/// Display the UI
		/// </summary>
		//*******************************************************************
		public MediaStream[] ShowPhotos(FacebookController Connector)
		{
			try {
				Cursor.Current = Cursors.WaitCursor;

				controller = Connector;
				this.session = controller.Session;
				this.objUser = this.session.CurrentUser;

				// The signed-in user is added first, ahead of the friends.
				this.dlistFriends.AddItem(new FacebookUserItem(this.objUser, this.session.Cache));

				FacebookUser[] arrUsers = this.objUser.GetFriends();

				foreach (FacebookUser objUser in arrUsers)
				{
					this.dlistFriends.AddItem(new FacebookUserItem(objUser, this.session.Cache));
				}

				// If the list reports a selection once it is filled, that person's albums are
				// loaded now instead of waiting for a selection event.
				FacebookUserItem objItem = (FacebookUserItem) this.dlistFriends.SelectedItem;

				if (objItem != null)
				{
					this.CurrentUser = objItem.User;
				}

				SetEnable();

				Cursor.Current = Cursors.Default;

				// ShowDialog blocks until a handler sets DialogResult. A Cancel result gives null;
				// any other result returns the streams the get buttons collected.
				if (this.ShowDialog() == DialogResult.Cancel) return null;
				else return this.lstPhotos.ToArray();
			}
			finally {
				// Restores the cursor even when loading the friends throws. Such an exception is
				// not caught here and reaches the caller.
				Cursor.Current = Cursors.Default;
			}
		}

		#endregion

		#region Private properties

		private FacebookUser CurrentUser {
			get {
				return this.objCurrentUser;
			}
			set {
				try {
					// The old album is cleared first, which also empties the photo list, and only
					// then the album list, so no photos from the previous person are left on
					// screen.
					if (this.objCurrentUser != null) {
						this.CurrentAlbum = null;
						this.dlistAlbums.ClearItems();
						this.objCurrentUser = null;
						this.objCurrentAlbums = null;
					}

					this.objCurrentUser = value;

					bool fAny = false;

					// A null value leaves the album list empty and fAny false.
					if (this.objCurrentUser != null) {
						this.objCurrentAlbums = this.objCurrentUser.GetAlbums();

						foreach (FacebookAlbum objAlbum in this.objCurrentAlbums) {
							this.dlistAlbums.AddItem(new FacebookAlbumItem(objAlbum, session.Cache));
							fAny = true;
						}
					}

					// The security note shows whenever no album was added, either because the
					// person has none or because the value was null. If GetAlbums throws, this
					// line is skipped and the note keeps its previous visibility.
					this.labelSecurity.Visible = !fAny;

					SetEnable();
				}
				catch (Exception oException) {
					// By this point the new person is already stored, and the album list may be
					// partly filled.
					controller.PostMessageToHost(oException, true);
				}
			}
		}

		//*******************************************************************
		/// <summary>
		/// Get and set the current album
		/// </summary>
		//*******************************************************************
		private FacebookAlbum CurrentAlbum {
			get {
				return this.objCurrentAlbum;
			}
			set {
				try
				{
					// Clearing runs only when an album was already set, so the first selection
					// does not reset the label.
					if (this.objCurrentAlbum != null)
					{
						this.dlistPhotos.ClearItems();
						this.objCurrentAlbum = null;
						this.objCurrentPhotos = null;
						this.labelShowing.Text = "Nothing selected";
					}

					this.objCurrentAlbum = value;

					if (this.objCurrentAlbum != null)
					{
						// SetEnable, called below, writes labelShowing again from objCurrentAlbum
						// while the form is in list state.
						this.objCurrentPhotos = this.objCurrentAlbum.GetPhotos();

						this.labelShowing.Text =
							string.Format
								(
									"Showing the photoset '{0}'",
									this.objCurrentAlbum.Name
								);
						
						foreach (FacebookPhoto objPhoto in this.objCurrentPhotos)
						{
							this.dlistPhotos.AddItem(new FacebookPhotoItem(objPhoto, session.Cache));
						}
					}

					SetEnable();
				}
				catch (Exception oException)
				{
					controller.PostMessageToHost(oException, true);
				}
			}
		}

		#endregion

		#region Functions

		//*******************************************************************
		/// <summary>
		/// Open an image and show it to the user so they can decide if they
		/// want to grab it or not
		/// </summary>
		//*******************************************************************
		private void OpenImage()
		{
			try
			{
				FacebookPhotoItem objItem = (FacebookPhotoItem) this.dlistPhotos.SelectedItem;

				// With no photo selected the double-click does nothing.
				if (objItem == null) return;

				this.Cursor = Cursors.WaitCursor;
				this.objCurrentPhoto = objItem.Photo;
                // If the download throws, nState stays Lists and the panel stays hidden, so the
                // paint handler never runs without a bitmap.
                this.bmpImage = this.objCurrentPhoto.Picture.DownloadImage();
				// The state changes only after a successful download.
				this.nState = DisplayState.Image;

				SetEnable();
			}
			catch (Exception oException)
			{
				// A failed download is passed to the host, and the dialog stays on the lists.
				controller.PostMessageToHost(oException, true);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		//*******************************************************************
		/// <summary>
		/// Close the image that the user was looking at
		/// </summary>
		//*******************************************************************
		private void CloseImage()
		{
			// The field takes SafeDispose's result, and the state returns to Lists so SetEnable
			// hides the panel.
			this.bmpImage = GCSupport.SafeDispose(this.bmpImage);
			this.objCurrentPhoto = null;
			this.nState = DisplayState.Lists;

			SetEnable();
		}

		//*******************************************************************
		/// <summary>
		/// Set the button, control and label state
		/// </summary>
		//*******************************************************************
		private void SetEnable()
		{
			if (this.nState == DisplayState.Lists)
			{
				this.panelImage.Visible = false;

				this.buttonCancel.Text = "Close";
				this.buttonAll.Visible = true;
				this.buttonSelect.Visible = true;

				// Get selected needs at least one selected photo, and Get all needs at least one
				// photo in the list.
				this.buttonSelect.Enabled = this.dlistPhotos.SelectedItems.Length > 0;
				this.buttonAll.Enabled = this.dlistPhotos.AllItems.Length > 0;

				if (this.objCurrentUser == null) {
					this.labelAlbums.Text = "Not showing any albums";
				}
				else {
					this.labelAlbums.Text = "Showing the albums for " + this.objCurrentUser.Name;
				}

				if (this.objCurrentAlbum == null)
				{
					this.labelShowing.Text = "Not showing any photos";
				}
				else
				{
					this.labelShowing.Text = "Showing the photo in the album " + this.objCurrentAlbum.Name;
				}
			}
			else
			{
				// In Image state the get buttons are hidden and the Close button is reused as Hide
				// photo; buttonCancel_Click tells the two apart by nState.
				this.panelImage.Visible = true;

				this.buttonCancel.Text = "Hide photo";
				this.buttonAll.Visible = false;
				this.buttonSelect.Visible = false;

				this.labelAlbums.Text =
					"Showing photo (click 'Hide photo' to return to the previous view).";
			}

			// Repaints the form so OnPaint draws the outlines that fit the new state.
			this.Invalidate();
		}

		#endregion

		#region Event handlers

		//*******************************************************************
		/// <summary>
		/// User wants to get the selected photos
		/// </summary>
		//*******************************************************************
		private void buttonSelect_Click(object sender, EventArgs e)
		{
			try
			{
				FacebookPhoto objPhoto;
	            MediaStream objImage;

				// Streams from an earlier try that failed part way are dropped first.
				this.lstPhotos.Clear();
				// Only FacebookPhotoItem entries are collected; any other item type is skipped.
				foreach (DisplayListItem objItem in this.dlistPhotos.SelectedItems)
				{
					if (objItem is FacebookPhotoItem)
					{
						objPhoto = ((FacebookPhotoItem) objItem).Photo;
						// The Uri constructor throws on a malformed address. The error is shown
						// and the dialog stays open.
						objImage = new MediaStream(new System.Uri(objPhoto.Picture.URL), objPhoto.Name);
                        this.lstPhotos.Add(objImage);
					}
				}

				// Setting DialogResult closes the modal dialog, and ShowDialog in ShowPhotos
				// returns OK.
				this.DialogResult = DialogResult.OK;
			}
			catch (Exception oError)
			{
				MessageBox.Show(oError.Message);
			}
		}

		//*******************************************************************
		/// <summary>
		/// Get all of the photos form the photo set
		/// </summary>
		//*******************************************************************
		private void buttonAll_Click(object sender, EventArgs e)
		{
			try
			{
				FacebookPhoto objPhoto;
				MediaStream objImage;

				this.lstPhotos.Clear();
				// Takes every photo in the current album, whatever is selected.
				foreach (DisplayListItem objItem in this.dlistPhotos.AllItems)
				{
					if (objItem is FacebookPhotoItem)
					{
						objPhoto = ((FacebookPhotoItem) objItem).Photo;
						// The same rule applies here: a bad address stops the loop.
						objImage = new MediaStream(new System.Uri(objPhoto.Picture.URL), objPhoto.Name);
						this.lstPhotos.Add(objImage);
					}
				}

				this.DialogResult = DialogResult.OK;
			}
			catch (Exception oError)
			{
				MessageBox.Show(oError.Message);
			}
		}

		//*******************************************************************
		/// <summary>
		/// The selection changed
		/// </summary>
		//*******************************************************************
		private void dlistPhotos_SelectionChanged(object sender, EventArgs e)
		{
			SetEnable();
		}

		//*******************************************************************
		/// <summary>
		/// Double clicked on the list
		/// </summary>
		//*******************************************************************
		private void dlistPhotos_DoubleClick(object sender, EventArgs e)
		{
			OpenImage();
		}

		//*******************************************************************
		/// <summary>
		/// The selection changed
		/// </summary>
		//*******************************************************************
		private void dlistAlbums_SelectionChanged(object sender, EventArgs e)
		{
			// A selection of another item type, or no selection, leaves the current album
			// unchanged.
			if (this.dlistAlbums.SelectedItem is FacebookAlbumItem)
			{
				this.CurrentAlbum = ((FacebookAlbumItem) this.dlistAlbums.SelectedItem).Album;
			}
		}

		//*******************************************************************
		/// <summary>
		/// The selection changed
		/// </summary>
		//*******************************************************************
		private void dlistFriends_SelectionChanged(object sender, EventArgs e)
		{
			if (this.dlistFriends.SelectedItem is FacebookUserItem)
			{
				// Setting CurrentUser reloads the album list and clears the photos of the previous
				// album.
				this.CurrentUser = ((FacebookUserItem) this.dlistFriends.SelectedItem).User;
			}
		}

		//*******************************************************************
		/// <summary>
		/// Draw the image panel
		/// </summary>
		//*******************************************************************
		private void panelImage_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				Graphics oGraphics = e.Graphics;
				Rectangle rect = this.panelImage.ClientRectangle;
				// The title and image are drawn inside a 16 px inset from the panel edges.
				Rectangle rectAll = Rectangle.Inflate(rect, -16, -16);

				//*******************************************************************
				// Draw photo title as necessary
				//*******************************************************************
				if (! string.IsNullOrEmpty(this.objCurrentPhoto.Name))
				{
					Size szText =
						Size.Ceiling(
							oGraphics.MeasureString
							(
								this.objCurrentPhoto.Name,
								panelImage.Font,
								rectAll.Width
							)
						);

					// The title may use at most a quarter of the inset height. Text taller than
					// that is cut off, and LineLimit with EllipsisCharacter ends the last whole
					// line with an ellipsis.
					if (szText.Height > rectAll.Height / 4)
					{
						szText.Height = rectAll.Height / 4;
					}

					Rectangle rectText =
						new Rectangle
						(
							rectAll.Left,
							rectAll.Bottom - szText.Height,
							rectAll.Width,
							szText.Height
						);

					StringFormat oFormat = new StringFormat(StringFormatFlags.LineLimit);
					oFormat.Trimming = StringTrimming.EllipsisCharacter;
					oFormat.Alignment = StringAlignment.Center;

					oGraphics.DrawString
					(
						this.objCurrentPhoto.Name,
						this.panelImage.Font,
						Brushes.DimGray,
						rectText,
						oFormat
					);
					oFormat.Dispose();

					// The image area shrinks by the title height plus an 8 px gap.
					rectAll.Height -= szText.Height + 8;
				}

				//*******************************************************************
				// Calculate image rect preserving aspect ratio
				//*******************************************************************
				int nPadding = 8;

				Rectangle rectImage = Rectangle.Inflate(rectAll, -nPadding, -nPadding);
				// The image is fitted inside the area and keeps its aspect ratio. For an 800×600
				// bitmap (1.333) in a 300×200 area (1.5), the else branch runs: the width becomes
				// 200 × 1.333 = 266, and X moves right by (300 - 266) / 2 = 17.
				float fSrcAspect = (float) this.bmpImage.Width / (float) this.bmpImage.Height;
				float fDstAspect = (float) rectImage.Width / (float) rectImage.Height;

				// Images relatively wider than the area are fitted to its width and centred
				// vertically.
				if (fSrcAspect > fDstAspect)
				{
					int nImgHeight = (int) ((float) rectImage.Width / fSrcAspect);

					rectImage.Y += (rectImage.Height - nImgHeight) / 2;
					rectImage.Height = nImgHeight;
				}
				else
				{
					int nImgWidth = (int) ((float) rectImage.Height * fSrcAspect);

					rectImage.X += (rectImage.Width - nImgWidth) / 2;
					rectImage.Width = nImgWidth;
				}

				// Rebuilds the 8 px white frame around the fitted image, so the frame hugs the
				// photo instead of filling the whole area.
				rectAll = Rectangle.Inflate(rectImage, nPadding, nPadding);

				//*******************************************************************
				// Draw photo image
				//*******************************************************************
				oGraphics.FillRectangle(Brushes.White, rectAll);
				oGraphics.DrawImage(this.bmpImage, rectImage);
				oGraphics.DrawRectangle(Pens.Silver, rectAll);
			}
			catch (Exception oException)
			{
				// Any error while painting, such as a missing photo or bitmap, is logged instead
				// of being thrown from the paint handler.
				MediaErrorLog.Show(oException);
			}
		}

		//*******************************************************************
		/// <summary>
		/// Close was clicked
		/// </summary>
		//*******************************************************************
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			// In Image state the button only hides the preview and the dialog stays open.
			if (this.nState == DisplayState.Image)
			{
				CloseImage();
				return;
			}

			// Any other time it ends the dialog, so ShowPhotos returns null.
			this.DialogResult = DialogResult.Cancel;
		}

		#endregion
	}
}
