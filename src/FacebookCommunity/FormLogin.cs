/*
 * Runs the OAuth login dialog in an embedded browser and reads an access token or an error from
 * the redirect. Login builds the dialog URL, navigates to it and shows the form modally. Each
 * finished navigation is checked against the result host; on a match, the URL's parameters fill
 * the public fields. A token closes the form with OK and an error closes it with Cancel; anything
 * else leaves it open for the next page.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obvivia.FacebookCommunity
{
    public partial class FormLogin : Form
    {
        /// <summary>
        /// Placeholders take the app ID, the permission list and the redirect URL. response_type
        /// asks for both code and token (%20 is a space). FACEBOOK_BASE_URL, where set, points both
        /// addresses at another server, such as a stand-in.
        /// </summary>
        private string sLoginURL = (Environment.GetEnvironmentVariable("FACEBOOK_BASE_URL") ?? "https://www.facebook.com/") + "dialog/oauth?client_id={0}&scope={1}&response_type=code%20token&redirect_uri={2}";
        private string sResultURL = (Environment.GetEnvironmentVariable("FACEBOOK_BASE_URL") ?? "http://connector-services.example/") + "CoreServices/facebookauthresponse.htm";
        private string sPermissions = "user_about_me,user_photos,read_friendlists,read_stream,publish_stream";
        private string sSession = string.Empty;

        /// <summary>
        /// Filled from the redirect's parameters; ExpiresIn stays "0" unless the redirect carries
        /// expires_in.
        /// </summary>
        public string AccessToken = string.Empty;
        public string ExpiresIn = "0";
        public string Error = string.Empty;
        public string ErrorDescription = string.Empty;

        public FormLogin()
        {
            InitializeComponent();
            this.Icon = FacebookController.AppIcon;
        }

        private void wbFacebookLogin_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            try
            {
                // Logs only scheme, host and path, without the query or fragment.
                Console.WriteLine(e.Url.GetLeftPart(UriPartial.Path));
                // A lowercased substring match on the host, so pages of the login server itself
                // pass through untouched.
                if (e.Url.Host.ToLower().Contains(new Uri(sResultURL).Host))
                {
                    string url = e.Url.ToString();
                    string sParam = string.Empty;
                    // Parameters may come after '?', after the '#' fragment, or both; '?' is
                    // checked first, and a fragment after it is read as more parameters.
                    int nPos = url.IndexOf("?");
                    if(nPos < 0)
                        nPos = url.IndexOf("#");
                    if (nPos >= 0)
                        sParam = url.Substring(nPos + 1).Replace('#', '&');

                    // ParseQueryString URL-decodes the values, and keys other than the four below
                    // are ignored.
                    System.Collections.Specialized.NameValueCollection qs = System.Web.HttpUtility.ParseQueryString(sParam);
                    foreach (string k in qs.AllKeys)
                    {
                        switch (k)
                        {
                            case "access_token": AccessToken = qs.Get(k); break;
                            case "expires_in": ExpiresIn = qs.Get(k); break;
                            case "error": Error = qs.Get(k); break;
                            case "error_description": ErrorDescription = qs.Get(k); break;
                        }
                    }

                    if (!string.IsNullOrEmpty(AccessToken))
                    {
                        // Setting DialogResult on a modal form closes it, and ShowDialog in Login
                        // returns this value.
                        DialogResult = DialogResult.OK;
                    }
                    else if(!string.IsNullOrEmpty(Error))
                    {
                        DialogResult = DialogResult.Cancel;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is shown, but the dialog stays open.
                MessageBox.Show(ex.Message);
            }
        }

        public bool Login(string AppID)
        {
            try
            {
                string sURL = string.Format(sLoginURL, AppID, sPermissions, sResultURL);
                wbFacebookLogin.Navigate(sURL);
                // Returns true only when a token was found. Closing the window any other way, or
                // an exception, gives false.
                return (ShowDialog() == DialogResult.OK);
            }
            catch
            {
                return false;
            }
        }
    }
}
