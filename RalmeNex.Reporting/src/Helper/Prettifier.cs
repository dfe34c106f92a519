/*
 * Formats JavaScript with Jsbeautifier using a fixed set of options and returns CSS unchanged.
 */
using ExCSS;
using Jsbeautifier;
using RalmeNex.Reporting.Shared;
using System.Security.AccessControl;
using RalmeNex.Shared.Interfaces;

namespace RalmeNex.Reporting.Helper
{
    public class Prettifier : IPrettifier
    {
        private readonly IFileSystemAccess access;

        public Prettifier(IFileSystemAccess access)
        {
            this.access = access;
        }

        public string PrettifyCSS(string style)
        {
            // The input is returned exactly as given.
            return style;
        }

        public string PrettifyJS(string source)
        {
            // Indents with two spaces, puts braces on their own lines and drops the source's
            // newlines, while keeping array and function indentation as written.
            BeautifierOptions options = new BeautifierOptions()
            {
                BraceStyle = BraceStyle.Expand,
                BreakChainedMethods = false,
                EvalCode = false,
                IndentChar = ' ',
                IndentSize = 2,
                IndentWithTabs = false,
                JslintHappy = false,
                KeepArrayIndentation = true,
                KeepFunctionIndentation = true,
                PreserveNewlines = false
            };

            return new Beautifier(options).Beautify(source, null);
        }
    }
}
