/*
 * Arranges result tiles in rows that fit the current width on a white scrollable page, and tracks
 * overall progress with a bar. AddResultControls sizes every row from the first tile's width and
 * replaces whatever the results panel held before. The progress, reset and visibility calls are
 * queued onto the UI thread. Done turns true once the bar reaches its maximum. Showing the page
 * raises RequestVisiblity, and the new-test button raises NewTest.
 */
using System;
using System.Collections.Generic;
using RalmeNex.UI.Eto.Forms;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using Resources = RalmeNex.Resources;

namespace RalmeNex.UI.Eto.Controls
{
    public class ResponsiveResultsControl : BaseScrollable, IResponsiveResultsView
    {
        public event EventHandler RequestVisiblity;
        public event EventHandler NewTest;

        #region IResponsiveResultsView implementation

        public Label HeadlineUrl { get; set;  }

        public ProgressBar ProgressSum { get; set;  }

        public Panel ResultsPanel { get; set; }

        public Button btnNewTest { get; set; }

        public string Url
        {
            get { return HeadlineUrl.Text; }
            set { HeadlineUrl.Text = value; }
        }

        public bool Done { get; set; }

        public ResponsiveResultsControl() : base()
        {
            XamlReader.Load(this);

            BackgroundColor = Colors.White;

            HeadlineUrl.Font = new Font(HeadlineUrl.Font.Family, HeadlineUrl.Font.Size + 4, FontStyle.Bold, FontDecoration.None);

            btnNewTest.Font = new Font(btnNewTest.Font.Family, btnNewTest.Font.Size + 2, FontStyle.Bold, FontDecoration.None);
            btnNewTest.Text = Resources.Texte.New_Test;

            Done = false;
        }

        public void AddResultControls(List<IResponsiveResultView> views)
        {
            var layout = new DynamicLayout();

            // Every tile is treated as being as wide as the first one, so the list must hold at
            // least one view. For example, a width of 1000 and a tile width of 300 give 3 per row,
            // so 7 tiles form rows of 3, 3 and 1.
            var requiredWidth = ((Control)views[0]).Width;
            var currentWidth = Width;
            var numberPerLine = (currentWidth / requiredWidth);

            // Starting at numberPerLine makes the first tile open a row, and addStart stops the
            // loop from closing a row that was never begun. If the control is narrower than one
            // tile, numberPerLine is 0 and every tile lands in a single row.
            int currentNumber = numberPerLine;
            bool addStart = true;
            foreach (var view in views)
            {
                if (currentNumber == numberPerLine)
                {
                    if (!addStart)
                    {
                        // A scaling spacer closes each row and takes the leftover width, which
                        // keeps the tiles at the left edge.
                        layout.Add(null, xscale: true);
                        layout.EndHorizontal();
                        layout.EndVertical();
                    }

                    layout.BeginVertical();
                    layout.BeginHorizontal();

                    addStart = false;
                    currentNumber = 0;
                }

                layout.Add((Control)view);

                currentNumber++;
            }
            layout.Add(null, xscale: true);
            layout.EndHorizontal();
            layout.EndVertical();

            layout.BeginVertical();
            layout.BeginHorizontal();
            // This last section soaks up the remaining height, so the rows stay packed at the top.
            layout.Add(null, xscale: true, yscale: true);
            layout.EndHorizontal();
            layout.EndVertical();

            // Assigning the new layout replaces any tiles shown before; ClearResultControls
            // empties the panel instead.
            ResultsPanel.Content = layout;
        }

        public void ClearResultControls()
        {
            ResultsPanel.Content = null;
        }

        public IResponsiveResultView CreateResultView()
        {
            return new ResponsiveResultControl();

        }
        public double GetScalingFactor()
        {
            return Screen.PrimaryScreen.RealScale;
        }

        public void SetProgressMax(int max)
        {
            ProgressSum.MaxValue = max;
        }

        public void SetProgressValue(int value)
        {
            Application.Instance.AsyncInvoke(() => 
            {
                // A value above the maximum is ignored, but Done is still recomputed from the
                // bar's current value. For example, with a maximum of 5, a value of 6 keeps the
                // old value, and Done stays false unless that value is already 5.
                if (ProgressSum.MaxValue >= value)
                    ProgressSum.Value = value;

                Done = (ProgressSum.Value == ProgressSum.MaxValue);
            });
        }

        public void ResetProgressValue()
        {
            Application.Instance.AsyncInvoke(() => 
            {
                ProgressSum.Value = 0;
            });
        }

        public void SetVisibility(bool visible)
        {
            Application.Instance.AsyncInvoke(() => 
            {
                Visible = visible;
                if (visible)
                    this.RequestVisiblity?.Invoke(this, EventArgs.Empty);});
        }
        #endregion

        private void btnNewTest_Click(object sender, EventArgs args)
        {
            this.NewTest?.Invoke(this, EventArgs.Empty);
        }

    }
}
