namespace Obvivia.FacebookCommunity
{
    partial class FormStartUpload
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
            this.buttonSelect = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelShowing = new System.Windows.Forms.Label();
            this.labelAlbums = new System.Windows.Forms.Label();
            this.buttonNew = new System.Windows.Forms.Button();
            this.dlistAlbums = new Obvivia.ConnectorCommon.DisplayList();
            this.dlistPhotos = new Obvivia.ConnectorCommon.DisplayList();
            this.SuspendLayout();
            // 
            // buttonSelect
            // 
            this.buttonSelect.Location = new System.Drawing.Point(281, 411);
            this.buttonSelect.Name = "buttonSelect";
            this.buttonSelect.Size = new System.Drawing.Size(125, 24);
            this.buttonSelect.TabIndex = 0;
            this.buttonSelect.Text = "Start upload";
            this.buttonSelect.UseVisualStyleBackColor = true;
            this.buttonSelect.Click += new System.EventHandler(this.buttonSelect_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(450, 411);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(84, 24);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // labelShowing
            // 
            this.labelShowing.AutoSize = true;
            this.labelShowing.Location = new System.Drawing.Point(114, 205);
            this.labelShowing.Name = "labelShowing";
            this.labelShowing.Size = new System.Drawing.Size(58, 13);
            this.labelShowing.TabIndex = 20;
            this.labelShowing.Text = "<showing>";
            // 
            // labelAlbums
            // 
            this.labelAlbums.AutoSize = true;
            this.labelAlbums.Location = new System.Drawing.Point(114, 10);
            this.labelAlbums.Name = "labelAlbums";
            this.labelAlbums.Size = new System.Drawing.Size(263, 13);
            this.labelAlbums.TabIndex = 21;
            this.labelAlbums.Text = "Select a photo album into which to upload your photos";
            // 
            // buttonNew
            // 
            this.buttonNew.Location = new System.Drawing.Point(69, 411);
            this.buttonNew.Name = "buttonNew";
            this.buttonNew.Size = new System.Drawing.Size(161, 24);
            this.buttonNew.TabIndex = 22;
            this.buttonNew.Text = "Create a new album";
            this.buttonNew.UseVisualStyleBackColor = true;
            this.buttonNew.Click += new System.EventHandler(this.buttonNew_Click);
            // 
            // dlistAlbums
            // 
            this.dlistAlbums.BackColor = System.Drawing.Color.White;
            this.dlistAlbums.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dlistAlbums.IconAspect = 1F;
            this.dlistAlbums.IconMargin = 12;
            this.dlistAlbums.IconPadding = 12;
            this.dlistAlbums.IconSize = 100;
            this.dlistAlbums.IsVerticalScroll = false;
            this.dlistAlbums.Location = new System.Drawing.Point(117, 27);
            this.dlistAlbums.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.dlistAlbums.Name = "dlistAlbums";
            this.dlistAlbums.SelectionMode = Obvivia.ConnectorCommon.DisplayList.SelectMode.Single;
            this.dlistAlbums.Size = new System.Drawing.Size(385, 167);
            this.dlistAlbums.TabIndex = 23;
            this.dlistAlbums.SelectionChanged += new System.EventHandler(this.dlistAlbums_SelectionChanged);
            // 
            // dlistPhotos
            // 
            this.dlistPhotos.BackColor = System.Drawing.Color.White;
            this.dlistPhotos.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dlistPhotos.IconAspect = 1F;
            this.dlistPhotos.IconMargin = 12;
            this.dlistPhotos.IconPadding = 12;
            this.dlistPhotos.IconSize = 100;
            this.dlistPhotos.IsVerticalScroll = true;
            this.dlistPhotos.Location = new System.Drawing.Point(117, 222);
            this.dlistPhotos.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.dlistPhotos.Name = "dlistPhotos";
            this.dlistPhotos.SelectionMode = Obvivia.ConnectorCommon.DisplayList.SelectMode.Multi;
            this.dlistPhotos.Size = new System.Drawing.Size(376, 159);
            this.dlistPhotos.TabIndex = 19;
            // 
            // FormStartUpload
            // 
            this.AcceptButton = this.buttonSelect;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(734, 462);
            this.Controls.Add(this.dlistAlbums);
            this.Controls.Add(this.buttonNew);
            this.Controls.Add(this.labelAlbums);
            this.Controls.Add(this.labelShowing);
            this.Controls.Add(this.dlistPhotos);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSelect);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(700, 500);
            this.Name = "FormStartUpload";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Select Facebook photo album";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonSelect;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelShowing;
        private ConnectorCommon.DisplayList dlistPhotos;
        private System.Windows.Forms.Label labelAlbums;
        private System.Windows.Forms.Button buttonNew;
        private ConnectorCommon.DisplayList dlistAlbums;
    }
}
