/*
 * Holds one entry per tracked feature, keyed by the feature identifiers of the JSON data object. A
 * property whose C# name matches its JSON key needs no attribute, because Json.NET falls back to
 * the property name and matches it case-insensitively. Hyphenated keys are not valid identifiers,
 * so JsonProperty supplies them. Each property has its own class under ElementClasses. Classes
 * such as Canvas carry a title, description, spec, links, stats and notes. A key that is absent
 * from the JSON leaves its property null, so readers must check each entry before use.
 */
using RalmeNex.Reporting.Data.DataClasses.ElementClasses;

namespace RalmeNex.Reporting.Data.DataClasses {
    public class Data {
        /// <summary>
        /// Filled from the "canvas" key through the name fallback, with no attribute needed.
        /// </summary>
        public Canvas canvas { get; set; }

        /// <summary>
        /// Here the attribute holds the key, so the property can be renamed freely, but editing the
        /// string breaks the mapping.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("css-filters")]
        public CSSFilter cssfilter { get; set; }

        /// <summary>
        /// The key is plural and the property name is singular; only the attribute links them.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("css-masks")]
        public CSSMasks cssmask { get; set; }

        /// <summary>
        /// The entries from datalist to picture are unattributed, so each C# name must stay equal
        /// to its JSON key apart from case.
        /// </summary>
        public Datalist datalist { get; set; }
        public Details details { get; set; }
        public Dialog dialog { get; set; }
        public Html5Semantic html5semantic { get; set; }
        public Menu menu { get; set; }
        public Picture picture { get; set; }
        /// <summary>
        /// The JSON key is "meter", not the property name, so a "progressmeter" key in the data
        /// would not fill this.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("meter")]
        public Progressmeter progressmeter { get; set; }
        /// <summary>
        /// Maps the "svg-html5" key, which has no valid identifier form.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("svg-html5")]
        public SvgHtml5 svghtml5 { get; set; }
        public Template template { get; set; }
        public Video video { get; set; }
        public Webm webm { get; set; }
        public Ogv ogv { get; set; }
        public Mpeg4 mpeg4 { get; set; }
        public Opus opus { get; set; }
        public Webvtt webvtt { get; set; }
        /// <summary>
        /// The form and input entries from here to spellcheck-attribute all rely on attributes for
        /// their hyphenated keys.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("form-validation")]
        public FormValidation formvalidation { get; set; }
        [Newtonsoft.Json.JsonProperty("input-range")]
        public InputRange inputrange { get; set; }
        [Newtonsoft.Json.JsonProperty("input-datetime")]
        public InputDateTime inputdatetime { get; set; }
        [Newtonsoft.Json.JsonProperty("input-color")]
        public InputColor inputcolor { get; set; }
        [Newtonsoft.Json.JsonProperty("input-number")]
        public InputNumber inputnumber { get; set; }
        [Newtonsoft.Json.JsonProperty("input-placeholder")]
        public InputPlaceholder inputplaceholder { get; set; }
        /// <summary>
        /// The class is InputMultiple and the key is input-file-multiple; only this attribute
        /// connects the two.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("input-file-multiple")]
        public InputMultiple inputfilemultiple { get; set; }
        [Newtonsoft.Json.JsonProperty("spellcheck-attribute")]
        public SpellcheckAttribute spellcheckattribute { get; set; }
        /// <summary>
        /// The autofocus, svg, srcset, hidden and dataset entries bind by name, while the svg-img
        /// entry between them needs the attribute.
        /// </summary>
        public Autofocus autofocus { get; set; }
        public Svg svg { get; set; }
        [Newtonsoft.Json.JsonProperty("svg-img")]
        public SvgImg svgimg { get; set; }
        public Srcset srcset { get; set; }
        public Hidden hidden { get; set; }
        public Dataset dataset { get; set; }
        /// <summary>
        /// Both script keys are hyphenated, so removing either attribute would leave its property
        /// null after reading.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("script-async")]
        public ScriptAsync scriptasync { get; set; }
        [Newtonsoft.Json.JsonProperty("script-defer")]
        public ScriptDefer scriptdefer { get; set; }
        [Newtonsoft.Json.JsonProperty("iframe-sandbox")]
        public IframeSandbox iframesandbox { get; set; }
        [Newtonsoft.Json.JsonProperty("iframe-seamless")]
        public IframeSeamless iframeseamless { get; set; }
        /// <summary>
        /// The download, eot and woff keys are plain words and bind without attributes.
        /// </summary>
        public Download download { get; set; }
        public Eot eot { get; set; }
        public Woff woff { get; set; }

