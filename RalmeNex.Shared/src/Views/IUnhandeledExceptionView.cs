/*
 * Contract for a view shown as a dialog after an exception, exposing the strings WhatAreYouDoing,
 * EMail and GetPlatform.
 */
using System;

namespace RalmeNex.Views
{
    public interface IUnhandeledExceptionView : IView
    {
        event System.EventHandler<EventArgs> OnShowDetails;
        event System.EventHandler<EventArgs> OnSendEMailManually;

        void Hide();

        void ShowAsDialog();

        string GetPlatform();

        string WhatAreYouDoing { get; }

        string EMail { get; }
    }
}
