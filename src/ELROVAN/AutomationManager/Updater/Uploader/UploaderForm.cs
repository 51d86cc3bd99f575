/*
 * The installer's wizard form: it adds its nine pages in order and builds the shared 16x16 image
 * list that the tasklet pages draw on. Besides the plain tasklet image, stored under both
 * "DefaultIcon" and TranslatedText.Tasklet, it holds one transparent overlay per kind of version
 * change. All of these images are drawn in code.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ELROVAN.UI.Wizard;

namespace ELROVAN.AutomationManager.Updater.Uploader
{
	/// <summary>
	/// The installer's wizard: Start, EULA, package choice ("ChangeFolder"), package type, datastore settings,
	/// package contents, comparison with the datastore, import ("ImportPage") and completion.
	/// </summary>
	public class UploaderForm : WizardSheet
	{
		private IContainer components;
		/// <summary>16x16 icons of the tasklet lists: "DefaultIcon", the TranslatedText keys and the tasklets' own icons.</summary>
		internal ImageList imgList16;
		private StartPage startPage;
		private EulaPage eulaPage;
		private BrowsePackagePage browsePackagePage;
		private PackageSelectPage packageSelectPage;
		private DbConfigPage dbConfigPage;
		private DisplayContentsPage displayContentsPage;
		private BeforeUpdatePage beforeUpdatePage;
		private ImportPage importPage;
		private CompletePage completePage;

		public UploaderForm()
		{
			InitializeComponent();
			Text = AddOnImporter.Program.Title;
			imgList16.Images.Add("DefaultIcon", DrawTasklet());
			imgList16.Images.Add(TranslatedText.Tasklet, DrawTasklet());
			// Upgrade gets a green up arrow, Downgrade a red down arrow and Overwrite a blue dot,
			// each keyed by its TranslatedText constant.
			imgList16.Images.Add(TranslatedText.Upgrade, DrawOverlay(Color.ForestGreen, 1));
			imgList16.Images.Add(TranslatedText.Downgrade, DrawOverlay(Color.Firebrick, -1));
			imgList16.Images.Add(TranslatedText.Overwrite, DrawOverlay(Color.RoyalBlue, 0));
		}

		private static Bitmap DrawTasklet()
		{
			Bitmap bitmap = new Bitmap(16, 16);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.Transparent);
				// A 13x12 steel-blue block from (1,2) carries two white lines, the lower one
				// shorter (x 3..8 against 3..11).
				g.FillRectangle(Brushes.SteelBlue, 1, 2, 13, 12);
				g.DrawLine(Pens.White, 3, 6, 11, 6);
				g.DrawLine(Pens.White, 3, 10, 8, 10);
			}
			return bitmap;
		}

		/// <summary>Transparent 16x16 overlay with a mark in the lower right corner: an arrow up (1) or down (-1), or a dot (0).</summary>
		private static Bitmap DrawOverlay(Color color, int direction)
		{
			Bitmap bitmap = new Bitmap(16, 16);
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Brush brush = new SolidBrush(color))
			{
				g.Clear(Color.Transparent);
				g.SmoothingMode = SmoothingMode.AntiAlias;
				// The up arrow has its tip at (11,7) and a shaft from x 9 to 13 down to the bottom
				// edge; the down arrow mirrors it, with its tip at (11,16). Both marks, and the
				// dot, stay in the lower right quarter, which leaves the icon beneath visible.
				if (direction > 0)
					g.FillPolygon(brush, new[] { new Point(11, 7), new Point(16, 12), new Point(13, 12), new Point(13, 16), new Point(9, 16), new Point(9, 12), new Point(6, 12) });
				else if (direction < 0)
					g.FillPolygon(brush, new[] { new Point(11, 16), new Point(16, 11), new Point(13, 11), new Point(13, 7), new Point(9, 7), new Point(9, 11), new Point(6, 11) });
				else
					g.FillEllipse(brush, 8, 8, 8, 8);
			}
			return bitmap;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.imgList16 = new System.Windows.Forms.ImageList(this.components);
			this.startPage = new StartPage();
			this.eulaPage = new EulaPage();
			this.browsePackagePage = new BrowsePackagePage();
			this.packageSelectPage = new PackageSelectPage();
			this.dbConfigPage = new DbConfigPage();
			this.displayContentsPage = new DisplayContentsPage();
			this.beforeUpdatePage = new BeforeUpdatePage();
			this.importPage = new ImportPage();
			this.completePage = new CompletePage();
			this.SuspendLayout();
			// 
			// imgList16
			// 
			this.imgList16.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imgList16.ImageSize = new System.Drawing.Size(16, 16);
			this.imgList16.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// pages
			// 
			this.startPage.Name = "Start";
			this.eulaPage.Name = "EulaPage";
			this.browsePackagePage.Name = "ChangeFolder";
			this.packageSelectPage.Name = "PackageSelectPage";
			this.dbConfigPage.Name = "DbConfigPage";
			this.displayContentsPage.Name = "DisplayContentsPage";
			this.beforeUpdatePage.Name = "BeforeUpdatePage";
			this.importPage.Name = "ImportPage";
			this.completePage.Name = "Complete";
			this.Pages.Add(this.startPage);
			this.Pages.Add(this.eulaPage);
			this.Pages.Add(this.browsePackagePage);
			this.Pages.Add(this.packageSelectPage);
			this.Pages.Add(this.dbConfigPage);
			this.Pages.Add(this.displayContentsPage);
			this.Pages.Add(this.beforeUpdatePage);
			this.Pages.Add(this.importPage);
			this.Pages.Add(this.completePage);
			// 
			// UploaderForm
			// 
			this.ClientSize = new System.Drawing.Size(661, 436);
			this.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.Name = "UploaderForm";
			this.ResumeLayout(false);
		}
	}
}
