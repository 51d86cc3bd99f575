/*
 * Lets the user set the data file and transaction log file of a new SQL Server database: the path,
 * initial size, autogrow amount and autogrow unit of each. CopyCollectedDataToControls fills the
 * controls from the shared CollectedData, and fills a blank path with the server's default folder
 * plus the database name. CopyControlsToCollectedData writes the controls back. Validate reads
 * only CollectedData, so it sees the user's edits only after they have been copied back. Every
 * server query borrows a client from DBAConnectionPool and returns it in a finally block.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GalvoMex;
using ELROVAN.DataAccess.Parameters;
using ELROVAN.DataAccess.Shared.WebCommunication;
using ELROVAN.DataAccess.Shared.WebCommunication.DeserializedXmlObjects;
using ELROVAN.DataAccess.UI.SetupWizard;
using ELROVAN.UI;

namespace ELROVAN.DataAccess.UI.SetupWizard.Pages
{
  internal partial class MSSqlDBFilesPage : CreateDBWizardPage
  {
    /// <summary>
    /// Disposed in Dispose when it is not null.
    /// </summary>
    private System.ComponentModel.IContainer components;

    public MSSqlDBFilesPage()
    {
      this.InitializeComponent();



      // CopyCollectedDataToControls picks the entry with (int)AutoGrowType, so the order of these
      // two items must match the numeric values of DatabaseFileGrowType.
      this.cbDatafileAutoGrow.Items.Clear();
      this.cbDatafileAutoGrow.Items.Add(new ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<DatabaseFileGrowType>("MB", DatabaseFileGrowType.MB));
      this.cbDatafileAutoGrow.Items.Add(new ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<DatabaseFileGrowType>("%", DatabaseFileGrowType.Percentage));
      this.cbDatafileAutoGrow.SelectedIndex = 0;

      this.cbLogfileAutoGrow.Items.Clear();
      this.cbLogfileAutoGrow.Items.Add(new ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<DatabaseFileGrowType>("MB", DatabaseFileGrowType.MB));
      this.cbLogfileAutoGrow.Items.Add(new ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<DatabaseFileGrowType>("%", DatabaseFileGrowType.Percentage));
      this.cbLogfileAutoGrow.SelectedIndex = 0;
    }

    public override bool IWantToBeNext()
    {
      // The page is offered only when the administrator connection targets MSSQL.
      return this.CollectedData.DBAConnectionSettings.DatabaseType == DbType.MSSQL;
    }



    protected override void CopyCollectedDataToControls()
    {
      string dataFilePath = this.CollectedData.CreateDatabaseInfo.DatafileInformation.FilePath;



      // A blank path becomes the server's default folder plus the database name. For example,
      // folder D:\Data and name Sales give D:\Data\Sales.mdf. If the lookup fails, the folder is
      // empty and Path.Combine yields just Sales.mdf.
      if (string.IsNullOrWhiteSpace(dataFilePath))
      {
        dataFilePath = Path.Combine(this.GetDefaultDataLocation(), $"{this.CollectedData.CreateDatabaseInfo.DatabaseName}.mdf");
      }

      this.txtDataFile.Text = dataFilePath;

      // NumericUpDown.Value throws for values outside Minimum..Maximum (1..999999 here), so the
      // stored value is clamped first. A stored 0 shows as 1, and 2000000 shows as 999999.
      this.nudDataFileSize.Value = Math.Min(this.nudDataFileSize.Maximum, Math.Max(this.nudDataFileSize.Minimum, this.CollectedData.CreateDatabaseInfo.DatafileInformation.InitialSize));

      this.nudAutoGrowDataFile.Value = Math.Min(this.nudAutoGrowDataFile.Maximum, Math.Max(this.nudAutoGrowDataFile.Minimum, this.CollectedData.CreateDatabaseInfo.DatafileInformation.AutoGrowSize));

      // An AutoGrowType whose number is not 0 or 1 has no matching item, and setting SelectedIndex
      // to it throws.
      this.cbDatafileAutoGrow.SelectedIndex = (int)this.CollectedData.CreateDatabaseInfo.DatafileInformation.AutoGrowType;



      string logFilePath = this.CollectedData.CreateDatabaseInfo.LogfileInformation.FilePath;

      if (string.IsNullOrWhiteSpace(logFilePath))
      {
        logFilePath = Path.Combine(this.GetDefaultTransactionLogLocation(), $"{this.CollectedData.CreateDatabaseInfo.DatabaseName}.ldf");
      }

      this.txtLogFile.Text = logFilePath;

      this.nudLogFileSize.Value = Math.Min(this.nudLogFileSize.Maximum, Math.Max(this.nudLogFileSize.Minimum, this.CollectedData.CreateDatabaseInfo.LogfileInformation.InitialSize));

      this.nudAutoGrowLogFile.Value = Math.Min(this.nudAutoGrowLogFile.Maximum, Math.Max(this.nudAutoGrowLogFile.Minimum, this.CollectedData.CreateDatabaseInfo.LogfileInformation.AutoGrowSize));

      this.cbLogfileAutoGrow.SelectedIndex = (int)this.CollectedData.CreateDatabaseInfo.LogfileInformation.AutoGrowType;
    }



    protected override void CopyControlsToCollectedData()
    {
      // Trimming turns a whitespace-only path into an empty string, which Validate then rejects.
      this.CollectedData.CreateDatabaseInfo.DatafileInformation.FilePath = this.txtDataFile.Text.Trim();
      this.CollectedData.CreateDatabaseInfo.DatafileInformation.InitialSize = this.nudDataFileSize.Value;
      this.CollectedData.CreateDatabaseInfo.DatafileInformation.AutoGrowSize = this.nudAutoGrowDataFile.Value;
      // The combo is a DropDownList whose index is always set, so SelectedItem is one of the
      // ComboBoxItem entries added in the constructor.
      this.CollectedData.CreateDatabaseInfo.DatafileInformation.AutoGrowType = ((ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<DatabaseFileGrowType>)this.cbDatafileAutoGrow.SelectedItem).Value;

      this.CollectedData.CreateDatabaseInfo.LogfileInformation.FilePath = this.txtLogFile.Text.Trim();
      this.CollectedData.CreateDatabaseInfo.LogfileInformation.InitialSize = this.nudLogFileSize.Value;
      this.CollectedData.CreateDatabaseInfo.LogfileInformation.AutoGrowSize = this.nudAutoGrowLogFile.Value;
      this.CollectedData.CreateDatabaseInfo.LogfileInformation.AutoGrowType = ((ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<DatabaseFileGrowType>)this.cbLogfileAutoGrow.SelectedItem).Value;
    }

    protected override bool Validate()
    {
      // Only the paths are checked here, because the size controls cannot leave their 1..999999
      // range.
      if (string.IsNullOrEmpty(this.CollectedData.CreateDatabaseInfo.DatafileInformation.FilePath))
      {
        this.ShowValidationErrorMessage(Properties.Resources.NoLocalDataFileIsProvided);
        return false;
      }

      if (string.IsNullOrEmpty(this.CollectedData.CreateDatabaseInfo.LogfileInformation.FilePath))
      {
        this.ShowValidationErrorMessage(Properties.Resources.NoLocalTransactionLogFileIsProvided);
        return false;
      }

      return true;
    }

    private void btnBrowseDataFolder_Click(object sender, EventArgs e)
    {
      // The dialog starts in the folder of the current path, and the file name is kept. For
      // example, C:\Old\Sales.mdf with E:\Db chosen becomes E:\Db\Sales.mdf. On cancel
      // SelectFolder returns the starting folder, so the text stays the same.
      this.txtDataFile.Text = Path.Combine(this.SelectFolder(string.IsNullOrWhiteSpace(this.txtDataFile.Text) ? string.Empty : Path.GetDirectoryName(this.txtDataFile.Text)) ?? string.Empty, Path.GetFileName(this.txtDataFile.Text));
    }

    private void btnBrowseTransactionLogFolder_Click(object sender, EventArgs e)
    {
      this.txtLogFile.Text = Path.Combine(this.SelectFolder(string.IsNullOrWhiteSpace(this.txtLogFile.Text) ? string.Empty : Path.GetDirectoryName(this.txtLogFile.Text)) ?? string.Empty, Path.GetFileName(this.txtLogFile.Text));
    }

    /// <summary>
    /// Returns an empty string when no client can be borrowed or the query throws. Exceptions go to
    /// ExceptionHandler instead of reaching the caller.
    /// </summary>
    private string GetDefaultDataLocation()
    {
      string result = string.Empty;



      DbClient.IDbClient client = null;

      try
      {
        if (this.CollectedData.DBAConnectionPool.TryGetClient(out client))
        {
          string defaultData;

          ((DbClient.MsSqlClient)client).TryGetDefaultDataLocation(out defaultData);

          result = defaultData ?? string.Empty;
        }
      }
      catch (Exception e)
      {
        ExceptionHandler.HandleException(e);
      }
      finally
      {
        // Runs even when TryGetClient failed and client is still null.
        this.CollectedData.DBAConnectionPool.ReturnClient(ref client);
      }

      return result;
    }

    /// <summary>
    /// Works the same way as GetDefaultDataLocation, but asks for the log folder, and also returns
    /// an empty string on any failure.
    /// </summary>
    private string GetDefaultTransactionLogLocation()
    {
      string result = string.Empty;



      DbClient.IDbClient client = null;

      try
      {
        if (this.CollectedData.DBAConnectionPool.TryGetClient(out client))
        {
          string defaultLogLocation;

          ((DbClient.MsSqlClient)client).TryGetDefaultTransactionLogLocation(out defaultLogLocation);

          result = defaultLogLocation ?? string.Empty;
        }
      }
      catch (Exception e)
      {
        ExceptionHandler.HandleException(e);
      }
      finally
      {
        this.CollectedData.DBAConnectionPool.ReturnClient(ref client);
      }

      return result;
    }

    /// <summary>
    /// Returns currentFolderPath unless the user confirms a non-empty folder. Errors are also
    /// handled by falling back to it.
    /// </summary>
    private string SelectFolder(string currentFolderPath)
    {
      string result = currentFolderPath;



      DbClient.IDbClient client = null;

      try
      {
        if (this.CollectedData.DBAConnectionPool.TryGetClient(out client))
        {
          // The dialog works through the borrowed MsSqlClient. The client goes back to the pool in
          // the finally block, and that runs only after the dialog has closed and been disposed.
          using (SqlSelectFolderDialog folderDialog = new SqlSelectFolderDialog((DbClient.MsSqlClient)client))
          {
            if (folderDialog.ShowDialog() == DialogResult.OK)
            {
              string selectedFolder = folderDialog.SelectedFolder;

              if (string.IsNullOrEmpty(selectedFolder) == false)
              {
                result = selectedFolder;
              }
            }

            folderDialog.Dispose();
          }
        }
      }
      catch (Exception e)
      {
        ExceptionHandler.HandleException(e);
      }
      finally
      {
        this.CollectedData.DBAConnectionPool.ReturnClient(ref client);
      }

      return result;
    }

    #region Disposing
    /// <summary>
    /// Disposes the designer components before the base class releases its own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (this.components != null))
      {
        this.components.Dispose();
      }

      base.Dispose(disposing);
    }
    #endregion

    #region Windows Form Designer generated code
    /// <summary>
    /// Sets each size and autogrow control to the range 1..999999. The designer defaults are data
    /// size 25, data autogrow 10, log size 10 and log autogrow 5; CopyCollectedDataToControls
    /// replaces them whenever the page shows collected data.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MSSqlDBFilesPage));
      this.button1 = new System.Windows.Forms.Button();
      this.nudAutoGrowLogFile = new System.Windows.Forms.NumericUpDown();
      this.nudAutoGrowDataFile = new System.Windows.Forms.NumericUpDown();
      this.nudLogFileSize = new System.Windows.Forms.NumericUpDown();
      this.nudDataFileSize = new System.Windows.Forms.NumericUpDown();
      this.btnBrowseTransactionLogFolder = new System.Windows.Forms.Button();
      this.btnBrowseDataFolder = new System.Windows.Forms.Button();
      this.cbLogfileAutoGrow = new System.Windows.Forms.ComboBox();
      this.cbDatafileAutoGrow = new System.Windows.Forms.ComboBox();
      this.Label18 = new System.Windows.Forms.Label();
      this.Label22 = new System.Windows.Forms.Label();
      this.txtLogFile = new System.Windows.Forms.TextBox();
      this.txtDataFile = new System.Windows.Forms.TextBox();
      this.Label15 = new System.Windows.Forms.Label();
      this.Label16 = new System.Windows.Forms.Label();
      this.Label17 = new System.Windows.Forms.Label();
      this.Label14 = new System.Windows.Forms.Label();
      this.Label13 = new System.Windows.Forms.Label();
      this.Label12 = new System.Windows.Forms.Label();
      this.Label11 = new System.Windows.Forms.Label();
      this.Label10 = new System.Windows.Forms.Label();
      this.contentPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudAutoGrowLogFile)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudAutoGrowDataFile)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudLogFileSize)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudDataFileSize)).BeginInit();
      this.SuspendLayout();
      // 
      // contentPanel
      // 
      this.contentPanel.Controls.Add(this.nudAutoGrowLogFile);
      this.contentPanel.Controls.Add(this.nudAutoGrowDataFile);
      this.contentPanel.Controls.Add(this.nudLogFileSize);
      this.contentPanel.Controls.Add(this.nudDataFileSize);
      this.contentPanel.Controls.Add(this.btnBrowseTransactionLogFolder);
      this.contentPanel.Controls.Add(this.btnBrowseDataFolder);
      this.contentPanel.Controls.Add(this.cbLogfileAutoGrow);
      this.contentPanel.Controls.Add(this.cbDatafileAutoGrow);
      this.contentPanel.Controls.Add(this.Label18);
      this.contentPanel.Controls.Add(this.Label22);
      this.contentPanel.Controls.Add(this.txtLogFile);
      this.contentPanel.Controls.Add(this.txtDataFile);
      this.contentPanel.Controls.Add(this.Label15);
      this.contentPanel.Controls.Add(this.Label16);
      this.contentPanel.Controls.Add(this.Label17);
      this.contentPanel.Controls.Add(this.Label14);
      this.contentPanel.Controls.Add(this.Label13);
      this.contentPanel.Controls.Add(this.Label12);
      this.contentPanel.Controls.Add(this.Label11);
      this.contentPanel.Controls.Add(this.Label10);
      resources.ApplyResources(this.subtitleLabel, "subtitleLabel");
      resources.ApplyResources(this.titleLabel, "titleLabel");
      // 
      // button1
      // 
      resources.ApplyResources(this.button1, "button1");
      this.button1.Name = "button1";
      // 
      // nudAutoGrowLogFile
      // 
      resources.ApplyResources(this.nudAutoGrowLogFile, "nudAutoGrowLogFile");
      this.nudAutoGrowLogFile.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
      this.nudAutoGrowLogFile.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.nudAutoGrowLogFile.Name = "nudAutoGrowLogFile";
      this.nudAutoGrowLogFile.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
      // 
      // nudAutoGrowDataFile
      // 
      resources.ApplyResources(this.nudAutoGrowDataFile, "nudAutoGrowDataFile");
      this.nudAutoGrowDataFile.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
      this.nudAutoGrowDataFile.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.nudAutoGrowDataFile.Name = "nudAutoGrowDataFile";
      this.nudAutoGrowDataFile.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
      // 
      // nudLogFileSize
      // 
      resources.ApplyResources(this.nudLogFileSize, "nudLogFileSize");
      this.nudLogFileSize.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
      this.nudLogFileSize.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.nudLogFileSize.Name = "nudLogFileSize";
      this.nudLogFileSize.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
      // 
      // nudDataFileSize
      // 
      resources.ApplyResources(this.nudDataFileSize, "nudDataFileSize");
      this.nudDataFileSize.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
      this.nudDataFileSize.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.nudDataFileSize.Name = "nudDataFileSize";
      this.nudDataFileSize.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
      // 
      // btnBrowseTransactionLogFolder
      // 
      resources.ApplyResources(this.btnBrowseTransactionLogFolder, "btnBrowseTransactionLogFolder");
      this.btnBrowseTransactionLogFolder.Name = "btnBrowseTransactionLogFolder";
      this.btnBrowseTransactionLogFolder.UseVisualStyleBackColor = true;
      this.btnBrowseTransactionLogFolder.Click += new System.EventHandler(this.btnBrowseTransactionLogFolder_Click);
      // 
      // btnBrowseDataFolder
      // 
      resources.ApplyResources(this.btnBrowseDataFolder, "btnBrowseDataFolder");
      this.btnBrowseDataFolder.Name = "btnBrowseDataFolder";
      this.btnBrowseDataFolder.UseVisualStyleBackColor = true;
      this.btnBrowseDataFolder.Click += new System.EventHandler(this.btnBrowseDataFolder_Click);
      // 
      // cbLogfileAutoGrow
      // 
      this.cbLogfileAutoGrow.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbLogfileAutoGrow.FormattingEnabled = true;
      resources.ApplyResources(this.cbLogfileAutoGrow, "cbLogfileAutoGrow");
      this.cbLogfileAutoGrow.Name = "cbLogfileAutoGrow";
      // 
      // cbDatafileAutoGrow
      // 
      this.cbDatafileAutoGrow.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbDatafileAutoGrow.FormattingEnabled = true;
      resources.ApplyResources(this.cbDatafileAutoGrow, "cbDatafileAutoGrow");
      this.cbDatafileAutoGrow.Name = "cbDatafileAutoGrow";
      // 
      // Label18
      // 
      resources.ApplyResources(this.Label18, "Label18");
      this.Label18.Name = "Label18";
      // 
      // Label22
      // 
      resources.ApplyResources(this.Label22, "Label22");
      this.Label22.Name = "Label22";
      // 
      // txtLogFile
      // 
      resources.ApplyResources(this.txtLogFile, "txtLogFile");
      this.txtLogFile.Name = "txtLogFile";
      // 
      // txtDataFile
      // 
      resources.ApplyResources(this.txtDataFile, "txtDataFile");
      this.txtDataFile.Name = "txtDataFile";
      // 
      // Label15
      // 
      resources.ApplyResources(this.Label15, "Label15");
      this.Label15.Name = "Label15";
      // 
      // Label16
      // 
      resources.ApplyResources(this.Label16, "Label16");
      this.Label16.Name = "Label16";
      // 
      // Label17
      // 
      resources.ApplyResources(this.Label17, "Label17");
      this.Label17.Name = "Label17";
      // 
      // Label14
      // 
      resources.ApplyResources(this.Label14, "Label14");
      this.Label14.Name = "Label14";
      // 
      // Label13
      // 
      resources.ApplyResources(this.Label13, "Label13");
      this.Label13.Name = "Label13";
      // 
      // Label12
      // 
      resources.ApplyResources(this.Label12, "Label12");
      this.Label12.Name = "Label12";
      // 
      // Label11
      // 
      resources.ApplyResources(this.Label11, "Label11");
      this.Label11.Name = "Label11";
      // 
      // Label10
      // 
      resources.ApplyResources(this.Label10, "Label10");
      this.Label10.Name = "Label10";
      // 
      // MSSqlDBFilesPage
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Name = "MSSqlDBFilesPage";
      this.contentPanel.ResumeLayout(false);
      this.contentPanel.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudAutoGrowLogFile)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudAutoGrowDataFile)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudLogFileSize)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudDataFileSize)).EndInit();
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.NumericUpDown nudAutoGrowLogFile;
    private System.Windows.Forms.NumericUpDown nudAutoGrowDataFile;
    private System.Windows.Forms.NumericUpDown nudLogFileSize;
    private System.Windows.Forms.NumericUpDown nudDataFileSize;
    internal System.Windows.Forms.Button btnBrowseTransactionLogFolder;
    internal System.Windows.Forms.Button btnBrowseDataFolder;
    /// <summary>
    /// Holds the ComboBoxItem&lt;DatabaseFileGrowType&gt; entries added in the constructor.
    /// </summary>
    internal System.Windows.Forms.ComboBox cbLogfileAutoGrow;
    internal System.Windows.Forms.ComboBox cbDatafileAutoGrow;
    internal System.Windows.Forms.Label Label18;
    internal System.Windows.Forms.Label Label22;
    internal System.Windows.Forms.TextBox txtLogFile;
    internal System.Windows.Forms.TextBox txtDataFile;
    internal System.Windows.Forms.Label Label15;
    internal System.Windows.Forms.Label Label16;
    internal System.Windows.Forms.Label Label17;
    internal System.Windows.Forms.Label Label14;
    internal System.Windows.Forms.Label Label13;
    internal System.Windows.Forms.Label Label12;
    internal System.Windows.Forms.Label Label11;
    internal System.Windows.Forms.Label Label10;
    #endregion
  }
}
