/*
 * Message carrying one NavigationItem enum value in a settable property.
 */
using RalmeNex.Enums;

namespace RalmeNex.MessageBus.Messages
{
    public class NavigationItemChanged
    {
        public NavigationItem NavigationItem { get; set; }
    }
}
