/*
 * Holds a class with only an empty constructor, no test methods and no TestFixture attribute, so
 * it defines no tests.
 */
#region Using Directives


using NUnit.Framework;
using Moq;

using RalmeNex.Controller;
using RalmeNex.Views;
using RalmeNex.Models;
using RalmeNex.Shared;
using RalmeNex.Shared.Enums;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Helpers;

#endregion

namespace RalmeNex.Unit.Tests.Controllers
{
    public class ScreenshotsResultsControllerTests
    {
        public ScreenshotsResultsControllerTests()
        {
        }
    }
}
