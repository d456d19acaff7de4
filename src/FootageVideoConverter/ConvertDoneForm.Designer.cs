namespace FootageVideoConverter
{
    partial class ConvertDoneForm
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

        #region Windows Form 設計工具產生的程式碼

        /// <summary>
        /// 設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConvertDoneForm));
            this.mMsgLb = new System.Windows.Forms.Label();
            this.mOpenFolderBtn = new System.Windows.Forms.Button();
            this.mSummaryLv = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.mClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // mMsgLb
            // 
            this.mMsgLb.Font = new System.Drawing.Font("PMingLiU", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.mMsgLb.Location = new System.Drawing.Point(10, 10);
            this.mMsgLb.Name = "mMsgLb";
            this.mMsgLb.Size = new System.Drawing.Size(275, 38);
            this.mMsgLb.TabIndex = 0;
            this.mMsgLb.Text = "Message";
            this.mMsgLb.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // mOpenFolderBtn
            // 
            this.mOpenFolderBtn.Location = new System.Drawing.Point(12, 190);
            this.mOpenFolderBtn.Name = "mOpenFolderBtn";
            this.mOpenFolderBtn.Size = new System.Drawing.Size(183, 25);
            this.mOpenFolderBtn.TabIndex = 2;
            this.mOpenFolderBtn.Text = "Open Output Directory";
            this.mOpenFolderBtn.UseVisualStyleBackColor = true;
            this.mOpenFolderBtn.Click += new System.EventHandler(this.mOpenFolderBtn_Click);
            // 
            // mSummaryLv
            // 
            this.mSummaryLv.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.mSummaryLv.GridLines = true;
            this.mSummaryLv.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.mSummaryLv.Location = new System.Drawing.Point(12, 52);
            this.mSummaryLv.MultiSelect = false;
            this.mSummaryLv.Name = "mSummaryLv";
            this.mSummaryLv.Size = new System.Drawing.Size(273, 131);
            this.mSummaryLv.TabIndex = 3;
            this.mSummaryLv.UseCompatibleStateImageBehavior = false;
            this.mSummaryLv.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "";
            this.columnHeader1.Width = 141;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "";
            this.columnHeader2.Width = 121;
            // 
            // mClose
            // 
            this.mClose.Location = new System.Drawing.Point(210, 190);
            this.mClose.Name = "mClose";
            this.mClose.Size = new System.Drawing.Size(75, 25);
            this.mClose.TabIndex = 4;
            this.mClose.Text = "&Close";
            this.mClose.UseVisualStyleBackColor = true;
            this.mClose.Click += new System.EventHandler(this.mClose_Click);
            // 
            // ConvertDoneForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(302, 228);
            this.Controls.Add(this.mClose);
            this.Controls.Add(this.mSummaryLv);
            this.Controls.Add(this.mOpenFolderBtn);
            this.Controls.Add(this.mMsgLb);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConvertDoneForm";
            this.ShowIcon = false;
            this.Text = "Footage Video Converter";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button mOpenFolderBtn;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Label mMsgLb;
        private System.Windows.Forms.ListView mSummaryLv;
        private System.Windows.Forms.Button mClose;


    }
}
