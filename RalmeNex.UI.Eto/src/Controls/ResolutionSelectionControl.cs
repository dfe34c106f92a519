/*
 * Wraps two read-only combo boxes, one for fixed resolutions and one for device orientation, and
 * shows only one of them at a time as the panel content. A change of selection becomes
 * ResolutionChanged, carrying the parsed width, height and fullscreen flag, or
 * DeviceOrientationChanged, carrying a landscape flag. The owner fills the resolutions with Clear
 * and AddResolution, selects one by key with SetSelectedResolution, and switches the shown box
 * with the two Toggle methods.
 */
using System;
using RalmeNex.CustomEventArgs;
using RalmeNex.Views;
using Eto.Forms;
using Eto.Drawing;
using Eto.Serialization.Xaml;
using System.Linq;

namespace RalmeNex.UI.Eto.Controls
{
    public class ResolutionSelectionControl : BasePanel, IResolutionSelectionView
    {
        public ComboBox ResolutionSelect { get; set; }
        public ComboBox MobileModeSelect { get; set; }

        /// <summary>
        /// Reads true only while both boxes are enabled; setting it enables or disables both
        /// together.
        /// </summary>
        public bool IsEnabled {
            get
            {
                return ResolutionSelect.Enabled && MobileModeSelect.Enabled;
            }
            set
            {
                ResolutionSelect.Enabled = value;
                MobileModeSelect.Enabled = value;
            }
        }

        public event EventHandler<OrientationChangedEventArgs> DeviceOrientationChanged;
        public event EventHandler<ResolutionChangedEventArgs> ResolutionChanged;

        public ResolutionSelectionControl()
        {
            XamlReader.Load(this);

            // Both boxes are created in code after the XAML load and are placed into the panel
            // only by the Toggle methods.
            ResolutionSelect = new ComboBox();
            MobileModeSelect = new ComboBox();

            MobileModeSelect.Tag = "mobile";
            ResolutionSelect.Tag = "resolution";

            ResolutionSelect.ReadOnly = true;
            MobileModeSelect.ReadOnly = true;

            ResolutionSelect.SelectedIndexChanged += ResolutionSelect_SelectedIndexChanged;
            MobileModeSelect.SelectedIndexChanged += MobileModeSelect_SelectedIndexChanged;

            // This label is never shown; it only supplies the default font, which both boxes
            // enlarge by 2 points below.
            Label l = new Label();

            MobileModeSelect.Items.Add("Portrait");
            MobileModeSelect.Items.Add("Landscape");
            // Defaults to Landscape. The handler is already attached here, but no outside
            // subscriber can exist while the constructor runs.
            MobileModeSelect.SelectedIndex = 1;


            MobileModeSelect.Font = new Font(l.Font.Family, l.Font.Size + 2, FontStyle.None);
            ResolutionSelect.Font = new Font(l.Font.Family, l.Font.Size + 2, FontStyle.None); 
        }

        private void MobileModeSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            var mobileSelectedMode = Convert.ToString(MobileModeSelect.Items[MobileModeSelect.SelectedIndex]);

            // IsLandscape is true only for the exact text "Landscape".
            DeviceOrientationChanged?.Invoke(this, new OrientationChangedEventArgs
            {
                IsLandscape = mobileSelectedMode.Equals("Landscape")
            });
        }

        private void ResolutionSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An index of -1, meaning nothing is selected, raises no event.
            if (ResolutionSelect.SelectedIndex == -1)
                return;

            int height, width;
            bool fullscreen;
            GetSelectedResolution(out height, out width, out fullscreen);

            ResolutionChanged?.Invoke(this, new ResolutionChangedEventArgs
                {
                    Width = width,
                    Height = height,
                    IsFullscreen = fullscreen
                }
            );
        }

        public void AddResolution(string resolution)
        {
            ResolutionSelect.Items.Add(resolution);
        }

        public void Clear()
        {
            ResolutionSelect.Items.Clear();
        }

        public string GetSelectedMobileMode()
        {
            // The orientation is reported only while its box is visible; otherwise the result is
            // an empty string.
            if (MobileModeSelect.Visible)
                return MobileModeSelect.SelectedValue.ToString();

            return string.Empty;
        }

        public void GetSelectedResolution(out int height, out int width, out bool fullscreen)
        {
            try
            {
                // Entries are either "<width>x<height>" or "Fullscreen". Fullscreen takes the
                // primary screen's bounds.
                var resolutionSelected = Convert.ToString(ResolutionSelect.Items[ResolutionSelect.SelectedIndex]);

                fullscreen = resolutionSelected.Equals("Fullscreen");

                if (resolutionSelected.Equals("Fullscreen"))
                {
                    width = Convert.ToInt32(Screen.PrimaryScreen.Bounds.Width);
                    height = Convert.ToInt32(Screen.PrimaryScreen.Bounds.Height);
                }
                else
                {
                    // For "1366x768", indexOfX is 4, so height parses "768" from after the x and
                    // width parses "1366" from before it.
                    var indexOfX = resolutionSelected.IndexOf("x", StringComparison.Ordinal);

                    height = Convert.ToInt32(resolutionSelected.Substring((indexOfX + 1)));
                    width = Convert.ToInt32(resolutionSelected.Substring(0, indexOfX));
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // An ArgumentOutOfRangeException, such as one from an out-of-range selected index,
                // reports 0 by 0 and not fullscreen.
                height = 0;
                width = 0;
                fullscreen = false;
            }
        }

        public void SetSelectedMobileMode(bool isPortrait)
        {
            // Items are matched by their visible text, so these strings must equal the ones added
            // in the constructor.
            foreach (IListItem o in MobileModeSelect.Items)
            {
                if (o.Text.Equals("Landscape") && !isPortrait)
                {
                    MobileModeSelect.SelectedValue = o;
                }
                else if (o.Text.Equals("Portrait") & isPortrait)
                {
                    MobileModeSelect.SelectedValue = o;
                }
            }
        }

        public void SetSelectedResolution(string resolution)
        {
            // Items are compared by Key against the given string. When no entry matches, an empty
            // key is set instead of a match.
            IListItem match = ResolutionSelect.Items.Where(o => o.Key.Equals(resolution)).FirstOrDefault();

            if (match == null)
                ResolutionSelect.SelectedKey = string.Empty;
            else
                ResolutionSelect.SelectedKey = match.Key;
        }

        public void ToggleDeviceOrientationVisibility(bool visibility)
        {
            if (visibility)
            {
                // Only one box can be the panel content: true shows the orientation box, false
                // shows the resolutions.
                this.Content = MobileModeSelect;
            }
            else
            {
                this.Content = ResolutionSelect;
            }
            MobileModeSelect.Visible = visibility;
        }

        public void ToggleResolutionSelectionVisibility(bool visibility)
        {
            if (visibility)
            {
                // Mirror of the method above: true shows the resolutions, false shows the
                // orientation box. Whichever Toggle method is called last decides which box is
                // shown.
                this.Content = ResolutionSelect;
            }
            else
            {
                this.Content = MobileModeSelect;
            }
            ResolutionSelect.Visible = visibility;
        }
    }
}
