using RalmeNex.Reporting.Data.Elements;
using Eto.Drawing;
using Eto.Forms;

namespace RalmeNex.UI.Eto.Controls
{
    /// <summary>
    /// One row of the analytics results: a console entry or a resource problem, with its place in
    /// the file and the source line when they are known.
    /// </summary>
    public class AnalyticsResultLineItem : Panel
    {
        public AnalyticsResultLineItem(string message, string filename, int line, int linePos, string source, bool isWarning)
        {
            var layout = new StackLayout { Padding = 5, Spacing = 2 };
            var text = string.IsNullOrEmpty(filename) ? message : filename + " (" + line + ":" + linePos + "): " + message;
            layout.Items.Add(new Label { Text = text, TextColor = isWarning ? Colors.DarkOrange : Colors.Red });
            if (!string.IsNullOrEmpty(source))
                layout.Items.Add(new Label { Text = source.Trim() });
            Content = layout;
        }

        public AnalyticsResultLineItem(Problem problem)
            : this(problem.Message, problem.Filename, problem.Line, problem.LinePos, problem.Source, false)
        {
        }
    }
}
