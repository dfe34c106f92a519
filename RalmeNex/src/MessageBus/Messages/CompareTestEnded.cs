/*
 * Message type with no data; only its type carries meaning.
 */
using RalmeNex.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class CompareTestEnded
    {
    }
}
