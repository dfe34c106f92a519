/*
 * Holds a class with only an empty constructor, no test methods and no TestFixture attribute, so
 * it defines no tests for SettingsController.
 */
#region Using Directives

using System.Windows.Forms;

using NUnit.Framework;
using Moq;

using RalmeNex.Controller;
using RalmeNex.Models;
using RalmeNex.Shared.Enums;
using RalmeNex.Views;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared;

#endregion

namespace RalmeNex.Unit.Tests.Controllers
{
    public class SettingsControllerTests
    {
        public SettingsControllerTests()
        {
        }
    }
}
