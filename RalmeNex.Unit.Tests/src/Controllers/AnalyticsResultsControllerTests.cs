/*
 * Declares a class with only an empty constructor and no test attributes or test methods, so NUnit
 * finds no tests in it.
 */
using RalmeNex.Controller;
using RalmeNex.Models;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared.Models;
using RalmeNex.Views;
using Moq;
using NUnit.Framework;
using RalmeNex.Shared.Enums;

namespace RalmeNex.Unit.Tests.Controllers
{
    public class AnalyticsResultsControllerTests
    {
        public AnalyticsResultsControllerTests()
        {

        }
    }
}
