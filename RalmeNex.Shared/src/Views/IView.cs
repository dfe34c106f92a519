/*
 * Base contract shared by all views: setting visibility, plus members that drive controls and read
 * their properties by string name.
 */
namespace RalmeNex.Views
{
    public interface IView
    {
        void SetVisibility(bool visible);

        void SimulateClick(string control);

        /// <summary>
        /// The overloads that take a subview address a control inside that named subview.
        /// </summary>
        void SimulateClick(string subview, string control);

        void SimulateType(string control, string input);

        void SimulateSelect(string identifier, string control, string value);

        object GetProperty(string control, string property);

        object GetProperty(string subview, string control, string property);
    }
}
