/*
 * Refills the resolution list each time settings become available and selects a default. The
 * handler clears the view, adds each resolution in message order, then selects DefaultResolution,
 * or "Fullscreen" when it is null or empty. DefaultResolution must be set before a message arrives
 * to apply to that message.
 */
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Views;

namespace RalmeNex.Controller
{
    /// <summary>
    /// Displays all available resolutions found.
    /// </summary>
    public class ResolutionSelectionController : BaseController
    {
        private IResolutionSelectionView view;
        public string DefaultResolution { get; set; }

        public ResolutionSelectionController(IResolutionSelectionView view) : base(view)
        {
            this.view = view;
            Bus<SettingsAvailable>.Instance.MessageRecieved += SettingsAvailable;
        }

        void SettingsAvailable(object sender, BusEventArgs<SettingsAvailable> e)
        {
            this.view.Clear();
            foreach (string resolution in e.Message.Resolutions)
            {
                this.view.AddResolution(resolution);
            }

            if (string.IsNullOrEmpty(DefaultResolution))
            {
                this.view.SetSelectedResolution("Fullscreen");
            }
            else
            {
                this.view.SetSelectedResolution(this.DefaultResolution);
            }
        }
    }
}
