using Eto.Forms;
using System;
using System.Reflection;
using GApplication = Eto.Forms.Application;
using RalmeNex.Views;

namespace RalmeNex.UI.Eto
{
    /// <summary>
    /// A small wrapper base class that inherits from Scrollable and extends it with UI actions.
    /// </summary>
    public class BaseScrollable : Scrollable, IView
    {
        #region Methods
        public void SetVisibility(bool visible)
        {
            Visible = visible;
        }
        /// <summary>
        /// Simulate a click on a control.
        /// </summary>
        /// <param name="control">Control which should be clicked.</param>
        public void SimulateClick(string control)
        {
            GApplication.Instance.Invoke(new Action(() => {
                // Runs on the UI thread, and the caller waits until the click handling completes.
                ClickButton(control, this);
            }));
        }
        /// <summary>
        /// Programmatically insert a value into a control.
        /// </summary>
        /// <param name="control">The GUI element which should be filled.</param>
        /// <param name="input">Value to be inserted.</param>
        public void SimulateType(string control, string input)
        {
            GApplication.Instance.Invoke(new Action(() => {
                // control is the name of a public property on this view's runtime type.
                PropertyInfo info = this.GetType().GetProperty(control);
                // Matches on the exact type name. Only ComboBox or PasswordBox properties take the
                // first two branches; anything else is cast to TextBox.
                if (info.PropertyType.Name.Equals("ComboBox"))
                {
                    ComboBox cb = (ComboBox)info.GetValue(this);
                    cb.Text = input;
                }
                else if (info.PropertyType.Name.Equals("PasswordBox"))
                {
                    PasswordBox pb = (PasswordBox)info.GetValue(this);
                    pb.Text = input;
                }
                else
                {
                    TextBox tb = (TextBox)info.GetValue(this);
                    tb.Text = input;
                }
            }));
        }

        /// <summary>
        /// Get a property of an control.
        /// </summary>
        /// <param name="control">Control which property should be returned.</param>
        /// <param name="property">Property name which value should be returned.</param>
        /// <returns>Value of the requested property of the control.</returns>
        public object GetProperty(string control, string property)
        {
            return GApplication.Instance.Invoke(() => {
                // An empty control name reads the property straight off this scrollable view.
                if (string.IsNullOrEmpty(control))
                {
                    PropertyInfo info1 = this.GetType().GetProperty(property);
                    return info1.GetValue(this);
                }
                else
                {
                    PropertyInfo info = this.GetType().GetProperty(control);
                    Control ctrl = (Control)info.GetValue(this);
                    info = ctrl.GetType().GetProperty(property);
                    return info.GetValue(ctrl);
                }
            });
        }

        /// <summary>
        /// Get a property of an control.
        /// </summary>
        /// <param name="subview">Type name of the subview where the control should be searched in.</param>
        /// <param name="control">Control which property should be returned.</param>
        /// <param name="property">Property name which value should be returned.</param>
        /// <returns>Value of the requested property of the control. Empty string, if the subview could not be found.</returns>
        public object GetProperty(string subview, string control, string property)
        {
            return GApplication.Instance.Invoke(() => {
                if (string.IsNullOrEmpty(control) && string.IsNullOrEmpty(subview)) 
                {
                    PropertyInfo infoProperty = this.GetType().GetProperty(property);
                    return infoProperty.GetValue(this);
                }
                else if(string.IsNullOrEmpty(subview))
                {
                    PropertyInfo infoControl = this.GetType().GetProperty(control);
                    Control controlInControl = (Control)infoControl.GetValue(this);
                    PropertyInfo controlPropertyInfo = controlInControl.GetType().GetProperty(property);
                    return controlPropertyInfo.GetValue(controlInControl);
                }
                else 
                {
                    // subview is a short type name resolved in the RalmeNex.Views namespace of the
                    // RalmeNex.Shared assembly; for example, "IFooView" becomes
                    // "RalmeNex.Views.IFooView, RalmeNex.Shared".
                    Type subViewType = Type.GetType("RalmeNex.Views." + subview + ", RalmeNex.Shared");
                    // Only direct children of this scrollable are searched, and the first child of
                    // a matching type wins.
                    Control subViewControl = SearchSubControls(control, subViewType, this);
                    // When no child matches, an empty string is returned instead of a property
                    // value.
                    if (subViewControl == null) return string.Empty;
                    PropertyInfo infoControl = subViewControl.GetType().GetProperty(control);
                    Control controlInControl = (Control)infoControl.GetValue(subViewControl);
                    PropertyInfo controlPropertyInfo = controlInControl.GetType().GetProperty(property);
                    return controlPropertyInfo.GetValue(controlInControl);
                }
            });
        }

