/*
 * Exercises BrowserSelectionController against a Moq-mocked IBrowserSelectionView. The tests check
 * that a view selection event comes back out as the controller's own event, and that selection and
 * reset calls are passed on to the view. They also check that bus messages rebuild the browser
 * list. The list test reaches the controller only through the static Bus<T>.Instance messages, so
 * the order it sends them in sets the expected list.
 */
using NUnit.Framework;
using RalmeNex.Controller;
using Moq;
using RalmeNex.Views;
using System.Threading;
using RalmeNex.CustomEventArgs;
using RalmeNex.MessageBus.Messages;
using RalmeNex.MessageBus;
using System;
using System.Collections.Generic;
using System.Linq;
using RalmeNex.Devices;
using RalmeNex.Shared.Enums;
using RalmeNex.Enums;

namespace RalmeNex.Unit.Tests.Controllers
{
	[TestFixture]
	public class BrowserSelectionControllerTests
	{
		[Test]
		public void View_BrowserSelectionChangedTest()
		{
			Mock<IBrowserSelectionView> view = new Mock<IBrowserSelectionView>();
			BrowserSelectionController controller = new BrowserSelectionController(view.Object, BrowserCapability.All);

			// The handler sets this event and WaitOne waits on it with no timeout, so the test
			// only finishes once the controller has raised BrowserSelectionChanged.
			ManualResetEvent wait = new ManualResetEvent(false);

			EventHandler<BrowserEventArgs> handler = (o, e) =>
			{
				Assert.IsNotNull(e.Config);
				Assert.AreEqual(e.Config.browser, "CHROME55");
				wait.Set();
			};

			controller.BrowserSelectionChanged += handler;

			// Raising the mocked view's event with a CHROME55 configuration is the trigger; the
			// handler asserts that the same configuration reaches the controller's subscribers.
			view.Raise(o => o.BrowserSelectionChanged += null, new BrowserEventArgs() { Config = new BrowserConfiguration("CHROME55") });

			wait.WaitOne();

			// Unsubscribing stops the handler from running on any later raise of the controller's
			// event.
			controller.BrowserSelectionChanged -= handler;
		}

		[Test]
		public void SetSelectedBrowserTest()
		{
			Mock<IBrowserSelectionView> view = new Mock<IBrowserSelectionView>();
			BrowserSelectionController controller = new BrowserSelectionController(view.Object, BrowserCapability.All);

			// The view reports "Exists" as its current browser, so asking for that same name must
			// not call SelectBrowser, while a different name such as CHROME55 must.
			view.Setup(o => o.Browser).Returns("Exists");

			controller.SetSelectedBrowser("Exists");
			view.Verify(o => o.SelectBrowser("Exists"), Times.Never());

			controller.SetSelectedBrowser("CHROME55");
			view.Verify(o => o.SelectBrowser("CHROME55"));
		}

		[Test]
		public void ResetSelectionTest()
		{
			Mock<IBrowserSelectionView> view = new Mock<IBrowserSelectionView>();
			BrowserSelectionController controller = new BrowserSelectionController(view.Object, BrowserCapability.All);

			controller.ResetSelection();
			view.Verify(o => o.ResetSelection());
		}

		[Test]
		public void UpdateBrowsersTest()
		{
			var configs = BrowserConfiguration.GetAllBrowserConfigurations();

			Mock<IBrowserSelectionView> view = new Mock<IBrowserSelectionView>();
			BrowserSelectionController controller = new BrowserSelectionController(view.Object, BrowserCapability.Livetest);

			IList<string> speedDials = new List<string>();
			speedDials.Add("APPLE_IPHONE_7");

			// Version and speed dials are sent before the configurations, so the list is built
			// with a Free version and APPLE_IPHONE_7 already marked as a speed dial.
			Bus<ProgramVersionChanged>.Instance.SendMessage(this, new ProgramVersionChanged(ProgramVersion.Undetermined) { ProgramVersion = ProgramVersion.Free });
			Bus<SpeedDialBrowserChanged>.Instance.SendMessage(this, new SpeedDialBrowserChanged() { SpeedDials = speedDials });
			Bus<BrowserConfigurationsAvailable>.Instance.SendMessage(this, new BrowserConfigurationsAvailable() { BrowserConfigurations = configs });

			// Under Livetest capability and the Free version, the view is cleared and CHROME55 is
			// added, but APPLE_IPHONE_7 is not added and no separator is set at index 1.
			view.Verify(o => o.Clear());
			view.Verify(o => o.SetSeperator(1), Times.Never());
			view.Verify(o => o.AddItem(configs["CHROME55"], false));
			view.Verify(o => o.AddItem(configs["APPLE_IPHONE_7"], false), Times.Never());

			// Switching to Professional must redraw the list with a separator at index 1, still
			// without adding APPLE_IPHONE_7 as a flagged (true) item.
			Bus<ProgramVersionChanged>.Instance.SendMessage(this, new ProgramVersionChanged(ProgramVersion.Undetermined) { ProgramVersion = ProgramVersion.Professional });

			view.Verify(o => o.SetSeperator(1));
			view.Verify(o => o.AddItem(configs["CHROME55"], false));
			view.Verify(o => o.AddItem(configs["APPLE_IPHONE_7"], true), Times.Never());
		}
	}
}
