/*
 * Routes remote-control messages from the application-wide message bus to one view. The
 * constructor subscribes handlers for click, type, property, select and enable messages. Each
 * handler except the enable one first checks through IsMessageForMe that the message names a view
 * type this controller's view is assignable to, then forwards the request to the view's simulate
 * or property methods. Property reads are answered by publishing a RemoteControlPropertyResult on
 * the bus. The enable message only stores a URL in RemoteControl for derived controllers to use.
 */
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Models;
using RalmeNex.Views;
using System;

namespace RalmeNex.Controller
{
    public class BaseController
    {
        private IView baseView;

        /// <summary>
        /// Starts empty and is replaced by the URL of each RemoteControlEnabled message. The enable
        /// handler does no view check, so it takes the URL whatever view the message was meant for.
        /// </summary>
        public string RemoteControl { get; set; }

        public BaseController(IView baseView)
        {
            this.baseView = baseView;
            this.RemoteControl = string.Empty;

            // The handlers are attached as soon as the controller is built, so messages published
            // after construction reach it.
            Bus<RemoteControlClickRequested>.Instance.MessageRecieved += new EventHandler<BusEventArgs<RemoteControlClickRequested>>(this.ClickRequested);
            Bus<RemoteControlTypeRequested>.Instance.MessageRecieved += new EventHandler<BusEventArgs<RemoteControlTypeRequested>>(this.TypeRequested);
            Bus<RemoteControlPropertyRequested>.Instance.MessageRecieved += new EventHandler<BusEventArgs<RemoteControlPropertyRequested>>(this.PropertyRequested);
            Bus<RemoteControlSelectRequested>.Instance.MessageRecieved += new EventHandler<BusEventArgs<RemoteControlSelectRequested>>(this.SelectRequested);
            Bus<RemoteControlEnabled>.Instance.MessageRecieved += new EventHandler<BusEventArgs<RemoteControlEnabled>>(this.RemoteControlEnabled);
        }

        private void RemoteControlEnabled(object sender, BusEventArgs<RemoteControlEnabled> e)
        {
            this.RemoteControl = e.Message.Url;
        }

        private void SelectRequested(object sender, BusEventArgs<RemoteControlSelectRequested> e)
        {
            if (this.IsMessageForMe(e.Message.View))
            {
                this.baseView.SimulateSelect(e.Message.Identifier, e.Message.Control, e.Message.Value);
            }
        }

        private void PropertyRequested(object sender, BusEventArgs<RemoteControlPropertyRequested> e)
        {
            if (this.IsMessageForMe(e.Message.View))
            {
                object result;
                // An empty or null SubView selects the two-argument overload, which looks the
                // control up on the view itself; otherwise the control is looked up inside the
                // named sub-view.
                if (string.IsNullOrEmpty(e.Message.SubView))
                    result = this.baseView.GetProperty(e.Message.Control, e.Message.Property);
                else
                    result = this.baseView.GetProperty(e.Message.SubView, e.Message.Control, e.Message.Property);
                // The value goes back through the bus rather than as a return value, so a
                // requester must listen for RemoteControlPropertyResult; the sender passed is this
                // controller.
                Bus<RemoteControlPropertyResult>.Instance.SendMessage(this, new RemoteControlPropertyResult()
                {
                    Result = result
                });
            }
        }

        private void TypeRequested(object sender, BusEventArgs<RemoteControlTypeRequested> e)
        {
            if (this.IsMessageForMe(e.Message.View))
            {
                this.baseView.SimulateType(e.Message.Control, e.Message.Input);
            }
        }

        private void ClickRequested(object sender, BusEventArgs<RemoteControlClickRequested> e)
        {
            if (this.IsMessageForMe(e.Message.View))
            {
                if (string.IsNullOrEmpty(e.Message.SubView))
                    this.baseView.SimulateClick(e.Message.Control);
                else
                    this.baseView.SimulateClick(e.Message.SubView, e.Message.Control);
            }
        }

        /// <summary>
        /// The view name is resolved as a type in the RalmeNex.Views namespace of the RalmeNex.Shared
        /// assembly. An unknown name, or a controller without a view, matches nothing.
        /// A message matches when this controller's view implements or derives from that type.
        /// </summary>
        private bool IsMessageForMe(string view)
        {
            // For a view value "ICompareView" the lookup string is "RalmeNex.Views.ICompareView,
            // RalmeNex.Shared"; Type.GetType returns null when no such type can be found.
            Type myView = Type.GetType("RalmeNex.Views." + view + ", RalmeNex.Shared");
            return myView != null && this.baseView != null && myView.IsAssignableFrom(this.baseView.GetType());
        }
    }
}
