/*
 * Windows Forms front end for ConverterEngine. The constructor prepares the engine and fills the
 * camera list and options from the engine's Info. Opening a footage folder and choosing an output
 * folder pass them to the engine and save them in Preference. Before a preview or conversion,
 * applyOptions copies the camera, format, aspect and direct-write choices into the engine. Preview
 * frames are pulled by a timer, while conversion reports through callbacks brought back to the UI
 * thread with BeginInvoke. updateButtons sets which buttons are enabled from the engine's state
 * after each action.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FootageVideoConverter
{
    /// <summary>
    /// Main window: picks the footage and output folders and the options, and drives the
    /// engine's preview and conversion.
    /// </summary>
    public partial class VideoConverterForm : Form
    {
        private const string kPrefFootageDir = "FootageDir";
        private const string kPrefOutDir = "OutDir";
        private ConverterEngine mEngine;
        private Preference mPreference;

        public VideoConverterForm()
        {
            InitializeComponent();
            this.Text = Global.SOFTWARE_NAME;
            ConverterEngine.addEnvPath("lib");
            mEngine = new ConverterEngine();
            // The engine runs lib\ffmpeg.exe from this folder.
            mEngine.setStartUpPath(Application.StartupPath);
            mPreference = new Preference();

            Info info = mEngine.getInfo();
            for (int camNum = 0; camNum < Global.MAX_NUM_OF_CAMERA; camNum++)
            {
                // Camera n starts checked when bit n-1 of mCamMask is set; a mask of 5 checks
                // cameras 1 and 3.
                mCameraClb.Items.Add("Camera " + (camNum + 1), (info.mCamMask & (1u << camNum)) != 0);
            }
            mBeginDtp.CustomFormat = Global.SDK_DATE_TIME_FORMAT;
            mEndDtp.CustomFormat = Global.SDK_DATE_TIME_FORMAT;
            // The combo indexes are cast straight to the engine enums, so the designer's item
            // order (AVI, MP4; No change, 4:3, 16:9) must match the enum values.
            mFormatCb.SelectedIndex = (int)ConverterEngine.VideoFormat.avi;
            mAspectCb.SelectedIndex = (int)ConverterEngine.VideoAspectRatio._NoChange;
            // NumericUpDown throws if this value lies outside its 1 to 1000000 range.
            mMaxSizeNud.Value = info.mMaxFileSizeInMB;
            updateButtons();
        }

        private void mFootageBrowseBtn_Click(object sender, EventArgs e)
        {
            OpenFootageDialog dlg = new OpenFootageDialog(mPreference.getValue(kPrefFootageDir, ""));
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                openFootage(dlg.mSelectedDir);
            }
        }

        /// <summary>
        /// Opens the footage folder chosen in the dialog and shows its recording range.
        /// </summary>
        internal void openFootage(string dir)
        {
            // These are read only when setFootageDir succeeds.
            DateTime beginTime = DateTime.MinValue;
            DateTime endTime = DateTime.MinValue;
            // The password is read at open time, so changing it later takes effect only when the
            // footage is opened again.
            if (mEngine.setFootageDir(dir, ref beginTime, ref endTime, mPasswordTb.Text))
            {
                mFootageTb.Text = dir;
                mBeginDtp.Value = beginTime;
                mEndDtp.Value = endTime;
                mPreference.setValue(kPrefFootageDir, dir);
            }
            else
            {
                MyMessageBox.show(MyMessageBox.Type.Message, "Cannot open the footage. Check the folder and the password.", "Error");
            }
            updateButtons();
        }

        private void mOutDirBrowseBtn_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.SelectedPath = mPreference.getValue(kPrefOutDir, "");
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                chooseOutDir(dlg.SelectedPath);
            }
        }

        internal void chooseOutDir(string dir)
        {
            mEngine.setOutDir(dir);
            mOutDirTb.Text = dir;
            mPreference.setValue(kPrefOutDir, dir);
            updateButtons();
        }

        private void applyOptions()
        {
            bool[] camMask = new bool[Global.MAX_NUM_OF_CAMERA];
            // List index equals camera number; this relies on the constructor adding exactly
            // MAX_NUM_OF_CAMERA items in order.
            for (int camNum = 0; camNum < camMask.Length; camNum++)
            {
                camMask[camNum] = mCameraClb.GetItemChecked(camNum);
            }
            mEngine.setCameraMask(camMask);
            mEngine.setVideoFormat((ConverterEngine.VideoFormat)mFormatCb.SelectedIndex);
            mEngine.setAspectRatio((ConverterEngine.VideoAspectRatio)mAspectCb.SelectedIndex);
            mEngine.setIsDirectWrite(mDirectWriteCb.Checked);
        }

        private void mPreviewBtn_Click(object sender, EventArgs e)
        {
            applyOptions();
            if (mEngine.preparePreview())
            {
                mPreviewTimer.Start();
            }
            else
            {
                showLastError();
            }
            updateButtons();
        }

        private void mPreviewTimer_Tick(object sender, EventArgs e)
        {
            Image img = mEngine.getPreviewFrame();
            if (img == null)
            {
                mPreviewTimer.Stop();
                if (mEngine.getLastError() != Info.kLastErrorEndOfFootage)
                {
                    showLastError();
                }
                return;
            }
            // The old image is disposed only after the picture box holds the new one, so it never
            // displays a disposed image.
            Image oldImg = mPreviewPb.Image;
            mPreviewPb.Image = img;
            if (oldImg != null)
            {
                oldImg.Dispose();
            }
        }

        private void mFastForwardBtn_Click(object sender, EventArgs e)
        {
            mEngine.FastForward();
        }

        private void mConvertBtn_Click(object sender, EventArgs e)
        {
            // The preview timer is stopped so no frames are pulled while converting.
            mPreviewTimer.Stop();
            applyOptions();
            // The decimal size is truncated to whole MB.
            if (!mEngine.startConvert((int)mMaxSizeNud.Value, mBeginDtp.Value, mEndDtp.Value, onConvertProgress, onConvertDone))
            {
                showLastError();
            }
            updateButtons();
        }

        private void mStopBtn_Click(object sender, EventArgs e)
        {
            mEngine.stop();
            updateButtons();
        }

        /// <summary>
        /// Called on the worker thread. stop() waits for the worker, so the UI is updated with
        /// BeginInvoke, never Invoke.
        /// </summary>
        private void onConvertProgress(int progress, DateTime time, float fps, Image img, int cam_id)
        {
            this.BeginInvoke((MethodInvoker)delegate
            {
                // Clamped to 0..100 because a ProgressBar with its default range throws on values
                // outside it.
                mProgressBar.Value = Math.Max(0, Math.Min(100, progress));
                // cam_id is zero-based; progress 42, 25 fps and cam_id 2 give "42%   <time>   25.0
                // fps   Camera 3".
                mStatusLb.Text = progress + "%   " + EnvironmentManager.ConvertDateTimeToSDKDateTimeString(time)
                    + "   " + fps.ToString("0.0") + " fps   Camera " + (cam_id + 1);
            });
        }

        private void onConvertDone()
        {
            this.BeginInvoke((MethodInvoker)delegate
            {
                // Buttons are updated before the result dialog opens, because ShowDialog blocks
                // until it is closed.
                updateButtons();
                ConvertDoneForm doneForm = new ConvertDoneForm();
                doneForm.setResult(mEngine.getInfo());
                doneForm.ShowDialog(this);
            });
        }

        private void showLastError()
        {
            // The engine's error code indexes kLastError2Msg directly.
            MyMessageBox.show(MyMessageBox.Type.Message, Info.kLastError2Msg[mEngine.getLastError()], "Error");
        }

        private void updateButtons()
        {
            // inputReady enables only Preview, previewing or complete enables Convert, and
            // converting enables Stop; Fast forward is never disabled here.
            Info.SysState state = mEngine.getInfo().mState;
            mPreviewBtn.Enabled = state == Info.SysState.inputReady;
            mConvertBtn.Enabled = state == Info.SysState.previewing || state == Info.SysState.complete;
            mStopBtn.Enabled = state == Info.SysState.converting;
        }
    }
}
