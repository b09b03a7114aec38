/*
 * Adapts a Facebook session to the MediaController host interface. It publishes two invoke points,
 * browse and upload, and maps incoming invoke requests by name to BrowseInvoke or UploadInvoke
 * operations. Settings are kept in a SettingsContainer and passed to the host as Base64 text.
 * Session activity is forwarded to the host as logged errors. The logo bitmap and the shared
 * application icon are loaded from embedded resources at construction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Obvivia.Interfaces.MediaExchange;
using Obvivia.ConnectorCommon;

namespace Obvivia.FacebookCommunity 
{
    public class FacebookController : MediaController
    {
        /// <summary>
        /// These names are both published in InvokePoints and matched in CreateInvokeHandler, so
        /// both places must use the same constants.
        /// </summary>
        private const string InvokeBrowse = "FaceboookBrowse";
        private const string InvokeUpload = "FaceboookUpload";

        #region Lifetime

        public FacebookController()
            : this(true)
        {
        }

        /// <summary>
        /// NewDomain controls the process-wide WinForms setup. SetCompatibleTextRenderingDefault
        /// must run before the first window is created, or it throws.
        /// </summary>
        public FacebookController(bool NewDomain)
        {
            // Initialize UI settings
            if (NewDomain)
            {
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            }

            // Configure the Facebook session
            objSession.ActivityLogged += new FacebookActivityLogHandler(HandleFacebookLogged);

            // Load resources
            const string strLogoPath  = "Obvivia.FacebookCommunity.FacebookLogo.png";
            // The logo resource is required: if it is missing the stream is null and FromStream
            // throws, so construction fails. The stream stays open for the bitmap's lifetime, as
            // GDI+ requires.
            bmpLogo = (System.Drawing.Bitmap)(System.Drawing.Bitmap.FromStream(this.GetType().Assembly.GetManifestResourceStream(strLogoPath)));

            // The icon is optional: if it cannot be loaded, the error is ignored and AppIcon keeps
            // its earlier value, which is null on the first construction.
            try
            {
                const string strIconPath = "Obvivia.FacebookCommunity.Resources.App.ico";
                using (System.IO.Stream dat = this.GetType().Assembly.GetManifestResourceStream(strIconPath))
                {
                    icoApp = new System.Drawing.Icon(dat);
                }
            }
            catch
            {
            }
            
        }

        /// <summary>
        /// The exception from the session is wrapped in a LogErrorMessage and posted to the host.
        /// </summary>
        private void HandleFacebookLogged(FacebookSession Session, Exception ex)
        {
            PostMessageToHost(new LogErrorMessage(ex, true));
        }

        /// <summary>
        /// Only the per-instance logo is disposed here. The icon is static and shared, so it is
        /// left alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                bmpLogo = GCSupport.SafeDispose(bmpLogo);
            base.Dispose(disposing);
        }

        #endregion
		#region Session Data + Security

        /// <summary>
        /// One session for each controller instance, shared by the browse and upload operations
        /// through the Session property.
        /// </summary>
        private FacebookSession objSession = new FacebookSession();
        public FacebookSession Session
        {
            get
            {
                return objSession;
            }
        }

        #endregion
        #region MediaController Overrides

        public override string ControllerName
        {
            get
            {
                return "Valvono Facebook Connector";
            }
        }

        public override string ShortName
        {
            get
            {
                return "Facebook";
            }
        }

        public override string LicenseID
        {
            get
            {
                return "ValvonoFacebookController";
            }
        }

        protected override string LicenseSecret
        {
            get
            {
                return "LICENSE_SECRET_PLACEHOLDER";
            }
        }

        public override string VendorNotice
        {
            get
            {
                return "Valvono, Inc.";
            }
        }


		#endregion
        #region Settings + Persistence

        /// <summary>
        /// Values exist only in memory here. The host reads and writes them as one Base64 string
        /// through the Settings property.
        /// </summary>
        private SettingsContainer settings = new SettingsContainer();

        /// <summary>
        /// The getter encodes the current values on every read. The setter replaces all values, and
        /// malformed input is logged by Load instead of thrown.
        /// </summary>
        public override string Settings
        {
            get
            {
                return settings.ToBase64();
            }
            set
            {
                settings.Load(value);
            }
        }

		#endregion
        #region Resources

        private System.Drawing.Bitmap bmpLogo;
        internal System.Drawing.Bitmap Logo
        {
            get
            {
                return bmpLogo;
            }
        }

        /// <summary>
        /// Static, so every controller instance shares one icon, and each construction replaces it.
        /// </summary>
        private static System.Drawing.Icon icoApp;
        internal static System.Drawing.Icon AppIcon
        {
            get
            {
                return icoApp;
            }
        }

		#endregion
        #region Invoke Point Management

        /// <summary>
        /// A new array is built on every read. Both points use the logo as their icon, so Logo must
        /// still be undisposed when this is read.
        /// </summary>
        public override MediaInvokePoint[] InvokePoints
        {
            get
            {
                List<MediaInvokePoint> lst = new List<MediaInvokePoint>();

                // Browse
                {
                    MediaInvokePoint point = new MediaInvokePoint(InvokeBrowse);
                    point.Title = "Browse Facebook";
                    point.Description = "Show me the photos that I or my friends have on Facebook.";
                    // Browse is in the Share group and sends media from the controller to the
                    // host.
                    point.SinkGroup = MediaInvokeGroup.Share;
                    point.Direction = InvokeStreamDirection.FromController;
                    point.SetIcon(this.Logo);
                    lst.Add(point);
                }

                // Upload
                {
                    MediaInvokePoint point = new MediaInvokePoint(InvokeUpload);
                    point.Title = "Share at Facebook";
                    point.Description = "Share with my friends and family using Facebook.";
                    // Upload is in the DocumentControl group and receives media streams from the
                    // host.
                    point.SinkGroup = MediaInvokeGroup.DocumentControl;
                    point.Direction = InvokeStreamDirection.ToController;
                    point.SetIcon(this.Logo);
                    lst.Add(point);
                }


                // Return list
                return lst.ToArray();
            }
        }

        /// <summary>
        /// The operation ID from the message is passed to the new operation. For uploads, the
        /// streams from the message are passed as well.
        /// </summary>
        protected override MediaOperation CreateInvokeHandler(InvokeRequestMessage Message)
        {
            if (Message.InvokePoint == InvokeBrowse)
            {
                return new BrowseInvoke(this, Message.OperationID);
            }
            else if (Message.InvokePoint == InvokeUpload)
            {
                return new UploadInvoke(this, Message.OperationID, Message.Streams);
            }
            else
            {
                // An invoke point name that matches neither constant is rejected with an
                // exception.
                throw new Exception("Invalid invoke point");
            }
        }

        /// <summary>
        /// The browse and upload operations call this before showing any form, and stop when it
        /// returns false.
        /// </summary>
        public bool VerifyLogin()
        {
            return objSession.CheckLogin();
        }

		#endregion
    }
}
