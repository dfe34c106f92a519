/*
 * Models layout data for page elements and compares them. NodesTable.NodeIsEqualWith checks one
 * node against a base node and returns the NodeMissReason values that differ; size and position
 * may vary by a pixel tolerance, while colors must match exactly. Delta holds base and compared
 * values together with such reasons. GetText turns them into a comma-separated message built from
 * localized text templates, ending with the element's selector.
 */
using System;
using System.Collections.Generic;

namespace RalmeNex.Models
{
    public class LayoutData
    {
        public List<NodesTable> nodes_table { get; set; }
        public List<object> dynamic_content_table { get; set; }
    }

    public class NodesTable
    {
        /// <summary>
        /// Width, height, x and y are the values checked against the tolerance; differences in x
        /// and y are reported as LEFT and TOP.
        /// </summary>
        public int w { get; set; }
        public int h { get; set; }
        public int x { get; set; }
        public int y { get; set; }
        public string p { get; set; }
        public bool visible { get; set; }
        /// <summary>
        /// Color and background are compared as exact, case-sensitive strings with no tolerance.
        /// </summary>
        public string color { get; set; }
        public string background { get; set; }

        /// <summary>
        /// Compares this node with baseNode and always hands back a new reasons list, which is
        /// empty when the nodes match. If both nodes are invisible they count as equal with no
        /// further checks. A visibility mismatch returns VISIBILITY alone. Otherwise each failing
        /// check adds its reason, in the order WIDTH, HEIGHT, LEFT, TOP, COLOR, BACKGROUND, so one
        /// call can report several. Example with tolerance 2: base w 100 against w 103 adds WIDTH;
        /// w 102 does not.
        /// </summary>
        public bool NodeIsEqualWith(NodesTable baseNode, int tolerance, out List<NodeMissReason> reasons)
        {
            reasons = new List<NodeMissReason>();
            Boolean result = true;
            if (!baseNode.visible && !this.visible) //invisible nodes aren't important...
            {
                return result;
            }
            if (baseNode.visible != this.visible)
            {
                reasons.Add(NodeMissReason.VISIBILITY);
                result = false;
                return result; //there is no real sense in checking other stuff...
            }

            if (!InsideTolerance(baseNode.w, this.w, tolerance))
            {
                reasons.Add(NodeMissReason.WIDTH);
                result = false;
            }
            if (!InsideTolerance(baseNode.h, this.h, tolerance))
            {
                reasons.Add(NodeMissReason.HEIGHT);
                result = false;
            }
            if (!InsideTolerance(baseNode.x, this.x, tolerance))
            {
                reasons.Add(NodeMissReason.LEFT);
                result = false;
            }
            if (!InsideTolerance(baseNode.y, this.y, tolerance))
            {
                reasons.Add(NodeMissReason.TOP);
                result = false;
            }
            if (!baseNode.color.Equals(this.color))
            {
                reasons.Add(NodeMissReason.COLOR);
                result = false;
            }
            if (!baseNode.background.Equals(this.background))
            {
                reasons.Add(NodeMissReason.BACKGROUND);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Inclusive range check around baseValue. With base 50 and tolerance 5, the values 45 and
        /// 55 pass while 44 and 56 fail. Tolerance 0 demands an exact match, and a negative
        /// tolerance makes the range empty, so every value fails.
        /// </summary>
        private bool InsideTolerance(int baseValue, int compareValue, int tolerance)
        {
            int lTolerance = baseValue - tolerance;
            int hTolerance = baseValue + tolerance;

            if (compareValue < lTolerance || compareValue > hTolerance)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Pairs a base node's values (the base-prefixed fields) with the compared node's values, the
    /// element selector, and NodeMissReason values like those NodeIsEqualWith produces.
    /// </summary>
    public class Delta
    {
        public int baseWidth { get; set; }
        public int baseHeight { get; set; }
        public int baseX { get; set; }
        public int baseY { get; set; }

        public int Width { get; set; }
        public int Height { get; set; }
        public int X { get; set; }
        public int Y { get; set; }

        public String baseColor { get; set; }
        public String baseBackground { get; set; }

        public String color { get; set; }
        public String background { get; set; }
        public String Selector { get; set; }

        public Boolean baseVisible { get; set; }
        public Boolean Visible { get; set; }

        public List<RalmeNex.Models.NodeMissReason> Reasons { get; set; }

        /// <summary>
        /// Walks Reasons in list order and adds one localized phrase per reason, separated by ", ",
        /// then appends the selector in parentheses. For size and position, the direction comes
        /// from comparing the base value with the current one, and %PIXEL% becomes the absolute
        /// difference. Example: baseWidth 120 and Width 100 pick Element_To_Narrow with 20. Color
        /// and background phrases get %BASE% and %COMPARE% filled in. An empty list yields just "
        /// (selector)".
        /// </summary>
        public String GetText()
        {
            String message = String.Empty;
            foreach (RalmeNex.Models.NodeMissReason reason in Reasons)
            {
                switch (reason)
                {
                    case NodeMissReason.VISIBILITY:
                        // Unlike the other cases, this one appends its phrase with no ", "
                        // separator.
                        message += Resources.Texte.Element_Not_Visible;
                        break;
                    case NodeMissReason.WIDTH:
                        // Equal widths fall into the else branch and report Element_To_Wide with 0
                        // pixels; the other size and position cases behave the same way.
                        if (baseWidth > Width)
                        {
                            message += (String.IsNullOrEmpty(message)? "": ", ") + Resources.Texte.Element_To_Narrow;
                            // The replacement runs over the whole message, but any earlier %PIXEL%
                            // was already replaced right after its phrase was added, so only the
                            // new phrase changes.
                            message = message.Replace("%PIXEL%", Convert.ToString(baseWidth - Width));
                        }
                        else
                        {
                            message += (String.IsNullOrEmpty(message)? "": ", ") + Resources.Texte.Element_To_Wide;
                            message = message.Replace("%PIXEL%", Convert.ToString(Width - baseWidth));
                        }
                        break;
                    case NodeMissReason.HEIGHT:
                        if (baseHeight > Height)
                        {
                            message += (String.IsNullOrEmpty(message) ? "" : ", ") + Resources.Texte.Element_To_Short;
                            message = message.Replace("%PIXEL%", Convert.ToString(baseHeight - Height));
                        }
                        else
                        {
                            message += (String.IsNullOrEmpty(message) ? "" : ", ") + Resources.Texte.Element_To_Large;
                            message = message.Replace("%PIXEL%", Convert.ToString(Height - baseHeight));
                        }
                        break;
                    case NodeMissReason.LEFT:
                        if (baseX > X)
                        {
                            message += (String.IsNullOrEmpty(message) ? "" : ", ") + Resources.Texte.Element_To_Left;
                            message = message.Replace("%PIXEL%", Convert.ToString(baseX - X));
                        }
                        else
                        {
                            message += (String.IsNullOrEmpty(message) ? "" : ", ") + Resources.Texte.Element_To_Right;
                            message = message.Replace("%PIXEL%", Convert.ToString(X - baseX));
                        }
                        break;
                    case NodeMissReason.TOP:
                        if (baseY > Y)
                        {
                            message += (String.IsNullOrEmpty(message) ? "" : ", ") + Resources.Texte.Element_To_Top;
                            message = message.Replace("%PIXEL%", Convert.ToString(baseY - Y));
                        }
                        else
                        {
                            message += (String.IsNullOrEmpty(message) ? "" : ", ") + Resources.Texte.Element_To_Bottom;
                            message = message.Replace("%PIXEL%", Convert.ToString(Y - baseY));
                        }
                        break;
                    case NodeMissReason.BACKGROUND:
                        message += (String.IsNullOrEmpty(message) ? "" : ", ") + Resources.Texte.Background_Differs;
                        message = message.Replace("%BASE%", baseBackground).Replace("%COMPARE%", background);
                        break;
                    case NodeMissReason.COLOR:
                        message += (String.IsNullOrEmpty(message) ? "" : ", ") + Resources.Texte.Color_Differs;
                        message = message.Replace("%BASE%", baseColor).Replace("%COMPARE%", color);
                        break;
                }
            }
            // The selector is appended even when no reason produced any text.
            message += " ("+ Selector +")";
            return message;
        }
    }
}
