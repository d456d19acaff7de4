/*
 * Drives ConvertDoneForm, OpenFootageDialog and VideoConverterForm directly, with no user.
 * Controls are found by name with Controls.Find, which searches child controls too. The folder
 * dialog's tree is walked node by node, matching each node's Tag against the path built so far.
 * The tests check enabled states, icons and images, tree selection, typed folders and the text the
 * done window shows for each way a conversion can end.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace FootageVideoConverter.Tests
{
    /// <summary>
    /// The windows, under Xvfb.
    /// </summary>
    public class FormTests
    {
        private static T find<T>(Form form, string name) where T : Control
        {
            // Takes the first match; an empty result throws, so a renamed control fails the test.
            return (T)form.Controls.Find(name, true)[0];
        }

        [Fact]
        public void BothFormsLoadTheirIconAndImages()
        {
            using (ConvertDoneForm done = new ConvertDoneForm())
            using (OpenFootageDialog dialog = new OpenFootageDialog(""))
            {
                Assert.NotNull(done.Icon);
                // The tree's image list holds three images; the dialog tests below expect index 1
                // on a plain folder and 2 on a footage folder.
                Assert.Equal(3, find<TreeView>(dialog, "mFileTv").ImageList.Images.Count);
            }
        }

        [Fact]
        public void MainWindowEnablesPreviewOnlyOnceFootageIsOpenAndShowsItsRange()
        {
            Footage footage = new Footage(2);
            using (VideoConverterForm form = new VideoConverterForm())
            {
                form.Show();
                Assert.Equal(Global.SOFTWARE_NAME, form.Text);

                // An output folder alone leaves preview disabled; it is enabled only after footage
                // is opened.
                form.chooseOutDir(Footage.NewTempDir());
                Assert.False(find<Button>(form, "mPreviewBtn").Enabled);

                form.openFootage(footage.mDir + "/");
                Assert.True(find<Button>(form, "mPreviewBtn").Enabled);
                Assert.Equal(Footage.kStart, find<DateTimePicker>(form, "mBeginDtp").Value);
                Assert.Equal(Footage.kStart.AddSeconds(2), find<DateTimePicker>(form, "mEndDtp").Value);
            }
        }

        /// <summary>
        /// Expands the dialog's tree down to dir, as a user does by clicking, and selects it.
        /// </summary>
        private static TreeNode select(OpenFootageDialog dialog, string dir)
        {
            TreeView tree = find<TreeView>(dialog, "mFileTv");
            TreeNodeCollection nodes = tree.Nodes;
            TreeNode node = null;
            string path = "/";
            // A leading empty part makes the root '/' the first match, then each deeper folder
            // with a trailing slash; for "/tmp/x" the tags sought are "/", "/tmp/" and "/tmp/x/".
            foreach (string part in ("/" + dir.Trim('/')).Split('/'))
            {
                path = part == "" ? "/" : path + part + "/";
                node = null;
                foreach (TreeNode child in nodes)
                {
                    if ((string)child.Tag == path)
                    {
                        node = child;
                    }
                }
                // If no child matched, node is null and Expand throws, failing the test.
                node.Expand();
                nodes = node.Nodes;
            }
            // The deepest node is selected and returned so its image index can be checked.
            tree.SelectedNode = node;
            return node;
        }

        [Fact]
        public void FootageDialogMarksAndSelectsOnlyFootageFolders()
        {
            Footage footage = new Footage(1);
            string plain = Footage.NewTempDir();
            using (OpenFootageDialog dialog = new OpenFootageDialog(""))
            {
                dialog.Show();
                Button selectBtn = find<Button>(dialog, "mSelectBtn");

                TreeNode plainNode = select(dialog, plain);
                // Image 1 marks a plain folder, and the select button stays off for it.
                Assert.Equal(1, plainNode.ImageIndex);
                Assert.False(selectBtn.Enabled);

                TreeNode footageNode = select(dialog, footage.mDir);
                Assert.Equal(2, footageNode.ImageIndex);
                Assert.True(selectBtn.Enabled);
                // The chosen footage folder is reported with a trailing slash.
                Assert.Equal(footage.mDir + "/", dialog.mSelectedDir);

                find<Button>(dialog, "mCancelBtn").PerformClick();
                Assert.Equal(DialogResult.Cancel, dialog.DialogResult);
            }
        }

        [Fact]
        public void FootageDialogOpensAGivenOrTypedFolder()
        {
            Footage footage = new Footage(1);
            string plain = Footage.NewTempDir();
            using (OpenFootageDialog dialog = new OpenFootageDialog(footage.mDir + "/"))
            {
                dialog.Show();
                TreeView tree = find<TreeView>(dialog, "mFileTv");
                Button selectBtn = find<Button>(dialog, "mSelectBtn");
                Assert.Equal(footage.mDir + "/", (string)tree.SelectedNode.Tag);
                Assert.True(selectBtn.Enabled);

                select(dialog, plain);
                Assert.False(selectBtn.Enabled);

                TextBox folderTb = find<TextBox>(dialog, "mCurDirTb");
                folderTb.Text = footage.mDir + "/";
                // OnKeyPress is protected, so reflection calls it with Enter, as if the user
                // pressed Enter in the text box.
                typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(folderTb, new object[] { new KeyPressEventArgs('\r') });
                Assert.Equal(footage.mDir + "/", (string)tree.SelectedNode.Tag);
                Assert.True(selectBtn.Enabled);
            }
        }

        [Theory]
        [InlineData(false, false, Info.kLastErrorOK, "Process finished!")]
        [InlineData(true, true, Info.kLastErrorDecodeError, "User terminate the process!")]
        [InlineData(false, true, Info.kLastErrorDecodeError, "Process finished ! (Decode error.)")]
        public void DoneFormTellsHowTheConversionEnded(bool userTerminate, bool errorTerminate, int lastError, string message)
        {
            Info info = new Info();
            info.mResultIsUserTerminate = userTerminate;
            info.mResultIsErrorTerminate = errorTerminate;
            info.mLastError = lastError;
            using (ConvertDoneForm form = new ConvertDoneForm())
            {
                form.setResult(info);
                Assert.Equal(message, find<Label>(form, "mMsgLb").Text);
            }
        }

        [Fact]
        public void DoneFormSummarisesTheResult()
        {
            Info info = new Info();
            info.mResultDuration = new TimeSpan(1, 0, 5);
            info.mResultBegin = new DateTime(2026, 12, 13, 10, 0, 0);
            info.mResultEnd = new DateTime(2026, 12, 13, 10, 0, 59);
            info.mResultConvertedNum = 2;
            using (ConvertDoneForm form = new ConvertDoneForm())
            {
                form.setResult(info);
                ListView summary = find<ListView>(form, "mSummaryLv");
                Assert.Equal(4, summary.Items.Count);
                // A duration of 1 h 0 min 5 s is shown without the zero minutes; times are shown
                // day/month/year.
                Assert.Equal("1h 5s", summary.Items[0].SubItems[1].Text);
                Assert.Equal("13/12/2026 10:00:00", summary.Items[1].SubItems[1].Text);
                Assert.Equal("13/12/2026 10:00:59", summary.Items[2].SubItems[1].Text);
                Assert.Equal("2", summary.Items[3].SubItems[1].Text);
            }
        }
    }
}
