namespace Obvivia.FacebookCommunity
{
    partial class FormLogin
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.wbFacebookLogin = new System.Windows.Forms.WebBrowser();
            this.labelDisclaimer = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // wbFacebookLogin
            // 
            this.wbFacebookLogin.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wbFacebookLogin.Location = new System.Drawing.Point(0, 0);
            this.wbFacebookLogin.MinimumSize = new System.Drawing.Size(20, 20);
            this.wbFacebookLogin.Name = "wbFacebookLogin";
            this.wbFacebookLogin.ScrollBarsEnabled = false;
            this.wbFacebookLogin.Size = new System.Drawing.Size(990, 557);
            this.wbFacebookLogin.TabIndex = 1;
            this.wbFacebookLogin.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.wbFacebookLogin_Navigated);
            // 
            // labelDisclaimer
            // 
            this.labelDisclaimer.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labelDisclaimer.Location = new System.Drawing.Point(0, 557);
            this.labelDisclaimer.Name = "labelDisclaimer";
            this.labelDisclaimer.Size = new System.Drawing.Size(990, 18);
            this.labelDisclaimer.TabIndex = 24;
            this.labelDisclaimer.Text = "This product uses the Facebook Graph API but is not endorsed or certified by Face" +
                "book.";
            this.labelDisclaimer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // FormLogin
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(990, 575);
            this.Controls.Add(this.wbFacebookLogin);
            this.Controls.Add(this.labelDisclaimer);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLogin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Facebook login";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.WebBrowser wbFacebookLogin;
        private System.Windows.Forms.Label labelDisclaimer;
    }
}
