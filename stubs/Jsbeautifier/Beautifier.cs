// Stand-in for the Jsbeautifier package (not served on NuGet): Beautifier.Beautify hands the script to
// NUglify's multi-line ("pretty") output with the indent and brace placement taken from the options.
using NUglify;
using NUglify.JavaScript;

namespace Jsbeautifier
{
    public enum BraceStyle
    {
        Collapse,
        Expand
    }

    /// <summary>
    /// The options RalmeNex sets. BreakChainedMethods, EvalCode, JslintHappy, KeepArrayIndentation,
    /// KeepFunctionIndentation and PreserveNewlines have no NUglify counterpart and are only kept.
    /// </summary>
    public class BeautifierOptions
    {
        public BraceStyle BraceStyle { get; set; } = BraceStyle.Collapse;
        public bool BreakChainedMethods { get; set; }
        public bool EvalCode { get; set; }
        public char IndentChar { get; set; } = ' ';
        public int IndentSize { get; set; } = 4;
        public bool IndentWithTabs { get; set; }
        public bool JslintHappy { get; set; }
        public bool KeepArrayIndentation { get; set; }
        public bool KeepFunctionIndentation { get; set; }
        public bool PreserveNewlines { get; set; } = true;
    }

    public class Beautifier
    {
        private readonly BeautifierOptions options;

        public Beautifier(BeautifierOptions options)
        {
            this.options = options ?? new BeautifierOptions();
        }

        /// <summary>Returns the script laid out over several lines; a script NUglify cannot parse comes back as given.</summary>
        public string Beautify(string s, BeautifierOptions opts = null)
        {
            var options = opts ?? this.options;
            var settings = CodeSettings.Pretty();
            settings.IndentSize = options.IndentWithTabs ? 1 : options.IndentSize;
            settings.Indent = options.IndentWithTabs ? "\t" : new string(options.IndentChar, options.IndentSize);
            settings.BlocksStartOnSameLine = options.BraceStyle == BraceStyle.Expand ? BlockStart.NewLine : BlockStart.SameLine;

            UglifyResult result = Uglify.Js(s ?? string.Empty, settings);
            return result.HasErrors || result.Code == null ? s : result.Code;
        }
    }
}
