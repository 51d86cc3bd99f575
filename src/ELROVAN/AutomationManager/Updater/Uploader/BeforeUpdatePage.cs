/*
 * Shows, on a wizard page, the tasklets about to be imported, each with how it compares to the
 * version already stored, and offers Upgrade only if any rows are listed. When the page becomes
 * active, the handler takes the tasklet set from the shared import manager and passes it to
 * DisplayTasklets. DisplayTasklets looks up each tasklet's stored extract through a pooled
 * database client, fills the list view and builds status-overlaid icons in the parent form's
 * shared 16-pixel image list. The column sorter created in the constructor is used both by the
 * sort after filling and by column clicks, so they share one sort state.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using ELROVAN.AutomationManager.Tasklets;
using ELROVAN.AutomationManager.Entities.Tasklets;
using ELROVAN.AutomationManager.DataAccess.Tasklets;
using static ELROVAN.DataAccess.Datastore;
using GalvoMex;
using GalvoMex.UI;
using ELROVAN.ZLib;

namespace ELROVAN.AutomationManager.Updater.Uploader
{
    public partial class BeforeUpdatePage : ELROVAN.UI.Wizard.InternalWizardPage
    {
        /// <summary>
        /// Sort column and order, shared by SortList after the list is filled and by the
        /// column-click handler.
        /// </summary>
        private AddOnImporter.ListViewColumnSorter lvwColumnSorter;

        public BeforeUpdatePage()
        {
            InitializeComponent();

            // Must follow InitializeComponent, since lvContent is created there; the helper sets
            // up the list and the sorter.
            AddOnImporter.TaskletListview.InitializeList(ref lvContent, ref lvwColumnSorter);

            // Replaces the designer's banner texts with resource strings.
            this.Banner.Title = AddOnImporter.Properties.Resources.BeforeUpdate_Title;
            this.Banner.Subtitle = AddOnImporter.Properties.Resources.BeforeUpdate_SubTitle;
        }

        /// <summary>
        /// Returns the number of rows shown, which the caller uses to decide whether Upgrade is
        /// enabled; requires the parent form to be an UploaderForm.
        /// </summary>
        private int DisplayTasklets(IEnumerable<Tasklet> tasklets)
        {
            ImageList imgList16 = ((UploaderForm)this.ParentForm).imgList16;

            ELROVAN.DataAccess.DbClient.IDbClient dbClient = null;
            try
            {
                // If no client is obtained, the list is left untouched and the count returned is
                // whatever the list held before.
                if (ClientPool.TryGetClient(out dbClient))
                {
                    lvContent.Items.Clear();
                    lvContent.SmallImageList = imgList16;

                    if (tasklets != null)
                    {
                        foreach (Tasklet tasklet in tasklets)
                        {
                            TaskletExtract currentTasklet;
                            // Tasklets whose lookup fails get no row; a successful lookup with a
                            // null extract means nothing is stored yet.
                            if (TaskletsDataAccess.TryGetTaskletExtract(dbClient, tasklet.Entity.Identifier, out currentTasklet))
                            {
                                Int32 newVersion = tasklet.Entity.Version.Version;
                                String versionText = newVersion.ToString(CultureInfo.InvariantCulture);
                                // Default for a tasklet not yet stored: marked as an upgrade and
                                // shown with only the new version number.
                                String subtext = TranslatedText.Upgrade;

                                // Example: stored 3 and incoming 5 gives upgrade with both
                                // numbers; stored 5 and incoming 3 gives downgrade with both
                                // numbers; equal versions give overwrite with the single number.
                                if (currentTasklet != null)
                                {
                                    if (currentTasklet.Version.Version < tasklet.Entity.Version.Version)
                                    {
                                        subtext = TranslatedText.Upgrade;
                                        versionText = String.Format(TranslatedText.IncreasedVersionFormatString, currentTasklet.Version.Version.ToString(CultureInfo.InvariantCulture), tasklet.Entity.Version.Version.ToString(CultureInfo.InvariantCulture));
                                    }
                                    else if (currentTasklet.Version.Version > tasklet.Entity.Version.Version)
                                    {
                                        subtext = TranslatedText.Downgrade;
                                        versionText = String.Format(TranslatedText.IncreasedVersionFormatString, currentTasklet.Version.Version.ToString(CultureInfo.InvariantCulture), tasklet.Entity.Version.Version.ToString(CultureInfo.InvariantCulture));
                                    }
                                    else
                                    {
                                        subtext = TranslatedText.Overwrite;
                                        versionText = tasklet.Entity.Version.Version.ToString(CultureInfo.InvariantCulture);
                                    }
                                }

                                // Fallback key used when the tasklet has no icon of its own; an
                                // image under this key must already be in the list.
                                String imgName = TranslatedText.Tasklet;

                                ListViewItem item = lvContent.Items.AddWithTextAndSubItems(tasklet.Entity.ActionInfo.Category,
                                    tasklet.Entity.ActionInfo.Subject,
                                    tasklet.Entity.ActionInfo.Verb,
                                    versionText);
                                item.Tag = tasklet;

                                if (tasklet.Entity.Icon16.HasIconData)
                                {
                                    // The identifier string keys the icon, so each tasklet icon is
                                    // decompressed and added only once, even across repeated page
                                    // activations.
                                    imgName = tasklet.Entity.Identifier.ToELROVANString();
                                    if (!imgList16.Images.ContainsKey(imgName))
                                    {
                                        using (MemoryStream ms = new MemoryStream(tasklet.Entity.Icon16.IconData.Uncompress()))
                                        {
                                            using (Icon icon = new Icon(ms))
                                            {
                                                imgList16.Images.Add(imgName, icon);
                                            }
                                        }
                                    }
                                }
                                // Key combining icon and status, so each icon/status pair is
                                // composed once and reused for later rows.
                                String imgNameOverlay = String.Format(TranslatedText.ListSubtextFormat, imgName, subtext);

                                if (!imgList16.Images.ContainsKey(imgNameOverlay))
                                {
                                    // Both the base image and the status image must exist under
                                    // these keys; the status image is drawn at the top-left over
                                    // the base.
                                    Image imgOriginal = imgList16.Images[imgName];
                                    Image imgOverlay = imgList16.Images[subtext];
                                    using (Graphics g = Graphics.FromImage(imgOriginal))
                                    {
                                        g.DrawImage(imgOverlay, 0, 0);
                                    }
                                    imgList16.Images.Add(imgNameOverlay, imgOriginal);
                                }
                                imgName = imgNameOverlay;

                                item.ImageKey = imgName;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported rather than thrown; rows added before the failure stay in
                // the list.
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Runs on every path, including when TryGetClient failed and dbClient is still
                // null.
                ClientPool.ReturnClient(ref dbClient);
            }
            // Sorting and counting happen even after an error, so the count matches the rows
            // actually shown.
            AddOnImporter.TaskletListview.SortList(ref lvContent, ref lvwColumnSorter);
            return lvContent.Items.Count;
        }

        /// <summary>
        /// Runs each time the page is shown, so the list is rebuilt from the manager's current
        /// state.
        /// </summary>
        private void PreUpdatePage_SetActive(object sender, CancelEventArgs e)
        {
            int count = 0;
            // The wait cursor is released before the buttons are set.
            using (AddOnImporter.WaitCursorHelper w = new AddOnImporter.WaitCursorHelper(this.ParentForm))
            {
                IEnumerable<AddOn> addOns = Singleton<AddOnImporter.TaskletImportManager>.Instance.AddOns;
                IEnumerable<Tasklet> tasklets;
                // When add-ons are loaded, their tasklets are shown; otherwise the manager's
                // standalone tasklets are shown.
                if (addOns != null)
                {
                    tasklets = Singleton<AddOnImporter.TaskletImportManager>.Instance.AddOnTasklets;
                }
                else
                {
                    tasklets = Singleton<AddOnImporter.TaskletImportManager>.Instance.Tasklets;
                }
                count = DisplayTasklets(tasklets);
            }

            // With nothing to import, only Back is enabled.
            if (count == 0)
            {
                SetWizardButtons(ELROVAN.UI.Wizard.WizardButtons.Back);
                return;
            }
            SetWizardButtons(ELROVAN.UI.Wizard.WizardButtons.Back | ELROVAN.UI.Wizard.WizardButtons.Upgrade);
        }

        /// <summary>
        /// Clicking the column already sorted flips its order; clicking any other column sorts by
        /// it ascending.
        /// </summary>
        private void lvContents_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (e.Column == lvwColumnSorter.SortColumn)
            {
                if (lvwColumnSorter.Order == SortOrder.Ascending)
                {
                    lvwColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    lvwColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                lvwColumnSorter.SortColumn = e.Column;
                lvwColumnSorter.Order = SortOrder.Ascending;
            }
            this.lvContent.Sort();
        }

        private void BeforeUpdatePage_WizardBack(object sender, ELROVAN.UI.Wizard.WizardPageEventArgs e)
        {
            // The previous page depends on whether the login name contains a fixed text: if it
            // does, Back goes to ChangeFolder, otherwise to Start.
            if (ELROVAN.AutomationManager.DataAccess.Components.AuditsDataAccess.WisdomLogin.Contains("Seth"))
            {
                e.NewPage = "ChangeFolder";
            }
            else
            {
                e.NewPage = "Start";
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit Dispose call, not from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
