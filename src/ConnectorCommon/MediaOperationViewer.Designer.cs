namespace Obvivia.ConnectorCommon
{
    partial class MediaOperationViewer
    {
        /// <summary> 
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置受控資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 元件設計工具產生的程式碼

        /// <summary> 
        /// 設計工具支援所需的方法 - 不要使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MediaOperationViewer));
            this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.picAbort = new System.Windows.Forms.PictureBox();
            this.picCheck = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picAbort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCheck)).BeginInit();
            this.SuspendLayout();
            // 
            // vScrollBar1
            // 
            this.vScrollBar1.Dock = System.Windows.Forms.DockStyle.Right;
            this.vScrollBar1.Location = new System.Drawing.Point(227, 0);
            this.vScrollBar1.Name = "vScrollBar1";
            this.vScrollBar1.Size = new System.Drawing.Size(19, 209);
            this.vScrollBar1.TabIndex = 0;
            this.vScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollBar1_Scroll);
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // picAbort
            // 
            this.picAbort.Image = ((System.Drawing.Image)(resources.GetObject("picAbort.Image")));
            this.picAbort.Location = new System.Drawing.Point(126, 96);
            this.picAbort.Name = "picAbort";
            this.picAbort.Size = new System.Drawing.Size(16, 16);
            this.picAbort.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picAbort.TabIndex = 11;
            this.picAbort.TabStop = false;
            this.picAbort.Visible = false;
            // 
            // picCheck
            // 
            this.picCheck.Image = ((System.Drawing.Image)(resources.GetObject("picCheck.Image")));
            this.picCheck.Location = new System.Drawing.Point(104, 96);
            this.picCheck.Name = "picCheck";
            this.picCheck.Size = new System.Drawing.Size(16, 16);
            this.picCheck.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picCheck.TabIndex = 10;
            this.picCheck.TabStop = false;
            this.picCheck.Visible = false;
            // 
            // MediaOperationViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.picAbort);
            this.Controls.Add(this.picCheck);
            this.Controls.Add(this.vScrollBar1);
            this.Name = "MediaOperationViewer";
            this.Size = new System.Drawing.Size(246, 209);
            ((System.ComponentModel.ISupportInitialize)(this.picAbort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCheck)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.VScrollBar vScrollBar1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.PictureBox picAbort;
        private System.Windows.Forms.PictureBox picCheck;
    }
}
