using RalmeNex.Controller;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Models;
using RalmeNex.Views;
using Moq;
using NUnit.Framework;

namespace RalmeNex.Unit.Tests.Controllers
{
    /// <summary>
    /// Holds no tests, so NUnit reports nothing from this class.
    /// </summary>
    public class LiveTestControllerTests
    {
    }
}