        /// <summary>
        /// Select an item in a combo box.
        /// </summary>
        /// <param name="identifier">Tag of the combo box.</param>
        /// <param name="control">Control which should be targeted.</param>
        /// <param name="value">Value which should be selected by the control.</param>
        public void SimulateSelect(string identifier, string control, string value)
        {
            GApplication.Instance.Invoke(new Action(() => {
                PropertyInfo info = this.GetType().GetProperty(control);
                ComboBox cb = (ComboBox)info.GetValue(this);
                // An empty identifier skips the tag check and always selects.
                if(!string.IsNullOrEmpty(identifier))
                {
                    // The Tag is compared with string.Equals, so a tag that is not an equal string
                    // leaves the selection unchanged.
                    if (!identifier.Equals(cb.Tag)) return;
                }
                // Selects by item key, not by display text.
                cb.SelectedKey = value;
            }));
        }

        /// <summary>
        /// Simulate a click on a control located on a subview.
        /// </summary>
        /// <param name="subview">Type name of the subview where the control should be searched in.</param>
        /// <param name="control">Control which should be clicked.</param>
        public void SimulateClick(string subview, string control)
        {
            GApplication.Instance.Invoke(new Action(() => {
                Type subViewType = Type.GetType("RalmeNex.Views." + subview + ", RalmeNex.Shared");
                Control subViewControl = SearchSubControls(control, subViewType, this);
                ClickButton(control, subViewControl);
            }));
        }

        /// <summary>
        /// Checks only the parent's direct children and returns the first that derives from or
        /// implements viewType. Returns null when none matches.
        /// </summary>
        private Control SearchSubControls(string control, Type viewType, Container parent) 
        {
            foreach (var subcontrol in parent.Children)
            {
                if (viewType.IsAssignableFrom(subcontrol.GetType()))
                {
                    return subcontrol;
                }
            }
            return null;
        }

        private void ClickButton(string control, Control parent)
        {
            PropertyInfo info = parent.GetType().GetProperty(control);
            var button = info.GetValue(parent);
            // A Button gets a real PerformClick, so its Click handlers run.
            if (typeof(Button).IsAssignableFrom(button.GetType()))
            {
                ((Button)button).PerformClick();
            }
            else if (typeof(RadioButton).IsAssignableFrom(button.GetType()))
            {
                var eto_button = ((RadioButton)button);
                // Toggles the check state first, then raises the handlers by hand with the new
                // state already set.
                eto_button.Checked = !eto_button.Checked;
                var eventInfoOfControl = eto_button.GetType().GetEvent("CheckedChanged", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                // Reads the event's backing field by name, which only works while CheckedChanged
                // is a field-like event declared on the runtime type.
                var _checkedChanged = (MulticastDelegate)eto_button.GetType().GetField("CheckedChanged", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(eto_button);
                if (_checkedChanged != null)
                {
                    foreach (Delegate eh in _checkedChanged.GetInvocationList())
                    {
                        // Each subscriber is called in subscription order, with the radio button
                        // as sender and empty args.
                        eh.Method.Invoke(eh.Target, new object[] { eto_button, EventArgs.Empty });
                    }
                }
            }
            else
            {
                // Any other type is cast to CheckBox. Only Checked is toggled; no handlers are
                // raised by hand.
                var eto_button = ((CheckBox)button);
                eto_button.Checked = !eto_button.Checked;
            }
        }
        #endregion
    }
}
