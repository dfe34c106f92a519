using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Views;
using System;

namespace RalmeNex.Controller
{
    /// <summary>
    /// Runs a responsive test and shows its screenshots.
    /// </summary>
    public class ResponsiveResultsController : BaseController
    {
        private IResponsiveResultsView view;

        public ResponsiveResultsController(IResponsiveResultsView view) : base(view)
        {
            this.view = view;
            Bus<NewResponsiveTestAvailable>.Instance.MessageRecieved += NewResponsiveTestAvailable;
        }

        private void NewResponsiveTestAvailable(object sender, BusEventArgs<NewResponsiveTestAvailable> e)
        {
            throw new NotImplementedException("see issue: Screenshots with layout comparison, and responsive screenshots");
        }
    }
}
