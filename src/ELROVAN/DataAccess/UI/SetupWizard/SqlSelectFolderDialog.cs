/*
 * Browses folders on the SQL Server machine, not the local file system, by running xp_dirtree
 * through an MsSqlClient. The dialog fills its tree with the top-level entries of a FolderTree and
 * gives each node a placeholder child so it can be expanded. On the first expansion it asks the
 * Folder behind the node to read its subfolders, then adds nodes for them. Each TreeNode keeps its
 * Folder in Tag, which SelectedFolder reads to return the server path.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using GalvoMex.Collections;

namespace ELROVAN.DataAccess.UI.SetupWizard
{
    /// <summary>
    /// A folder on the database server; its subfolders are read on demand.
    /// </summary>
    internal class Folder : ComplexTreeNode<FolderInfo>
    {
        public Folder(FolderInfo folderInfo)
            : base(folderInfo)
        {
        }

        /// <summary>
        /// Set only after a successful read; after a failed load it stays false, so the next
        /// expansion tries again.
        /// </summary>
        public bool ChildrenLoaded { get; private set; }

        /// <summary>Reads the subfolders from the server (xp_dirtree).</summary>
        public Result TryLoadChildren(MsSqlClient sqlClient)
        {
            // Starts as null so that CloseReader in finally receives a defined value when the
            // command fails before a reader exists.
            IDataReader reader = null;
            Result result;
            try
            {
                using (IDbCommand command = sqlClient.GetCommand())
                {
                    // Single quotes are doubled to keep the path inside the N'...' literal, so
                    // C:\it's becomes N'C:\it''s'. A depth of 1 lists only the direct children.
                    command.CommandText = string.Format("EXEC master..xp_dirtree N'{0}', 1, 0", Subject.Path.Replace("'", "''"));
                    result = sqlClient.TryExecuteReader(command, out reader, true);
                    if (result)
                    {
                        // Cleared before refilling so that a repeated load does not add the same
                        // subfolders twice.
                        Children.Clear();
                        while (reader.Read())
                        {
                            string name = reader.GetString(0);
                            // Column 0 holds the subfolder name, which is joined to the parent
                            // path: "D:\Data" plus "Logs" gives "D:\Data\Logs".
                            Children.Add(new Folder(new FolderInfo { Path = System.IO.Path.Combine(Subject.Path, name) }));
                        }
                        ChildrenLoaded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are turned into a failed Result after they are reported, so the
                // caller receives a failure instead of an exception.
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                sqlClient.CloseReader(ref reader);
            }
            return result;
        }
    }

    /// <summary>
    /// Lets the user pick a folder on the SQL Server machine (not on this computer).
    /// </summary>
    internal class SqlSelectFolderDialog : Form
    {
        private readonly MsSqlClient _sqlClient;
        private TreeView tvFolders;
        private Button btnOK;
        private Button btnCancel;

        public SqlSelectFolderDialog(MsSqlClient sqlClient)
        {
            _sqlClient = sqlClient;
            InitializeComponent();
            // Each top-level child of FolderTree is cast to Folder; any other node type throws
            // here.
            foreach (ComplexTreeNode<FolderInfo> drive in new FolderTree(sqlClient).Children)
                tvFolders.Nodes.Add(CreateNode((Folder)drive));
        }

        /// <summary>Path of the chosen folder on the server.</summary>
        public string SelectedFolder
        {
            // Null while nothing is selected.
            get { return tvFolders.SelectedNode == null ? null : ((Folder)tvFolders.SelectedNode.Tag).Subject.Path; }
        }

        private static TreeNode CreateNode(Folder folder)
        {
            TreeNode node = new TreeNode(folder.Subject.Name) { Tag = folder };
            // Without a child, the TreeView shows no expand button, and BeforeExpand would never
            // fire.
            node.Nodes.Add(string.Empty); // placeholder until expanded
            return node;
        }

        private void tvFolders_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            Folder folder = (Folder)e.Node.Tag;
            // Nodes that are already loaded keep the child nodes they got on the first expansion.
            if (folder.ChildrenLoaded)
                return;
            // Removes the placeholder first; if the load fails, the node is left with no children.
            e.Node.Nodes.Clear();
            if (folder.TryLoadChildren(_sqlClient))
            {
                foreach (ComplexTreeNode<FolderInfo> child in folder.Children)
                    e.Node.Nodes.Add(CreateNode((Folder)child));
            }
        }

        private void InitializeComponent()
        {
            this.tvFolders = new System.Windows.Forms.TreeView();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.tvFolders.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tvFolders.HideSelection = false;
            this.tvFolders.Location = new Point(12, 12);
            this.tvFolders.Name = "tvFolders";
            this.tvFolders.Size = new Size(340, 300);
            this.tvFolders.TabIndex = 0;
            this.tvFolders.BeforeExpand += new TreeViewCancelEventHandler(this.tvFolders_BeforeExpand);
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(196, 322);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(277, 322);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(364, 357);
            this.Controls.Add(this.tvFolders);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.Name = "SqlSelectFolderDialog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Select Folder on the Database Server";
            this.ResumeLayout(false);
        }
    }
}
