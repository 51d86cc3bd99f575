/*
 * Builds a read-only rich-text summary of the settings collected by the setup wizard.
 * CopyCollectedDataToControls reads CollectedData, appends localized lines to a StringBuilder,
 * escapes user-entered values for RTF, then wraps the text in a minimal RTF document and assigns
 * it to the designer's rtfSummary box.
 */
using System;
using System.Text;
using System.Windows.Forms;
using GalvoMex;
using ELROVAN.DataAccess.UI.Properties;
using ELROVAN.Dms.Core.Data.StoredProc;
using ELROVAN.Dms.Core.Data.Tables;
using ELROVAN.Dms.Core.Data.Views;

namespace ELROVAN.DataAccess.UI.SetupWizard.Pages
{
    internal partial class SummaryPage : CreateDBWizardPage
    {
        /// <summary>
        /// Relabels the Next button on this page with the create-button text.
        /// </summary>
        public override string NextButtonText
        {
            get { return Resources.CreateButtonText; }
        }

        protected override void CopyCollectedDataToControls()
        {
            StringBuilder summText = new StringBuilder();
            summText.AppendLine(Resources.SetupSummary);
            // The backslash is escaped first and the braces after it, because RTF treats all three
            // as control characters; escaping the braces first would double their added
            // backslashes. For example, HOST\SQL{1} becomes HOST\\SQL\{1\}.
            summText.AppendLineFormat(Resources.DBType, CollectedData.DBAConnectionSettings.Server.Replace(@"\", @"\\").Replace("{", @"\{").Replace("}", @"\}"));
            summText.AppendLineFormat(Resources.DatabaseName, CollectedData.CreateDatabaseInfo.DatabaseName.Replace(@"\", @"\\").Replace("{", @"\{").Replace("}", @"\}"));
            summText.AppendLineFormat(Resources.Encryption, CollectedData.DBAConnectionSettings.ProtocolEncryption ? Resources.Yes : Resources.No);

            // The storage section depends on the database type: MSSQL lists the data and log
            // files, Azure lists the maximum size, Oracle lists the datafile only when a
            // tablespace will be created, and any other type adds nothing.
            switch (CollectedData.DBAConnectionSettings.DatabaseType)
            {
                case DbType.MSSQL:
                    summText.AppendLine();
                    summText.AppendLineFormat(Resources.TransactionLog);
                    summText.AppendLineFormat(Resources.DatabaseFile, CollectedData.CreateDatabaseInfo.DatafileInformation.FilePath.Replace(@"\", @"\\").Replace("{", @"\{").Replace("}", @"\}"));
                    summText.AppendLineFormat(Resources.InitialSize, CollectedData.CreateDatabaseInfo.DatafileInformation.InitialSize);
                    // Any growth type other than KB is labelled MB.
                    summText.AppendLineFormat(Resources.AutoGrowthSize, CollectedData.CreateDatabaseInfo.DatafileInformation.AutoGrowSize, CollectedData.CreateDatabaseInfo.DatafileInformation.AutoGrowType == Granularity.KB ? Resources.lblKB : Resources.lblMB);
                    summText.AppendLine();
                    summText.AppendLineFormat(Resources.dbDatabaseFile, CollectedData.CreateDatabaseInfo.LogfileInformation.FilePath.Replace(@"\", @"\\").Replace("{", @"\{").Replace("}", @"\}"));
                    summText.AppendLineFormat(Resources.InitialSize, CollectedData.CreateDatabaseInfo.LogfileInformation.InitialSize);
                    summText.AppendLineFormat(Resources.AutoGrowthSize, CollectedData.CreateDatabaseInfo.LogfileInformation.AutoGrowSize, CollectedData.CreateDatabaseInfo.LogfileInformation.AutoGrowType == Granularity.KB ? Resources.lblKB : Resources.lblMB);
                    break;
                case DbType.MSSQLAZURE:
                    {
                        summText.AppendLine();
                        summText.AppendLineFormat(Resources.TransactionLog);
                        // Any value other than UpTo1GB is shown as up to 10 GB.
                        summText.AppendLineFormat(Resources.MaxDatabaseSize, (CollectedData.CreateDatabaseInfo.MaxDatabaseSize == MaxDatabaseSize.UpTo1GB ? Resources.UpTo1GB : Resources.UpTo10GB));
                        break;
                    }
                case DbType.ORACLE:
                    if (CollectedData.CreateDatabaseInfo.DatafileInformation.OracleShouldCreateTablespace)
                    {
                        summText.AppendLine();
                        summText.AppendLineFormat(Resources.TransactionLog);
                        summText.AppendLineFormat(Resources.DatabaseFile, CollectedData.CreateDatabaseInfo.DatafileInformation.FilePath.Replace(@"\", @"\\").Replace("{", @"\{").Replace("}", @"\}"));
                        summText.AppendLineFormat(Resources.InitialSize, CollectedData.CreateDatabaseInfo.DatafileInformation.InitialSize);
                        summText.AppendLineFormat(Resources.AutoGrowthSize, CollectedData.CreateDatabaseInfo.DatafileInformation.AutoGrowSize, CollectedData.CreateDatabaseInfo.DatafileInformation.AutoGrowType == Granularity.KB ? Resources.lblKB : Resources.lblMB);
                    }
                    break;
            }
            summText.AppendLine();
            summText.AppendLineFormat(Resources.DataAccessLoginInformation);
                // Windows authentication shows no user name; otherwise the escaped user name is
                // shown, and the password line gets no argument, so the password value never
                // enters the text.
                if (CollectedData.CreateDatabaseInfo.LoginInformation.UseWindowsAuthentication)
                {
                    summText.AppendLineFormat(Resources.DataAccessUsesIntegratedSecurityAuthenticationNoUsername);
                }
                else
                {
                    summText.AppendLineFormat(Resources.DataAccessLoggedByUser, CollectedData.CreateDatabaseInfo.LoginInformation.UserName.Replace(@"\", @"\\").Replace("{", @"\{").Replace("}", @"\}"));
                    summText.AppendLineFormat(Resources.DataAccessLoggedPassword);
                }

            // Wraps the text in an RTF document with Arial as font 0 at 22 half-points (11 pt);
            // the doubled braces are literal braces in string.Format. RTF ignores raw line breaks,
            // so each one is prefixed with \line, e.g. "A" + NewLine + "B" becomes "A\line" +
            // NewLine + "B".
            this.rtfSummary.Rtf = string.Format(@"{{\rtf1\ansi\deff0{{\fonttbl{{\f0\fswiss Arial;}}}}\fs22 {0}}}", summText.ToString().Replace(Environment.NewLine, string.Format(@"\line{0}", Environment.NewLine)));
        }
    }
}