        /// <summary>
        /// The CSS feature entries start here; most use attributes because their keys contain
        /// hyphens.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("background-img-opts")]
        public BackgroundImgOpts backgroundimgopts { get; set; }

        [Newtonsoft.Json.JsonProperty("border-image")]
        public BorderImage borderimage { get; set; }

        [Newtonsoft.Json.JsonProperty("border-radius")]
        public BorderRadius borderradius { get; set; }

        /// <summary>
        /// Binds to the "calc" key by name.
        /// </summary>
        public Calc calc { get; set; }

        /// <summary>
        /// The "css3-" prefixed keys map onto properties that keep the "css3" prefix but drop the
        /// hyphens.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("css3-boxsizing")]
        public CSS3Boxsizing css3boxsizing { get; set; }

        [Newtonsoft.Json.JsonProperty("css3-colors")]
        public CSS3Color css3color { get; set; }

        [Newtonsoft.Json.JsonProperty("css3-cursors-newer")]
        public CSS3CursorsNewer css3cursorsnewer { get; set; }

        [Newtonsoft.Json.JsonProperty("css-animation")]
        public CSSAnimation cssanimation { get; set; }

        [Newtonsoft.Json.JsonProperty("css-backgroundblendmode")]
        public CSSBackgroundblendmode cssbackgroundblendmode { get; set; }

        [Newtonsoft.Json.JsonProperty("css-boxshadow")]
        public CSSBoxshadow cssboxshadow { get; set; }

        [Newtonsoft.Json.JsonProperty("css-clip-path")]
        public CSSClipPath cssclippath { get; set; }

        [Newtonsoft.Json.JsonProperty("css-font-stretch")]
        public CSSFontStretch cssfontstretch { get; set; }

        [Newtonsoft.Json.JsonProperty("css-gradients")]
        public CSSGradients cssgradients { get; set; }

        [Newtonsoft.Json.JsonProperty("css-grid")]
        public CSSGrid cssgrid { get; set; }

        [Newtonsoft.Json.JsonProperty("css-hyphens")]
        public CSSHyphens csshyphens { get; set; }

        [Newtonsoft.Json.JsonProperty("css-image-orientation")]
        public CSSImageOrientation cssimageorientation { get; set; }

        [Newtonsoft.Json.JsonProperty("css-resize")]
        public CSSResize cssresize { get; set; }

        [Newtonsoft.Json.JsonProperty("css-shapes")]
        public CSSShapes cssshapes { get; set; }

        [Newtonsoft.Json.JsonProperty("css-textshadow")]
        public CSSTextshadow csstextshadow { get; set; }

        [Newtonsoft.Json.JsonProperty("css-touch-action")]
        public CSSTouchAction csstouchaction { get; set; }

        [Newtonsoft.Json.JsonProperty("css-transitions")]
        public CSSTransitions csstransitions { get; set; }

        /// <summary>
        /// Binds to "flexbox" by name, between two attributed entries.
        /// </summary>
        public Flexbox flexbox { get; set; }

        [Newtonsoft.Json.JsonProperty("font-size-adjust")]
        public FontSizeAdjust fontsizeadjust { get; set; }

        [Newtonsoft.Json.JsonProperty("intrinsic-width")]
        public IntrinsicWidth intrinsicwidth { get; set; }

        [Newtonsoft.Json.JsonProperty("object-fit")]
        public ObjectFit objectfit { get; set; }

        /// <summary>
        /// Binds to "rem" by name.
        /// </summary>
        public Rem rem { get; set; }

        [Newtonsoft.Json.JsonProperty("text-decoration")]
        public TextDecoration textdecoration { get; set; }

        [Newtonsoft.Json.JsonProperty("text-size-adjust")]
        public TextSizeAdjust textsizeadjust { get; set; }

        /// <summary>
        /// Both transforms entries bind by name, since their keys contain digits but no hyphens.
        /// </summary>
        public Transforms2d transforms2d { get; set; }

        public Transforms3d transforms3d { get; set; }

        [Newtonsoft.Json.JsonProperty("viewport-units")]
        public ViewportUnits viewportunits { get; set; }

        [Newtonsoft.Json.JsonProperty("will-change")]
        public WillChange willchange { get; set; }

        [Newtonsoft.Json.JsonProperty("word-break")]
        public WordBreak wordbreak { get; set; }

        /// <summary>
        /// Binds to "wordwrap" by name, while the "word-break" entry above it needs its attribute.
        /// </summary>
        public Wordwrap wordwrap { get; set; }
    }
}
