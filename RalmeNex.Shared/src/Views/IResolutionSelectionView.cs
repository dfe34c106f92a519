using RalmeNex.CustomEventArgs;
using System;

namespace RalmeNex.Views
{
    /// <summary>
    /// Picks a resolution string; for mobile devices the orientation is chosen instead.
    /// </summary>
    public interface IResolutionSelectionView : IView
    {
        /// <summary>
        /// Clears all resolutions
        /// </summary>
        void Clear();

        /// <summary>
        /// Adds a resolution
        /// </summary>
        /// <param name="resolution">the screen resolution as HxW (HeightxWidth)</param>
        void AddResolution(String resolution);

        /// <summary>
        /// Sets the selected resolution
        /// </summary>
        /// <param name="resolution">HxW or Portrait or Landscape for mobile </param>
        void SetSelectedResolution(String resolution);

        /// <summary>
        /// Sets the mobile mode. This is need to be a separate call, because
        /// the resolution can be changed by the user, but not the orientation
        /// </summary>
        /// <param name="isPortrait">true for portrait, false for landscape</param>
        void SetSelectedMobileMode(Boolean isPortrait);

        /// <summary>
        /// Gets the selected resolution and mobile mode
        /// </summary>
        /// <param name="height">the out parameter for the height</param>
        /// <param name="width">the out parameter for the width</param>
        /// <param name="fullscreen">the out parameter for the fullscreen</param>
        void GetSelectedResolution(out int height, out int width, out bool fullscreen);

        /// <summary>
        /// Gets the selected mobile mode
        /// </summary>
        /// <returns>the portrait or landscape</returns>
        String GetSelectedMobileMode();

        /// <summary>
        /// Occurs, if the resolution has been changed
        /// </summary>
        event EventHandler<ResolutionChangedEventArgs> ResolutionChanged;
        /// <summary>
        /// Raised when the user switches orientation on a mobile device.
        /// </summary>
        event EventHandler<OrientationChangedEventArgs> DeviceOrientationChanged;
        void ToggleDeviceOrientationVisibility(bool visibility);

        void ToggleResolutionSelectionVisibility(bool visibility);

        /// <summary>
        /// Enables or disables the whole selection.
        /// </summary>
        bool IsEnabled { get; set; }
    }
}
