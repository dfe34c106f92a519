/*
 * Offers an update when the update check finds one. It keeps the download link from the check
 * message. Install opens the link, broadcasts a close request and shuts the application down.
 */
using System.Diagnostics;
using System;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Views;
using RalmeNex.UI;

namespace RalmeNex.Controller
{
	public class UpdateAvailableController : BaseController
	{
		private IUpdateAvailableView view;
		private string downloadUrl;

		public UpdateAvailableController(IUpdateAvailableView view) : base(view)
		{
			this.view = view;
			view.OnInstall += View_OnInstall;

			Bus<UpdateCheckResultsAvailable>.Instance.MessageRecieved += UpdateCheckResultsAvailable;
		}

		private void View_OnInstall(object sender, EventArgs e)
		{
			view.Hide();
			// The link comes from the last update check result that reported an available update.
			Process.Start(downloadUrl);
			Bus<RequestProgramClose>.Instance.SendMessage(this, new RequestProgramClose());
			ApplicationWrapper.Close();
		}

		private void UpdateCheckResultsAvailable(object sender, BusEventArgs<UpdateCheckResultsAvailable> e)
		{
			// Results that report no update are ignored, so the view stays hidden.
			if (!e.Message.UpdateAvailable)
				return;

			downloadUrl = e.Message.UpdateUrl;
			view.ShowUpdate(e.Message.NewVersion);
		}
	}
}
