namespace FootageVideoConverter
{
    partial class VideoConverterForm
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
            this.components = new System.ComponentModel.Container();
            this.mFootageLb = new System.Windows.Forms.Label();
            this.mFootageTb = new System.Windows.Forms.TextBox();
            this.mPasswordLb = new System.Windows.Forms.Label();
            this.mPasswordTb = new System.Windows.Forms.TextBox();
            this.mFootageBrowseBtn = new System.Windows.Forms.Button();
            this.mOutDirLb = new System.Windows.Forms.Label();
            this.mOutDirTb = new System.Windows.Forms.TextBox();
            this.mOutDirBrowseBtn = new System.Windows.Forms.Button();
            this.mBeginLb = new System.Windows.Forms.Label();
            this.mBeginDtp = new System.Windows.Forms.DateTimePicker();
            this.mEndLb = new System.Windows.Forms.Label();
            this.mEndDtp = new System.Windows.Forms.DateTimePicker();
            this.mCameraClb = new System.Windows.Forms.CheckedListBox();
            this.mPreviewPb = new System.Windows.Forms.PictureBox();
            this.mFormatLb = new System.Windows.Forms.Label();
            this.mFormatCb = new System.Windows.Forms.ComboBox();
            this.mAspectLb = new System.Windows.Forms.Label();
            this.mAspectCb = new System.Windows.Forms.ComboBox();
            this.mDirectWriteCb = new System.Windows.Forms.CheckBox();
            this.mMaxSizeLb = new System.Windows.Forms.Label();
            this.mMaxSizeNud = new System.Windows.Forms.NumericUpDown();
            this.mPreviewBtn = new System.Windows.Forms.Button();
            this.mFastForwardBtn = new System.Windows.Forms.Button();
            this.mConvertBtn = new System.Windows.Forms.Button();
            this.mStopBtn = new System.Windows.Forms.Button();
            this.mProgressBar = new System.Windows.Forms.ProgressBar();
            this.mStatusLb = new System.Windows.Forms.Label();
            this.mPreviewTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.mPreviewPb)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mMaxSizeNud)).BeginInit();
            this.SuspendLayout();
            // 
            // mFootageLb
            // 
            this.mFootageLb.AutoSize = true;
            this.mFootageLb.Location = new System.Drawing.Point(12, 15);
            this.mFootageLb.Name = "mFootageLb";
            this.mFootageLb.Size = new System.Drawing.Size(49, 13);
            this.mFootageLb.TabIndex = 0;
            this.mFootageLb.Text = "Footage:";
            // 
            // mFootageTb
            // 
            this.mFootageTb.Location = new System.Drawing.Point(90, 12);
            this.mFootageTb.Name = "mFootageTb";
            this.mFootageTb.ReadOnly = true;
            this.mFootageTb.Size = new System.Drawing.Size(400, 20);
            this.mFootageTb.TabIndex = 1;
            // 
            // mPasswordLb
            // 
            this.mPasswordLb.AutoSize = true;
            this.mPasswordLb.Location = new System.Drawing.Point(500, 15);
            this.mPasswordLb.Name = "mPasswordLb";
            this.mPasswordLb.Size = new System.Drawing.Size(56, 13);
            this.mPasswordLb.TabIndex = 2;
            this.mPasswordLb.Text = "Password:";
            // 
            // mPasswordTb
            // 
            this.mPasswordTb.Location = new System.Drawing.Point(562, 12);
            this.mPasswordTb.Name = "mPasswordTb";
            this.mPasswordTb.Size = new System.Drawing.Size(100, 20);
            this.mPasswordTb.TabIndex = 3;
            this.mPasswordTb.UseSystemPasswordChar = true;
            // 
            // mFootageBrowseBtn
            // 
            this.mFootageBrowseBtn.Location = new System.Drawing.Point(672, 10);
            this.mFootageBrowseBtn.Name = "mFootageBrowseBtn";
            this.mFootageBrowseBtn.Size = new System.Drawing.Size(75, 25);
            this.mFootageBrowseBtn.TabIndex = 4;
            this.mFootageBrowseBtn.Text = "&Browse...";
            this.mFootageBrowseBtn.UseVisualStyleBackColor = true;
            this.mFootageBrowseBtn.Click += new System.EventHandler(this.mFootageBrowseBtn_Click);
            // 
            // mOutDirLb
            // 
            this.mOutDirLb.AutoSize = true;
            this.mOutDirLb.Location = new System.Drawing.Point(12, 46);
            this.mOutDirLb.Name = "mOutDirLb";
            this.mOutDirLb.Size = new System.Drawing.Size(74, 13);
            this.mOutDirLb.TabIndex = 5;
            this.mOutDirLb.Text = "Output folder:";
            // 
            // mOutDirTb
            // 
            this.mOutDirTb.Location = new System.Drawing.Point(90, 43);
            this.mOutDirTb.Name = "mOutDirTb";
            this.mOutDirTb.ReadOnly = true;
            this.mOutDirTb.Size = new System.Drawing.Size(572, 20);
            this.mOutDirTb.TabIndex = 6;
            // 
            // mOutDirBrowseBtn
            // 
            this.mOutDirBrowseBtn.Location = new System.Drawing.Point(672, 41);
            this.mOutDirBrowseBtn.Name = "mOutDirBrowseBtn";
            this.mOutDirBrowseBtn.Size = new System.Drawing.Size(75, 25);
            this.mOutDirBrowseBtn.TabIndex = 7;
            this.mOutDirBrowseBtn.Text = "B&rowse...";
            this.mOutDirBrowseBtn.UseVisualStyleBackColor = true;
            this.mOutDirBrowseBtn.Click += new System.EventHandler(this.mOutDirBrowseBtn_Click);
            // 
            // mBeginLb
            // 
            this.mBeginLb.AutoSize = true;
            this.mBeginLb.Location = new System.Drawing.Point(12, 77);
            this.mBeginLb.Name = "mBeginLb";
            this.mBeginLb.Size = new System.Drawing.Size(37, 13);
            this.mBeginLb.TabIndex = 8;
            this.mBeginLb.Text = "Begin:";
            // 
            // mBeginDtp
            // 
            this.mBeginDtp.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.mBeginDtp.Location = new System.Drawing.Point(90, 74);
            this.mBeginDtp.Name = "mBeginDtp";
            this.mBeginDtp.Size = new System.Drawing.Size(160, 20);
            this.mBeginDtp.TabIndex = 9;
            // 
            // mEndLb
            // 
            this.mEndLb.AutoSize = true;
            this.mEndLb.Location = new System.Drawing.Point(270, 77);
            this.mEndLb.Name = "mEndLb";
            this.mEndLb.Size = new System.Drawing.Size(29, 13);
            this.mEndLb.TabIndex = 10;
            this.mEndLb.Text = "End:";
            // 
            // mEndDtp
            // 
            this.mEndDtp.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.mEndDtp.Location = new System.Drawing.Point(310, 74);
            this.mEndDtp.Name = "mEndDtp";
            this.mEndDtp.Size = new System.Drawing.Size(160, 20);
            this.mEndDtp.TabIndex = 11;
            // 
            // mCameraClb
            // 
            this.mCameraClb.CheckOnClick = true;
            this.mCameraClb.Location = new System.Drawing.Point(12, 106);
            this.mCameraClb.Name = "mCameraClb";
            this.mCameraClb.Size = new System.Drawing.Size(140, 304);
            this.mCameraClb.TabIndex = 12;
            // 
            // mPreviewPb
            // 
            this.mPreviewPb.BackColor = System.Drawing.Color.Black;
            this.mPreviewPb.Location = new System.Drawing.Point(162, 106);
            this.mPreviewPb.Name = "mPreviewPb";
            this.mPreviewPb.Size = new System.Drawing.Size(400, 304);
            this.mPreviewPb.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.mPreviewPb.TabIndex = 13;
            this.mPreviewPb.TabStop = false;
            // 
            // mFormatLb
            // 
            this.mFormatLb.AutoSize = true;
            this.mFormatLb.Location = new System.Drawing.Point(575, 106);
            this.mFormatLb.Name = "mFormatLb";
            this.mFormatLb.Size = new System.Drawing.Size(42, 13);
            this.mFormatLb.TabIndex = 14;
            this.mFormatLb.Text = "Format:";
            // 
            // mFormatCb
            // 
            this.mFormatCb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mFormatCb.Items.AddRange(new object[] {
            "AVI",
            "MP4"});
            this.mFormatCb.Location = new System.Drawing.Point(578, 122);
            this.mFormatCb.Name = "mFormatCb";
            this.mFormatCb.Size = new System.Drawing.Size(169, 21);
            this.mFormatCb.TabIndex = 15;
            // 
            // mAspectLb
            // 
            this.mAspectLb.AutoSize = true;
            this.mAspectLb.Location = new System.Drawing.Point(575, 152);
            this.mAspectLb.Name = "mAspectLb";
            this.mAspectLb.Size = new System.Drawing.Size(69, 13);
            this.mAspectLb.TabIndex = 16;
            this.mAspectLb.Text = "Aspect ratio:";
            // 
            // mAspectCb
            // 
            this.mAspectCb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mAspectCb.Items.AddRange(new object[] {
            "No change",
            "4:3",
            "16:9"});
            this.mAspectCb.Location = new System.Drawing.Point(578, 168);
            this.mAspectCb.Name = "mAspectCb";
            this.mAspectCb.Size = new System.Drawing.Size(169, 21);
            this.mAspectCb.TabIndex = 17;
            // 
            // mDirectWriteCb
            // 
            this.mDirectWriteCb.AutoSize = true;
            this.mDirectWriteCb.Checked = true;
            this.mDirectWriteCb.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mDirectWriteCb.Location = new System.Drawing.Point(578, 200);
            this.mDirectWriteCb.Name = "mDirectWriteCb";
            this.mDirectWriteCb.Size = new System.Drawing.Size(82, 17);
            this.mDirectWriteCb.TabIndex = 18;
            this.mDirectWriteCb.Text = "Direct write";
            this.mDirectWriteCb.UseVisualStyleBackColor = true;
            // 
            // mMaxSizeLb
            // 
            this.mMaxSizeLb.AutoSize = true;
            this.mMaxSizeLb.Location = new System.Drawing.Point(575, 228);
            this.mMaxSizeLb.Name = "mMaxSizeLb";
            this.mMaxSizeLb.Size = new System.Drawing.Size(101, 13);
            this.mMaxSizeLb.TabIndex = 19;
            this.mMaxSizeLb.Text = "Max file size (MB):";
            // 
            // mMaxSizeNud
            // 
            this.mMaxSizeNud.Location = new System.Drawing.Point(578, 244);
            this.mMaxSizeNud.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.mMaxSizeNud.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.mMaxSizeNud.Name = "mMaxSizeNud";
            this.mMaxSizeNud.Size = new System.Drawing.Size(169, 20);
            this.mMaxSizeNud.TabIndex = 20;
            this.mMaxSizeNud.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // mPreviewBtn
            // 
            this.mPreviewBtn.Location = new System.Drawing.Point(162, 420);
            this.mPreviewBtn.Name = "mPreviewBtn";
            this.mPreviewBtn.Size = new System.Drawing.Size(90, 25);
            this.mPreviewBtn.TabIndex = 21;
            this.mPreviewBtn.Text = "&Preview";
            this.mPreviewBtn.UseVisualStyleBackColor = true;
            this.mPreviewBtn.Click += new System.EventHandler(this.mPreviewBtn_Click);
            // 
            // mFastForwardBtn
            // 
            this.mFastForwardBtn.Location = new System.Drawing.Point(258, 420);
            this.mFastForwardBtn.Name = "mFastForwardBtn";
            this.mFastForwardBtn.Size = new System.Drawing.Size(90, 25);
            this.mFastForwardBtn.TabIndex = 22;
            this.mFastForwardBtn.Text = "&Fast forward";
            this.mFastForwardBtn.UseVisualStyleBackColor = true;
            this.mFastForwardBtn.Click += new System.EventHandler(this.mFastForwardBtn_Click);
            // 
            // mConvertBtn
            // 
            this.mConvertBtn.Location = new System.Drawing.Point(576, 420);
            this.mConvertBtn.Name = "mConvertBtn";
            this.mConvertBtn.Size = new System.Drawing.Size(82, 25);
            this.mConvertBtn.TabIndex = 23;
            this.mConvertBtn.Text = "&Convert";
            this.mConvertBtn.UseVisualStyleBackColor = true;
            this.mConvertBtn.Click += new System.EventHandler(this.mConvertBtn_Click);
            // 
            // mStopBtn
            // 
            this.mStopBtn.Location = new System.Drawing.Point(665, 420);
            this.mStopBtn.Name = "mStopBtn";
            this.mStopBtn.Size = new System.Drawing.Size(82, 25);
            this.mStopBtn.TabIndex = 24;
            this.mStopBtn.Text = "&Stop";
            this.mStopBtn.UseVisualStyleBackColor = true;
            this.mStopBtn.Click += new System.EventHandler(this.mStopBtn_Click);
            // 
            // mProgressBar
            // 
            this.mProgressBar.Location = new System.Drawing.Point(12, 455);
            this.mProgressBar.Name = "mProgressBar";
            this.mProgressBar.Size = new System.Drawing.Size(735, 20);
            this.mProgressBar.TabIndex = 25;
            // 
            // mStatusLb
            // 
            this.mStatusLb.Location = new System.Drawing.Point(12, 482);
            this.mStatusLb.Name = "mStatusLb";
            this.mStatusLb.Size = new System.Drawing.Size(735, 18);
            this.mStatusLb.TabIndex = 26;
            // 
            // mPreviewTimer
            // 
            this.mPreviewTimer.Interval = 40;
            this.mPreviewTimer.Tick += new System.EventHandler(this.mPreviewTimer_Tick);
            // 
            // VideoConverterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(759, 509);
            this.Controls.Add(this.mStatusLb);
            this.Controls.Add(this.mProgressBar);
            this.Controls.Add(this.mStopBtn);
            this.Controls.Add(this.mConvertBtn);
            this.Controls.Add(this.mFastForwardBtn);
            this.Controls.Add(this.mPreviewBtn);
            this.Controls.Add(this.mMaxSizeNud);
            this.Controls.Add(this.mMaxSizeLb);
            this.Controls.Add(this.mDirectWriteCb);
            this.Controls.Add(this.mAspectCb);
            this.Controls.Add(this.mAspectLb);
            this.Controls.Add(this.mFormatCb);
            this.Controls.Add(this.mFormatLb);
            this.Controls.Add(this.mPreviewPb);
            this.Controls.Add(this.mCameraClb);
            this.Controls.Add(this.mEndDtp);
            this.Controls.Add(this.mEndLb);
            this.Controls.Add(this.mBeginDtp);
            this.Controls.Add(this.mBeginLb);
            this.Controls.Add(this.mOutDirBrowseBtn);
            this.Controls.Add(this.mOutDirTb);
            this.Controls.Add(this.mOutDirLb);
            this.Controls.Add(this.mFootageBrowseBtn);
            this.Controls.Add(this.mPasswordTb);
            this.Controls.Add(this.mPasswordLb);
            this.Controls.Add(this.mFootageTb);
            this.Controls.Add(this.mFootageLb);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "VideoConverterForm";
            ((System.ComponentModel.ISupportInitialize)(this.mPreviewPb)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mMaxSizeNud)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label mFootageLb;
        private System.Windows.Forms.TextBox mFootageTb;
        private System.Windows.Forms.Label mPasswordLb;
        private System.Windows.Forms.TextBox mPasswordTb;
        private System.Windows.Forms.Button mFootageBrowseBtn;
        private System.Windows.Forms.Label mOutDirLb;
        private System.Windows.Forms.TextBox mOutDirTb;
        private System.Windows.Forms.Button mOutDirBrowseBtn;
        private System.Windows.Forms.Label mBeginLb;
        private System.Windows.Forms.DateTimePicker mBeginDtp;
        private System.Windows.Forms.Label mEndLb;
        private System.Windows.Forms.DateTimePicker mEndDtp;
        private System.Windows.Forms.CheckedListBox mCameraClb;
        private System.Windows.Forms.PictureBox mPreviewPb;
        private System.Windows.Forms.Label mFormatLb;
        private System.Windows.Forms.ComboBox mFormatCb;
        private System.Windows.Forms.Label mAspectLb;
        private System.Windows.Forms.ComboBox mAspectCb;
        private System.Windows.Forms.CheckBox mDirectWriteCb;
        private System.Windows.Forms.Label mMaxSizeLb;
        private System.Windows.Forms.NumericUpDown mMaxSizeNud;
        private System.Windows.Forms.Button mPreviewBtn;
        private System.Windows.Forms.Button mFastForwardBtn;
        private System.Windows.Forms.Button mConvertBtn;
        private System.Windows.Forms.Button mStopBtn;
        private System.Windows.Forms.ProgressBar mProgressBar;
        private System.Windows.Forms.Label mStatusLb;
        private System.Windows.Forms.Timer mPreviewTimer;
    }
}
