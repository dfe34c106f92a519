/*
 * Declares an NUnit test fixture for BrowserSelectionListController that holds no test methods, so
 * it adds no tests to a run.
 */
#region Using Directives


using NUnit.Framework;
using Moq;

using OpenQA.Selenium;

using RalmeNex.Controller;
using RalmeNex.Models;
using RalmeNex.Views;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared;

#endregion

namespace RalmeNex.Unit.Tests.Controllers
{
    [TestFixture]
    public class BrowserSelectionListControllerTests
    {
    }
}
