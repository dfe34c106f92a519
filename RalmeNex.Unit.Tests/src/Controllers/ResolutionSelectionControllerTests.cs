/*
 * Tests that the resolution selection controller refills its mocked view from a SettingsAvailable
 * message, and that the entry it selects depends on DefaultResolution.
 */
using System.Collections.Generic;
using RalmeNex.Controller;
using RalmeNex.Enums;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Models;
using RalmeNex.Shared.Enums;
using RalmeNex.Views;
using Moq;
using NUnit.Framework;

namespace RalmeNex.Unit.Tests.Controllers
{
    [TestFixture]
    public class ResolutionSelectionControllerTests
    {
        [Test]
        public void SettingsAvailableTest()
        {
            var mockview = new Mock<IResolutionSelectionView>();
            var c = new ResolutionSelectionController(mockview.Object);

            var s = new List<string>();
            s.Add("1024x768");
            s.Add("1280x1024");
            // DefaultResolution starts as null.
            Assert.IsNull(c.DefaultResolution);

            Bus<SettingsAvailable>.Instance.SendMessage(this, new SettingsAvailable()
            {
                Resolutions = s
            });

            mockview.Verify(o => o.Clear());
            mockview.Verify(o => o.AddResolution("1024x768"));
            mockview.Verify(o => o.AddResolution("1280x1024"));
            // With DefaultResolution null, "Fullscreen" is selected even though it is not in the
            // sent list.
            mockview.Verify(o => o.SetSelectedResolution("Fullscreen"));

            // Setting the default to a listed value makes the same message select that value
            // instead.
            c.DefaultResolution = "1024x768";

            Bus<SettingsAvailable>.Instance.SendMessage(this, new SettingsAvailable()
            {
                Resolutions = s
            });

            mockview.Verify(o => o.SetSelectedResolution("1024x768"));
        }
    }
}
