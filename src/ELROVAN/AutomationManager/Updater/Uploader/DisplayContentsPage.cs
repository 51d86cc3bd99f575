/*
 * A wizard page that fills a checkbox list view with the tasklets about to be imported. It lists
 * the add-on tasklets when the import manager holds add-ons, and its plain tasklets otherwise. The
 * list is loaded once, on first activation, and only Back stays enabled when nothing is listed.
 * Icons go into the parent UploaderForm's shared 16x16 image list, so the page must be hosted in
 * that form. Column clicks re-sort the list through the shared column sorter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AddOnImporter;
using ELROVAN.AutomationManager.Tasklets;
using GalvoMex;
using GalvoMex.UI;
using ELROVAN.UI.Wizard;
using ELROVAN.ZLib;

namespace ELROVAN.AutomationManager.Updater.Uploader
{
	public class DisplayContentsPage : InternalWizardPage
	{
		#region Fields
		private IContainer components;
		private ListView lvContent;
		private ListViewColumnSorter lvwColumnSorter;
		/// <summary>
		/// Set on first activation, so going Back and then Next again keeps the list and its
		/// checkboxes as they were.
		/// </summary>
		private bool _initialized;
		#endregion

		#region Ctor
		public DisplayContentsPage()
		{
			InitializeComponent();

			Banner.Title = AddOnImporter.Properties.Resources.DisplayContents_Title;
			Banner.Subtitle = AddOnImporter.Properties.Resources.DisplayContents_SubTitle;

			TaskletListview.InitializeList(ref lvContent, ref lvwColumnSorter);
		}
		#endregion

		#region Misc Private
		private int DisplayTasklets(IEnumerable<Tasklet> tasklets)
		{
			lvContent.Items.Clear();
			lvContent.SmallImageList = ((UploaderForm) ParentForm).imgList16;

			string iconKey;
			foreach (var tasklet in tasklets)
			{
				iconKey = "DefaultIcon";
				ListViewItem item = lvContent.Items.AddWithTextAndSubItems(tasklet.Entity.ActionInfo.Subject, tasklet.Entity.ActionInfo.Verb, tasklet.Entity.ActionInfo.Category, tasklet.Entity.Version.Version.ToString());
				item.Tag = tasklet;

				if (tasklet.Entity.Icon16.HasIconData)
				{
					// A tasklet icon is keyed by the tasklet's identifier and decoded only once; a
					// later tasklet with the same identifier reuses the cached image. Tasklets
					// without icon data keep DefaultIcon, which UploaderForm adds at start.
					iconKey = tasklet.Entity.Identifier.ToELROVANString();
					if (!lvContent.SmallImageList.Images.ContainsKey(iconKey))
					{
						// The stored icon data is compressed; it is uncompressed into a stream
						// that is read as an Icon, and both are disposed right after Add.
						using (var ms = new MemoryStream(tasklet.Entity.Icon16.IconData.Uncompress()))
						using (var icon = new Icon(ms))
							lvContent.SmallImageList.Images.Add(iconKey, icon);
					}
				}
				item.ImageKey = iconKey;
			}

			TaskletListview.SortList(ref lvContent, ref lvwColumnSorter);
			return lvContent.Items.Count;
		}
		#endregion

		#region Event Handling
		private void PreUpdatePage_SetActive(object sender, CancelEventArgs e)
		{
			if (!_initialized)
			{
				_initialized = true;
				int count;
				using (new WaitCursorHelper(ParentForm))
				{
					count = DisplayTasklets(Singleton<TaskletImportManager>.Instance.AddOns != null
						                        ? Singleton<TaskletImportManager>.Instance.AddOnTasklets
						                        : Singleton<TaskletImportManager>.Instance.Tasklets);
				}
				if (count == 0)
					SetWizardButtons(WizardButtons.Back);
			}
		}
		private void lvContents_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Clicking the column that is already sorted flips its order, while clicking another
			// column sorts that column ascending.
			if (e.Column == lvwColumnSorter.SortColumn)
			{
				if (lvwColumnSorter.Order == SortOrder.Ascending)
					lvwColumnSorter.Order = SortOrder.Descending;
				else
					lvwColumnSorter.Order = SortOrder.Ascending;
			}
			else
			{
				lvwColumnSorter.SortColumn = e.Column;
				lvwColumnSorter.Order = SortOrder.Ascending;
			}

			lvContent.Sort();
		}
		#endregion

		#region Disposal Methods
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer generated code
		private void InitializeComponent()
		{
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DisplayContentsPage));
            this.lvContent = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // Banner
            // 
            this.Banner.BackgroundImage = null;
            this.Banner.ForeColor = System.Drawing.Color.White;
            this.Banner.Size = new System.Drawing.Size(496, 61);
            this.Banner.Subtitle = "The following items will be imported";
            this.Banner.Title = "Package Contents";
            // 
            // lvContent
            // 
            this.lvContent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvContent.CheckBoxes = true;
            this.lvContent.Location = new System.Drawing.Point(3, 67);
            this.lvContent.Name = "lvContent";
            this.lvContent.Size = new System.Drawing.Size(490, 230);
            this.lvContent.TabIndex = 4;
            this.lvContent.UseCompatibleStateImageBehavior = false;
            this.lvContent.View = System.Windows.Forms.View.Details;
            this.lvContent.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvContents_ColumnClick);
            // 
            // DisplayContentsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lvContent);
            this.Name = "DisplayContentsPage";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.PreUpdatePage_SetActive);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.Controls.SetChildIndex(this.lvContent, 0);
            this.ResumeLayout(false);
		}
		#endregion
	}
}
