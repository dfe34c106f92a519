/*
 * Export languages with fixed values 0 to 9; Unknown is an alias of None, which is also the
 * default value.
 */
namespace RalmeNex.Shared.Enums
{
    public enum ExportLanguage
    {
        None = 0,
        CSharp = 1,
        CSharp_Nunit = 2,
        CSharp_VSTest = 3,
        Java = 4,
        Java_JUnit = 5,
        Java_TestNG = 6,
        Node_Mocha = 7,
        Python = 8,
        Ruby = 9,
        Unknown = None
    }
}
