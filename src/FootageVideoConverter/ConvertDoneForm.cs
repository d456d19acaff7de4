/*
 * Shows the outcome of a conversion run: setResult picks a headline from the flags on the given
 * Info, then fills the two-column list with elapsed time, video begin and end, and converted
 * count. setResult must run before the open-folder button is clicked, since that handler reads the
 * Info it stores.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace FootageVideoConverter {
    /// <summary>
    /// Process done form
    /// </summary>
    public partial class ConvertDoneForm : Form
    {
        private Info mInfo;
        /// <summary>
        /// Creator
        /// </summary>
        public ConvertDoneForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Set the result information
        /// </summary>
        /// <param name="info"></param>
        public void setResult(Info info) {
            mInfo = info;
            // User termination is checked first, so it wins if the error flag is also set.
            if (info.mResultIsUserTerminate)
            {
                mMsgLb.Text = "User terminate the process!";
            }
            else if (info.mResultIsErrorTerminate)
            {
                // The headline's detail text is looked up in Info.kLastError2Msg using mLastError
                // as the key.
                string msg = Info.kLastError2Msg[info.mLastError];
                mMsgLb.Text = "Process finished ! (" + msg + ")";
            }
            else
            {
                mMsgLb.Text = "Process finished!";
            }
            // Only parts of at least one unit are appended, so 1h 0m 5s becomes "1h 5s", and
            // anything under one second leaves the string empty.
            string cTimeInfo = "";
            TimeSpan ts = info.mResultDuration;
            if (ts.TotalDays >= 1)
            {
                cTimeInfo += ts.Days + "d ";
            }
            if (ts.Hours >= 1)
            {
                cTimeInfo += ts.Hours + "h ";
            }
            if (ts.Minutes >= 1)
            {
                cTimeInfo += ts.Minutes + "m ";
            }
            if (ts.Seconds >= 1)
            {
                cTimeInfo += ts.Seconds + "s";
            }
            addSummary("Process time:", cTimeInfo);
            addSummary("Video begin:", EnvironmentManager.ConvertDateTimeToSDKDateTimeString(info.mResultBegin));
            addSummary("Video end:", EnvironmentManager.ConvertDateTimeToSDKDateTimeString(info.mResultEnd));
            addSummary("Total converted video:", info.mResultConvertedNum.ToString());
        }
        /// <summary>
        /// Adds one row, with type in the first column and val in the second.
        /// </summary>
        private void addSummary(string type, string val) {
            ListViewItem item = new ListViewItem(type);
            item.SubItems.Add(val);
            mSummaryLv.Items.Add(item);
        }
        private void mOpenFolderBtn_Click(object sender, EventArgs e)
        {
            // An empty output directory makes the button do nothing; otherwise the path is passed
            // to Process.Start to open it.
            if (mInfo.mResultOutDir != "")
            {
                Process.Start(mInfo.mResultOutDir);
            }
        }

        private void mClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
