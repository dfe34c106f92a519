/*
 * Holds the fixed message texts for resource, parsing and browser support problems as public
 * constants.
 */
namespace RalmeNex.Reporting.Constants
{
    public class Messages
    {
        /// <summary>
        /// As const fields these texts are compiled into the code that uses them, so other
        /// assemblies see a changed text only after a rebuild.
        /// </summary>
        public const string ResourceNotFoundMessage = "The resource could not be loaded.";
        public const string UnexpectedEndOfFile = "Encountered unexpected end of file.";
        public const string InvalidCharacter = "Encountered an unexpected character.";
        public const string UnexpectedCommentToken = "Encountered an unexpected comment token.";
        public const string UnexpectedLineBreak = "Encountered an unexpected line break.";

        /// <summary>
        /// These start with a space and name no tag, so the tag name goes in front.
        /// </summary>
        public const string TagNotSupportedByThisBrowser = " tag is not supported by the browser.";
        public const string TagPartiallySupportedByThisBrowser = " tag is only partially supported by the browser.";
        /// <summary>
        /// Texts ending in ": " name no subject, so the attribute, property, unit or value in
        /// question goes after them.
        /// </summary>
        public const string AttributeNotSupportedByThisBrowser = "This attribute is not supported by this browser: ";
        public const string AttributePartiallySupportedByThisBrowser = "This attribute is only partially supported by this browser: ";

        public const string PropertyNotSupportedByThisBrowser = "This property is not supported by this browser: ";
        public const string PropertyPartiallySupportedByThisBrowser = "This property is only partially supported by this browser: ";
        /// <summary>
        /// A complete sentence, with nothing added before or after it.
        /// </summary>
        public const string FontFaceNotSupportedByThisBrowser = "This font format is not supported by this browser.";
        public const string UnitNotSupportedByThisBrowser = "This unit is not supported by this browser: ";
        public const string UnitPartiallySupportedByThisBrowser = "This unit is only partially supported by this browser: ";
        public const string ValueNotSupportedByThisBrowser = "This value is not supported by this browser: ";
        public const string ValuePartiallySupportedByThisBrowser = "This value is only partially supported by this browser: ";
    }
}
