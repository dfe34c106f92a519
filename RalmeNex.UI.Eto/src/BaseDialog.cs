/*
 * Lets automated callers drive and read a dialog by control name. Every public method runs its
 * body on the UI thread through Application.Instance.Invoke, finds a public property by reflection
 * on the dialog or on a child view, and acts on the control that property holds. Subview lookups
 * resolve a type from the shared views assembly and use the first direct child of the dialog
 * assignable to it. ClickButton picks the action from the control's runtime type.
 */
using System;
using System.Reflection;
using Eto.Forms;
using RalmeNex.Views;

namespace RalmeNex.UI.Eto
{
    public class BaseDialog : Dialog, IView
    {
        public void SetVisibility(bool visible)
        {
            Visible = visible;
        }

        public void SimulateClick(string control)
        {
            Application.Instance.Invoke(() =>
            {
                ClickButton(control, this);
            });
        }

        /// <summary>
        /// The branch is chosen by the simple name of the property's declared type. ComboBox and
        /// PasswordBox get their own casts, and every other type is cast to TextBox, which throws
        /// InvalidCastException for any other control.
        /// </summary>
        public void SimulateType(string control, string input)
        {
            Application.Instance.Invoke(() =>
            {
                PropertyInfo info = GetType().GetProperty(control);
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
            });
        }

        /// <summary>
        /// With a null or empty control name the property is read from the dialog itself; otherwise
        /// it is read from the control held in the dialog property named by control. Invoke blocks
        /// until the UI thread hands back the value.
        /// </summary>
        public object GetProperty(string control, string property)
        {
            return Application.Instance.Invoke(() =>
            {
                if (String.IsNullOrEmpty(control))
                {
                    System.Reflection.PropertyInfo info2 = GetType().GetProperty(property);
                    return info2.GetValue(this);
                }
                else
                {
                    System.Reflection.PropertyInfo info = GetType().GetProperty(control);
                    Control c = (Control)info.GetValue(this);
                    System.Reflection.PropertyInfo info2 = c.GetType().GetProperty(property);
                    return info2.GetValue(c);
                }
            });
        }

        /// <summary>
        /// Behaves like the two-argument overload when subview is empty. A set subview always takes
        /// the subview branch, even when control is empty.
        /// </summary>
        public object GetProperty(string subview, string control, string property)
        {
            return Application.Instance.Invoke(() =>
            {
                if (String.IsNullOrEmpty(control) && String.IsNullOrEmpty(subview))
                {
                    System.Reflection.PropertyInfo info2 = GetType().GetProperty(property);
                    return info2.GetValue(this);
                }
                else if (String.IsNullOrEmpty(subview))
                {
                    System.Reflection.PropertyInfo info = GetType().GetProperty(control);
                    Control c = (Control)info.GetValue(this);
                    System.Reflection.PropertyInfo info2 = c.GetType().GetProperty(property);
                    return info2.GetValue(c);
                }
                else
                {
                    // The subview is resolved as a type in the RalmeNex.Views namespace of the
                    // RalmeNex.Shared assembly, so "Foo" becomes "RalmeNex.Views.Foo,
                    // RalmeNex.Shared".
                    Type t = Type.GetType("RalmeNex.Views." + subview + ", RalmeNex.Shared");
                    // Only direct children of the dialog are checked, and the first match wins, so
                    // two children of the same view type cannot be told apart; no match gives
                    // null.
                    Control c = SearchSubControls(control, t, this);

                    // The control name is looked up as a property of the found child view, not of
                    // the dialog.
                    System.Reflection.PropertyInfo info = c.GetType().GetProperty(control);
                    Control c2 = (Control)info.GetValue(c);

                    System.Reflection.PropertyInfo info2 = c2.GetType().GetProperty(property);
                    return info2.GetValue(c2);
                }
            });
        }

        /// <summary>
        /// The selection is set by item key, not by the displayed text.
        /// </summary>
        public void SimulateSelect(string identifier, string control, string value)
        {
            Application.Instance.Invoke(() =>
            {
                //get combobox
                PropertyInfo info = GetType().GetProperty(control);
                ComboBox c = (ComboBox)info.GetValue(this);

                // identifier.Equals(c.Tag) is a string comparison against an object, so the
                // selection is skipped unless Tag holds a string with the same characters. A null
                // Tag also skips it.
                if (!String.IsNullOrEmpty(identifier))
                {
                    //if identifier is given, check if current element is the one we look for
                    if (!identifier.Equals(c.Tag))
                        return;
                }

                //set choice
                c.SelectedKey = value;
            });
        }

        /// <summary>
        /// Clicks a control held in a property of the first direct child view of the given type,
        /// instead of one held by the dialog.
        /// </summary>
        public void SimulateClick(string subview, string control)
        {
            Application.Instance.Invoke(() =>
            {
                Type t = Type.GetType("RalmeNex.Views." + subview + ", RalmeNex.Shared");
                Control c = SearchSubControls(control, t, this);
                ClickButton(control, c);
            });
        }

        private Control SearchSubControls(string control, Type viewType, Container parent)
        {
            foreach (Control c in parent.Children)
            {                
                if (viewType.IsAssignableFrom(c.GetType()))
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Buttons get PerformClick. RadioButtons are toggled and their CheckedChanged handlers are
        /// called by hand. Anything else is treated as a CheckBox and toggled.
        /// </summary>
        private void ClickButton(string control, Control parent)
        {
            PropertyInfo info = parent.GetType().GetProperty(control);

            object o = info.GetValue(parent);

            if (typeof(global::Eto.Forms.Button).IsAssignableFrom(o.GetType()))
            {
                //simulate button click event for buttons
                ((global::Eto.Forms.Button)o).PerformClick();
            }
            else if (typeof(global::Eto.Forms.RadioButton).IsAssignableFrom(o.GetType()))
            {
                //be sure radiobuttons are checked
                global::Eto.Forms.RadioButton rb = (global::Eto.Forms.RadioButton)o;

                // This toggles rather than sets, so two simulated clicks on the same radio button
                // bring it back to its first state.
                rb.Checked = !rb.Checked;

                // try executing the CheckedChanged event for the radiobutton
                System.Reflection.EventInfo eventInfo = rb.GetType().GetEvent("CheckedChanged", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // Reads the non-public instance field named CheckedChanged, declared on the radio
                // button's runtime type, which holds the subscribed delegates. Each one is then
                // called with the radio button as sender and EventArgs.Empty.
                MulticastDelegate eventDelegate = (MulticastDelegate)rb.GetType().GetField("CheckedChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(rb);

                if (eventDelegate != null)
                {
                    foreach (Delegate handler in eventDelegate.GetInvocationList())
                    {
                        handler.Method.Invoke(handler.Target, new object[] { rb, EventArgs.Empty });
                    }
                }
            }
            else
            {
                //be sure checkboxes are checked
                global::Eto.Forms.CheckBox cb = (global::Eto.Forms.CheckBox)o;
                // The cast throws InvalidCastException when the property holds none of Button,
                // RadioButton or CheckBox; otherwise the check state flips.
                cb.Checked = !cb.Checked;
            }
        }
    }
}
