/*
 * Compares a base screenshot with a new one side by side, lists their layout differences and marks
 * the chosen one on both images. A caller sets ScreenshotFilename, then BaseFilename, then passes
 * the comparison lists to SetCompareData. SetCompareData fills two list boxes with items that
 * carry the model objects in their Tag. Selecting an item redraws both images with a rectangle
 * over the element and scrolls to it. Clearing the selection reloads the plain files. Both
 * handlers redraw from the stored file paths, so highlights never stack.
 */
namespace RalmeNex.UI.Eto.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    using Bitmap = global::Eto.Drawing.Bitmap;
    using Color = global::Eto.Drawing.Color;
    using Colors = global::Eto.Drawing.Colors;
    using Font = global::Eto.Drawing.Font;
    using FontDecoration = global::Eto.Drawing.FontDecoration;
    using FontStyle = global::Eto.Drawing.FontStyle;
    using Point = global::Eto.Drawing.Point;

    using global::Eto.Forms;
    using global::Eto.Serialization.Xaml;
    using IO = System.IO;

    using RalmeNex.Models;
    using RalmeNex.Resources;
    using RalmeNex.Views;

    public class ScreenshotResultDetailsForm : BaseForm, IScreenshotResultDetailsView
    {
        public ImageView ScreenshotImage { get; set; }
        public ImageView BaseImage { get; set; }
        public Label LayoutDifferences { get; set; }
        public Panel BorderPanel { get; set; }
        public Panel BorderPanel2 { get; set; }
        public TabPage BoxModelDifference { get; set; }
        public TabPage MissingElements { get; set; }
        public ListBox BoxModelList { get; set; }
        public ListBox MissingList { get; set; }
        public Scrollable ScrollPanel { get; set; }

        private string screenshotFilename;
        public string ScreenshotFilename { set { ScreenshotImage.Image = new Bitmap(value); screenshotFilename = value; } }

        private string baseFilename;
        /// <summary>
        /// With null, the base image repeats the screenshot, which works only if ScreenshotFilename
        /// was set first. The stored path is what the selection handlers later reload.
        /// </summary>
        public string BaseFilename
        {
            set
            {
                if (value == null)
                {
                    BaseImage.Image = new Bitmap(screenshotFilename);
                    baseFilename = screenshotFilename;
                }
                else
                {
                    BaseImage.Image = new Bitmap(value);
                    baseFilename = value;
                }                
            }
        }

        public Label BaseLabel { get; set; }
        public Label ScreenshotLabel { get; set; }

        public string Browser
        {
            get { return base.Title; }
            // Sets both the window title and the label above the screenshot, so ScreenshotLabel
            // must already exist from the XAML.
            set { base.Title = value; this.ScreenshotLabel.Text = value; }
        }

        public ScreenshotResultDetailsForm()
            : base()
        {
            // Fills the control properties from the matching XAML, so every control access below
            // must follow this call.
            XamlReader.Load(this);
            this.Maximize();

            this.BackgroundColor = Colors.White;
            BorderPanel.BackgroundColor = Colors.Black;
            BorderPanel2.BackgroundColor = Colors.Black;

            // Each of the three headings keeps its XAML font family and gets two points more, in
            // bold.
            LayoutDifferences.Font = new Font(LayoutDifferences.Font.Family, LayoutDifferences.Font.Size + 2, FontStyle.Bold, FontDecoration.None);
            BaseLabel.Font = new Font(BaseLabel.Font.Family, BaseLabel.Font.Size + 2, FontStyle.Bold, FontDecoration.None);
            ScreenshotLabel.Font = new Font(ScreenshotLabel.Font.Family, ScreenshotLabel.Font.Size + 2, FontStyle.Bold, FontDecoration.None);

            this.BaseLabel.Text = Texte.Base_Screenshot;
            this.BaseLabel.TextAlignment = TextAlignment.Center;
            this.ScreenshotLabel.TextAlignment = TextAlignment.Center;

            BoxModelList.SelectedIndexChanged += BoxModelList_SelectedIndexChanged;
            MissingList.SelectedIndexChanged += MissingList_SelectedIndexChanged;
        }

        private void MissingList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex -1 means nothing is selected, so both images go back to the unmarked
            // files.
            if (MissingList.SelectedIndex == -1)
            {
                ScreenshotImage.Image = new Bitmap(screenshotFilename);
                BaseImage.Image = new Bitmap(baseFilename);
            }
            else
            {
                // SetCompareData tagged this list's items with NodesTable objects, which carry one
                // set of coordinates, so the same rectangle is marked on both images.
                ListItem li = (ListItem)MissingList.Items[MissingList.SelectedIndex];
                NodesTable nodesTable = (NodesTable)li.Tag;
                ScreenshotImage.Image = DrawRectangleOnImage(screenshotFilename, nodesTable.x, nodesTable.y, nodesTable.w, nodesTable.h);
                BaseImage.Image = DrawRectangleOnImage(baseFilename, nodesTable.x, nodesTable.y, nodesTable.w, nodesTable.h);
                ScrollPanel.ScrollPosition = new Point(0, nodesTable.y);
            }
        }

        private void BoxModelList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (BoxModelList.SelectedIndex == -1)
            {
                ScreenshotImage.Image = new Bitmap(screenshotFilename);
                BaseImage.Image = new Bitmap(baseFilename);
            }
            else
            {
                ListItem li = (ListItem)BoxModelList.Items[BoxModelList.SelectedIndex];
                // A Delta carries separate coordinates for each image, so each side gets its own
                // rectangle, while scrolling follows the new screenshot's Y.
                Delta delta = (Delta)li.Tag;
                ScreenshotImage.Image = DrawRectangleOnImage(screenshotFilename, delta.X, delta.Y, delta.Width, delta.Height);
                BaseImage.Image = DrawRectangleOnImage(baseFilename, delta.baseX, delta.baseY, delta.baseWidth, delta.baseHeight);
                ScrollPanel.ScrollPosition = new Point(0, delta.Y);
            }
        }

        /// <summary>
        /// Loads the file with System.Drawing and paints a half-transparent yellow fill with a red
        /// outline over the given pixel rectangle. It then saves the result to a new temp file and
        /// returns an Eto bitmap read from it. Each call writes another temp file.
        /// </summary>
        private Bitmap DrawRectangleOnImage(string filename, int x, int y, int width, int height)
        {
            using (System.Drawing.Bitmap img = new System.Drawing.Bitmap(filename))
            {
                using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(img))
                {
                    System.Drawing.Brush br = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(128, 255, 255, 051));
                    gfx.FillRectangle(br, x, y, width, height);
                    gfx.DrawRectangle(System.Drawing.Pens.Red, x, y, width, height);
                    gfx.Flush();
                    string tmpName = IO.Path.GetTempFileName();
                    img.Save(tmpName);
                    return new Bitmap(tmpName);
                }
            }
        }

        List<NodesTable> missingBase;
        List<NodesTable> missingCompare;
        List<Delta> deltas;

        public void SetCompareData(List<NodesTable> missingBase, List<NodesTable> missingCompare, List<RalmeNex.Models.Delta> deltas)
        {
            // If any list is null, the count label and the whole tab control (the tab page's
            // parent) are hidden, and earlier list items stay as they were.
            if (missingBase == null || missingCompare == null || deltas == null)
            {
                LayoutDifferences.Visible = false;
                BoxModelDifference.Parent.Visible = false;
            }
            else
            {
                this.missingBase = missingBase;
                this.missingCompare = missingCompare;
                this.deltas = deltas;
                // Example: 2 elements missing from base, 1 from compare and 3 box-model deltas
                // give 6, shown as the count followed by the resource text. With 0 the label still
                // shows 0, but the tabs are hidden.
                int differences = missingBase.Count + missingCompare.Count + deltas.Count;
                LayoutDifferences.Text = differences + " " + Texte.Layout_Differences;
                if (differences == 0)
                {
                    BoxModelDifference.Parent.Visible = false;
                }
                else
                {
                    // Tab captions carry their own counts, here 3 for box model and 2 + 1 = 3 for
                    // missing elements.
                    BoxModelDifference.Text = Texte.Box_Model_Differences + " (" + deltas.Count + ")";
                    MissingElements.Text = Texte.Missing_Elements + " (" + (missingBase.Count + missingCompare.Count) + ")";

                    // Items are cleared first, so a repeated call replaces entries rather than
                    // appending them.
                    BoxModelList.Items.Clear();
                    foreach (var item in deltas)
                    {
                        ListItem li = new ListItem();
                        li.Tag = item;
                        li.Text = item.GetText();
                        BoxModelList.Items.Add(li);
                    }


                    MissingList.Items.Clear();
                    // Elements missing from base are listed before those missing from compare.
                    // Each entry shows the element's p value and keeps the NodesTable in its Tag
                    // for the selection handler.
                    foreach (var item in missingBase)
                    {
                        ListItem li = new ListItem();
                        li.Tag = item;
                        li.Text = Texte.Missing_From_Base + " (" + item.p + ")";
                        MissingList.Items.Add(li);
                    }
                    foreach (var item in missingCompare)
                    {
                        ListItem li = new ListItem();
                        li.Tag = item;
                        li.Text = Texte.Missing_From_Compare + " (" + item.p + ")";
                        MissingList.Items.Add(li);
                    }
                }
            }
        }

        #region IScreenshotResultDetailsView

        void IScreenshotResultDetailsView.Show()
        {
            base.Show();
        }

        #endregion IScreenshotResultDetailsView
    }
}
