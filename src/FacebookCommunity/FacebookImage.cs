using System.Drawing;
using System.IO;

namespace Obvivia.FacebookCommunity {
	//*******************************************************************
	/// <summary>
	/// An image that is hosted at Facebook
	/// </summary>
	//*******************************************************************
	public class FacebookImage {
		private FacebookSession objSession;
		private string sURL;

		//*******************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		//*******************************************************************
		public FacebookImage(FacebookSession Host, string TargetURL)
		{
			//*******************************************************************
			// Save passed arguments
			//*******************************************************************
			this.objSession = Host;
			// The address is stored exactly as given. FormBrowse later builds a Uri from it, which
			// throws if it is malformed.
			this.sURL = TargetURL;
		}

		#region Public Properties

		//*******************************************************************
		/// <summary>
		/// The URL to the image
		/// </summary>
		//*******************************************************************
		public string URL
		{
			get {
				return this.sURL;
			}
		}

		#endregion

		#region Public functions

		//*******************************************************************
		/// <summary>
		/// Download the image and return it as a bitmap
		/// </summary>
		//*******************************************************************
		public Bitmap DownloadImage() {
            // The image is fetched through the session cache rather than directly. The second
            // argument is passed through to the cache unchanged.
            byte[] aData = this.objSession.Cache.DownloadData(this.sURL, 300);

            // The data is decoded from memory, and the cast assumes the decoded image is a
            // Bitmap. The stream stays open for the bitmap's lifetime, as GDI+ requires.
            return (Bitmap)Bitmap.FromStream(new MemoryStream(aData));
		}

		#endregion
	}
}
