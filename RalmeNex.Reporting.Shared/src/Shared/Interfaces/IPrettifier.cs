/*
 * Contract that reformats CSS or JavaScript source text into a readable layout.
 */
namespace RalmeNex.Shared.Interfaces
{
    public interface IPrettifier
    {
        string PrettifyCSS(string source);
        string PrettifyJS(string source);
    }
}
