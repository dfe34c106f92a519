/*
 * Identifies a resource by type and location, with optional content, and serves as the key of
 * problem dictionaries. ToString and the string constructor make a round trip through
 * pipe-separated text, which ResourceDictionaryConverter uses as JSON property names. Equality and
 * hashing look only at the location.
 */
using System;
using System.Linq;

namespace RalmeNex.Reporting.Data.Elements {
    public class Resource {
        /// <summary>
        /// Aliases share values with the primary members, so parsing an alias gives the same value,
        /// and ToString on such a value may return either name.
        /// </summary>
        public enum Type {
            CSS,
            JS,
            IMAGE,
            FONT,
            HTML,
            Other,
            STYLESHEET = CSS,
            SURVEYED = HTML,
            Javascript = JS,
            FRAME = JS,
            FILE = Other
        }

        public Type ResourceType { get; set; }
        public Uri Location { get; set; }
        public string Content { get; set; }

        public Resource(Type Type, Uri Location) {
            this.ResourceType = Type;
            this.Location = Location;
        }

        /// <summary>
        /// Expects Type|Location|Content. For "JS|&lt;uri&gt;|a|b" the split gives four pieces; the
        /// loop appends "a", then "|" and "b", so Content becomes "a|b". With only two pieces
        /// Content stays null. Enum.Parse throws on an unknown name, and new Uri throws on a
        /// relative location.
        /// </summary>
        public Resource(string fromJson) {
            string[] spl = fromJson.Split('|');
            this.ResourceType = (Type)Enum.Parse(typeof(Type), spl[0]);
            this.Location = new Uri(spl[1]);
            for (int i = 2; i < spl.Count(); i++) {
                if (i > 2) {
                    this.Content += "|";
                }
                this.Content += spl[i];
            }
        }

        public override string ToString() {
            // OriginalString reproduces the text the Uri was built from. A null Content still
            // leaves a trailing pipe, so "CSS|<uri>|" parses back with Content "" rather than
            // null.
            return this.ResourceType.ToString() + "|" + this.Location.OriginalString + "|" + this.Content;
        }

        /// <summary>
        /// Only Location.OriginalString is compared, so type and content do not matter; a resource
        /// with a null Location equals nothing, not even itself.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }
            Resource other = (Resource)obj;
            if (other.Location == null) {
                return false;
            }
            if (this.Location == null) {
                return false;
            }
            return other.Location.OriginalString.Equals(this.Location.OriginalString);
        }

        public override int GetHashCode() {
            // A constant hash stays consistent with Equals whatever the Location is.
            return 0;
        }
    }
}
