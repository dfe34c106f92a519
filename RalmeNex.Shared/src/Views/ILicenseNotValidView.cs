/*
 * Raises events for continuing, entering a licence or requesting visibility, and can switch its
 * display between subscription and non-subscription mode.
 */
using System;


namespace RalmeNex.Views
{
    public interface ILicenseNotValidView : IView
    {
        event EventHandler RequestVisiblity;

        event EventHandler OnContinue;

        event EventHandler OnEnterLicence;

        void ToggleIsSubscription(bool isSubscription);
    }
}
