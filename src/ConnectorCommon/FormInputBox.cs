/*
 * A modal text-input dialog, offered through static helpers that each create the form, show it and
 * dispose it. Every helper goes through InternalShow. InternalShow fills in the caption, prompt,
 * starting text and length limit before ShowDialog, and copies the typed text back unless the
 * dialog was cancelled. The OK button is kept disabled while the box is empty, rechecked on load
 * and on every text change. Enter and Escape map to OK and Cancel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obvivia.ConnectorCommon
{
	public class FormInputBox : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Label labelPrompt;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.TextBox txtInput;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public FormInputBox()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormInputBox));
            this.labelPrompt = new System.Windows.Forms.Label();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.txtInput = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // labelPrompt
            // 
            this.labelPrompt.BackColor = System.Drawing.Color.Transparent;
            this.labelPrompt.ForeColor = System.Drawing.Color.Black;
            this.labelPrompt.Location = new System.Drawing.Point(6, 8);
            this.labelPrompt.Name = "labelPrompt";
            this.labelPrompt.Size = new System.Drawing.Size(394, 32);
            this.labelPrompt.TabIndex = 7;
            this.labelPrompt.Text = "<prompt>";
            this.labelPrompt.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cmdOK
            // 
            this.cmdOK.BackColor = System.Drawing.SystemColors.Control;
            this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.cmdOK.ForeColor = System.Drawing.Color.Black;
            this.cmdOK.Location = new System.Drawing.Point(240, 82);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(76, 22);
            this.cmdOK.TabIndex = 1;
            this.cmdOK.Text = "OK";
            this.cmdOK.UseVisualStyleBackColor = false;
            // 
            // cmdCancel
            // 
            this.cmdCancel.BackColor = System.Drawing.Color.White;
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.ForeColor = System.Drawing.Color.Black;
            this.cmdCancel.Location = new System.Drawing.Point(322, 82);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(76, 22);
            this.cmdCancel.TabIndex = 2;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = false;
            // 
            // txtInput
            // 
            this.txtInput.Location = new System.Drawing.Point(8, 40);
            this.txtInput.MaxLength = 1024;
            this.txtInput.Name = "txtInput";
            this.txtInput.Size = new System.Drawing.Size(392, 20);
            this.txtInput.TabIndex = 0;
            this.txtInput.TextChanged += new System.EventHandler(this.txtInput_TextChanged);
            // 
            // FormInputBox
            // 
            this.AcceptButton = this.cmdOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(410, 111);
            this.Controls.Add(this.txtInput);
            this.Controls.Add(this.labelPrompt);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormInputBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "User Input";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                // Exceptions from painting the base form or the canvas are swallowed, so a drawing
                // failure never leaves the paint event.
                base.OnPaint(e);
                DrawSupport.DrawDialogCanvas(this, e.Graphics, cmdCancel);
            }
            catch { }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            SetEnable();
        }

        void SetPasswordChar()
        {
            txtInput.PasswordChar = '*';
        }

        void SetEnable()
        {
            // OK is enabled only while the box holds at least one character. A supplied initial
            // value counts, because InternalShow sets the text before ShowDialog raises OnLoad.
            cmdOK.Enabled = !string.IsNullOrEmpty(txtInput.Text);
        }

        bool InternalShow(string Caption, string Prompt, ref string Result, int MaxLength)
        {
            // A null or empty caption keeps the designer title.
            if (!string.IsNullOrEmpty(Caption))
                this.Text = Caption;

            labelPrompt.Text = Prompt;
            txtInput.Text = Result;
            // Replaces the designer limit of 1024 with the caller's value.
            txtInput.MaxLength = MaxLength;
            // Only Cancel counts as refusal, and on Cancel Result keeps the caller's value. Any
            // other dialog result copies the box text back.
            if (this.ShowDialog() == DialogResult.Cancel)
                return false;

            Result = txtInput.Text;
            return true;
        }

        public static bool Show(string Caption, string Prompt, ref string Result, int MaxLength)
        {
            using (FormInputBox frmDlg = new FormInputBox())
                return frmDlg.InternalShow(Caption, Prompt, ref Result, MaxLength);
        }

        public static bool ShowPassword(string Caption, string Prompt, ref string Result, int MaxLength)
        {
            using (FormInputBox frmDlg = new FormInputBox())
            {
                // The mask must be set before InternalShow, which blocks inside ShowDialog until
                // the dialog closes.
                frmDlg.SetPasswordChar();
                return frmDlg.InternalShow(Caption, Prompt, ref Result, MaxLength);
            }
        }

        public static string Show(string Caption, string Prompt, string InitialValue, int MaxLength)
        {
            using (FormInputBox frmDlg = new FormInputBox())
            {
                string strInput = InitialValue;
                // A cancelled dialog yields an empty string rather than the initial value.
                if (!frmDlg.InternalShow(Caption, Prompt, ref strInput, MaxLength))
                    return "";
                else return strInput;
            }
        }

        private void txtInput_TextChanged(object sender, EventArgs e)
        {
            try
            {
                SetEnable();
            }
            catch { }
        }
    }
}
