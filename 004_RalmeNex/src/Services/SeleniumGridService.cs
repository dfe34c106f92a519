using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using System;

namespace RalmeNex.Services
{
    /// <summary>
    /// Runs the Selenium grid the Selenium screen asks for.
    /// </summary>
    public class SeleniumGridService
    {
        public SeleniumGridService()
        {
            Bus<NewSeleniumGridRequested>.Instance.MessageRecieved += NewSeleniumGridRequested;
            Bus<RequestSeleniumGridClose>.Instance.MessageRecieved += RequestSeleniumGridClose;
        }

        private void NewSeleniumGridRequested(object sender, BusEventArgs<NewSeleniumGridRequested> e)
        {
            throw new NotImplementedException("see issue: Selenium grid: the missing grid service, the Selenium screen, `-selenium`, and the GridManager agent");
        }

        private void RequestSeleniumGridClose(object sender, BusEventArgs<RequestSeleniumGridClose> e)
        {
        }
    }
}
