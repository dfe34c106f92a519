/*
 * Contract for a view that offers buying or entering a licence.
 */
using System;

namespace RalmeNex.Views
{
    public interface ITrialExpiredView : IView
    {
        event EventHandler OnBuy;
        event EventHandler OnEnterLicence;
        event EventHandler RequestVisiblity;
    }
}
