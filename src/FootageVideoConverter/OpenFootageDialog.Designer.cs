using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace FootageVideoConverter
{
    public class OpenFootageDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button mSelectBtn;
        private System.Windows.Forms.TreeView mFileTv;
        private System.Windows.Forms.ImageList mFolderIconList;
        private System.Windows.Forms.Button mCancelBtn;
        private System.Windows.Forms.TextBox mCurDirTb;
        private System.Windows.Forms.Label label1;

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
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Node2");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Drive", new System.Windows.Forms.TreeNode[] {
            treeNode1});
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Folder");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Footage");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OpenFootageDialog));
            this.mSelectBtn = new System.Windows.Forms.Button();
            this.mFileTv = new System.Windows.Forms.TreeView();
            this.mFolderIconList = new System.Windows.Forms.ImageList(this.components);
            this.mCancelBtn = new System.Windows.Forms.Button();
            this.mCurDirTb = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mSelectBtn
            // 
            this.mSelectBtn.Enabled = false;
            this.mSelectBtn.Location = new System.Drawing.Point(390, 413);
            this.mSelectBtn.Name = "mSelectBtn";
            this.mSelectBtn.Size = new System.Drawing.Size(75, 25);
            this.mSelectBtn.TabIndex = 3;
            this.mSelectBtn.Text = "&Select";
            this.mSelectBtn.UseVisualStyleBackColor = true;
            this.mSelectBtn.Click += new System.EventHandler(this.mSelectBtn_Click);
            // 
            // mFileTv
            // 
            this.mFileTv.Font = new System.Drawing.Font("PMingLiU", 9F);
            this.mFileTv.ImageIndex = 0;
            this.mFileTv.ImageList = this.mFolderIconList;
            this.mFileTv.Location = new System.Drawing.Point(12, 13);
            this.mFileTv.Name = "mFileTv";
            treeNode1.Name = "Node2";
            treeNode1.Text = "Node2";
            treeNode2.ImageIndex = 0;
            treeNode2.Name = "Node0";
            treeNode2.Text = "Drive";
            treeNode3.ImageIndex = 1;
            treeNode3.Name = "Node1";
            treeNode3.Text = "Folder";
            treeNode4.ImageIndex = 2;
            treeNode4.Name = "Node0";
            treeNode4.Text = "Footage";
            this.mFileTv.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode2,
            treeNode3,
            treeNode4});
            this.mFileTv.SelectedImageIndex = 0;
            this.mFileTv.Size = new System.Drawing.Size(534, 393);
            this.mFileTv.TabIndex = 0;
            this.mFileTv.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.mFileTv_NodeMouseDoubleClick);
            this.mFileTv.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.mFileTv_BeforeExpand);
            this.mFileTv.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.mFileTv_AfterSelect);
            // 
            // mFolderIconList
            // 
            this.mFolderIconList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mFolderIconList.ImageStream")));
            this.mFolderIconList.TransparentColor = System.Drawing.Color.Transparent;
            this.mFolderIconList.Images.SetKeyName(0, "Disk.png");
            this.mFolderIconList.Images.SetKeyName(1, "Folder.png");
            this.mFolderIconList.Images.SetKeyName(2, "Footage.png");
            // 
            // mCancelBtn
            // 
            this.mCancelBtn.Location = new System.Drawing.Point(471, 413);
            this.mCancelBtn.Name = "mCancelBtn";
            this.mCancelBtn.Size = new System.Drawing.Size(75, 25);
            this.mCancelBtn.TabIndex = 4;
            this.mCancelBtn.Text = "&Cancel";
            this.mCancelBtn.UseVisualStyleBackColor = true;
            this.mCancelBtn.Click += new System.EventHandler(this.mCancelBtn_Click);
            // 
            // mCurDirTb
            // 
            this.mCurDirTb.Location = new System.Drawing.Point(56, 415);
            this.mCurDirTb.Name = "mCurDirTb";
            this.mCurDirTb.Size = new System.Drawing.Size(328, 20);
            this.mCurDirTb.TabIndex = 2;
            this.mCurDirTb.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.mCurDirTb_KeyPress);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 418);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(39, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Folder:";
            // 
            // OpenFootageDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(558, 451);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.mCurDirTb);
            this.Controls.Add(this.mCancelBtn);
            this.Controls.Add(this.mFileTv);
            this.Controls.Add(this.mSelectBtn);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "OpenFootageDialog";
            this.ShowIcon = false;
            this.Text = "Browse Footage";
            this.Load += new System.EventHandler(this.OpenFootageDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private List<TreeNode> mRootNodeList = new List<TreeNode>();
        private Dictionary<string, TreeNode> mNodeDict = new Dictionary<string, TreeNode>();
        private bool mDetectExpand = true;
        public string mSelectedDir = "";
        enum Type
        {
            disk = 0,
            folder = 1,
            footage = 2,
            fake = 3,
            network = 4
        }

        public OpenFootageDialog(string defDir)
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterParent;
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            mSelectedDir = defDir;
        }

        private void OpenFootageDialog_Load(object sender, EventArgs e)
        {
            if (!openBranchRecursive(mSelectedDir))
            {
                listRoot();
            }
        }

        private void listRoot()
        {
            mFileTv.Nodes.Clear();
            mRootNodeList.Clear();

            DriveInfo[] driveInfos = DriveInfo.GetDrives();

            foreach (DriveInfo dr in driveInfos)
            {
                string diskName = dr.Name;
                bool hasChild = dirHasChild(diskName);
                TreeNode node = createNode(diskName, Type.disk, diskName, hasChild);
                mRootNodeList.Add(node);
            }

            for (int i = 0; i < mRootNodeList.Count; i++)
            {
                mFileTv.Nodes.Add(mRootNodeList[i]);
            }
        }

        private TreeNode createNode(string name
            , Type type
            , string dir
            , bool hasChild)
        {
            TreeNode node = new TreeNode();
            node.Text = name;
            node.Tag = dir;
            node.ImageIndex = (int)type;
            node.SelectedImageIndex = (int)type;

            if (hasChild)
            {
                TreeNode fake = new TreeNode();
                fake.Tag = "fake";
                fake.Text = "Loading...";
                node.Nodes.Add(fake);
            }

            if (mNodeDict.ContainsKey(dir))
            {
                mNodeDict[dir] = node;
            }
            else
            {
                mNodeDict.Add(dir, node);
            }

            return node;
        }

        private bool dirHasChild(string dir)
        {
            try
            {
                return (Directory.GetDirectories(dir).Length > 0);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool openBranch(string dir, bool isExpand)
        {
            if (!mNodeDict.ContainsKey(dir))
            {
                return false;
            }

            TreeNode node = mNodeDict[dir];

            if (!Directory.Exists(dir))
            {
                return false;
            }

            mFileTv.SelectedNode = node;

            if (isFootageDir(dir))
            {
                return false;
            }

            node.Nodes.Clear();

            mDetectExpand = false;

            try
            {
                string[] dirs = Directory.GetDirectories(dir);

                foreach (string subDir in dirs)
                {
                    string subDir2 = subDir + Path.DirectorySeparatorChar;
                    string name = getLastDirName(subDir2);

                    bool hasChild = dirHasChild(subDir2);
                    Type type;

                    if (!hasChild)
                    {
                        type = Type.folder;
                    }
                    else
                    {
                        if (isFootageDir(subDir2))
                        {
                            type = Type.footage;
                            hasChild = false;
                        }
                        else
                        {
                            type = Type.folder;
                        }
                    }
                    TreeNode sub = createNode(name, type, subDir2, hasChild);
                    node.Nodes.Add(sub);
                }

                node.Expand();
            }
            catch (Exception)
            {
            }
            finally
            {
                mDetectExpand = true;
            }

            return true;
        }

        private bool isFootageDir(string dir)
        {
            return File.Exists(dir + "Central\\SITE.DAT");
        }

        private void mFileTv_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (mDetectExpand)
            {
                openBranch((string)(e.Node.Tag), false);
            }
        }

        private static string getLastDirName(string dir)//get topmost dir
        {
            int pos = dir.LastIndexOf(Path.DirectorySeparatorChar, dir.Length - 2);

            if (pos >= 0)
            {
                int pos2 = pos + 1;
                return dir.Substring(pos2, dir.Length - pos2 - 1);
            }
            else
            {
                return dir;
            }
        }

        private void mFileTv_AfterSelect(object sender, TreeViewEventArgs e)
        {
            mSelectedDir = mCurDirTb.Text = (string)(e.Node.Tag);
            string dir = (string)(e.Node.Tag);

            this.mSelectBtn.Enabled = isFootageDir(dir);
        }

        private bool openBranchRecursive(string dir)
        {
            mDetectExpand = false;

            try
            {
                if (dir == "")
                {
                    listRoot();
                }
                else if (!Directory.Exists(dir))
                {
                    return false;
                }
                else
                {
                    string[] dirs = dir.Split(Path.DirectorySeparatorChar);
                    listRoot();

                    string remainDir = "";

                    for (int i = 0; i < dirs.Length; i++)
                    {
                        if (dirs[i] != "" || i == 0)
                        {
                            remainDir += dirs[i] + (Path.DirectorySeparatorChar);
                            openBranch(remainDir, true);
                        }
                    }
                }
            }
            finally
            {
                mDetectExpand = true;

                mFileTv.Select();
            }

            return true;
        }

        private void mCurDirTb_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                if (!openBranchRecursive(this.mCurDirTb.Text))
                {
                    MyMessageBox.show(MyMessageBox.Type.Message, "Path not found!", "Error");
                }
            }
        }

        private void mSelectBtn_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void mCancelBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void mFileTv_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (isFootageDir(mSelectedDir))
            {
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Close();
            }
        }
    }
}
