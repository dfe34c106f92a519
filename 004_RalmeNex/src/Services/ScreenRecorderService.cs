using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using NReco.VideoConverter;
using RalmeNex.Shared.Helper;
using RalmeNex.Shared.Enums;

namespace RalmeNex.Services
{
	/// <summary>
	/// Records the screen through the bundled converter on Windows and a system ffmpeg process on
	/// Linux and Mac, driven by start and stop bus messages.
	/// </summary>
	public class ScreenRecorderService
	{
		private log4net.ILog log = log4net.LogManager.GetLogger(typeof(ScreenRecorderService));
		private NReco.VideoConverter.FFMpegConverter fFMpegConverter;
		private System.Diagnostics.Process process;

		public ScreenRecorderService()
		{
			NReco.VideoConverter.License.SetLicenseKey("YOUR_LICENSE_OWNER",
			                                           "YOUR_LICENSE_KEY");

			MessageBus.Bus<ScreenRecordingStartRequested>.Instance.MessageRecieved += ScreenRecordingStartRequested;
			MessageBus.Bus<ScreenRecordingStopRequested>.Instance.MessageRecieved += ScreenRecordingStopRequested;
		}

		private void ScreenRecordingStopRequested(object sender, BusEventArgs<ScreenRecordingStopRequested> e)
		{
			var worker = new BackgroundWorker();
			worker.DoWork += StopWorker_DoWork;
			worker.RunWorkerAsync();
		}

		private void StopWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			if (fFMpegConverter != null)
			{
				// Stop returning false leads to Abort, so the converter never stays running after
				// a stop request.
				if (!fFMpegConverter.Stop())
				{
					fFMpegConverter.Abort();
				}
				fFMpegConverter = null;
			}
			if (process != null)
			{
				if (process.StartInfo.RedirectStandardInput)
				{
					// Sending "q" on standard input asks ffmpeg to finish and write the file;
					// WaitForExit then blocks until it has exited.
					process.StandardInput.WriteLine("q\n");
					process.StandardInput.Close();
				}
				process.WaitForExit();
				process.Close();
				process.Dispose();
			}
			// Cleared even when no process existed, so the next start request sees both fields
			// empty.
			process = null;
		}

		private void ScreenRecordingStartRequested(object sender, BusEventArgs<ScreenRecordingStartRequested> e)
		{
			if (fFMpegConverter != null || process != null)
			{
				// Stopping runs on a BackgroundWorker, so the previous recording may still be
				// shutting down while the new one starts below and assigns the fields.
				ScreenRecordingStopRequested(this, null);
			}

			var folder = Path.GetDirectoryName(e.Message.Filename);
			// Creates the output folder when missing so ffmpeg can write the file.
			if (!Directory.Exists(folder))
				Directory.CreateDirectory(folder);

			switch (PlatformHelper.RunningPlatform())
			{
				case Platform.Windows:
					fFMpegConverter = new FFMpegConverter();
					String inputFormat = String.Empty;

					var convertSettings = new ConvertSettings();
					switch(PlatformHelper.RunningPlatform())
					{
						case Platform.Linux:
							inputFormat = "x11grab";
							break;
						case Platform.Mac:
							inputFormat = "avfoundation";
							convertSettings.CustomInputArgs = "-i \"0:0\"";
							break;
						case Platform.Windows:
							inputFormat = "gdigrab";
							convertSettings.CustomOutputArgs = "-pix_fmt yuv420p";
							break;
						default:
							break;
					}

					// ConvertMedia blocks until recording ends, so it runs on its own thread;
					// failures are only logged at Debug level.
					Thread t = new Thread(new ThreadStart(() =>
					{ 
						try
						{
							fFMpegConverter.ConvertMedia("desktop", inputFormat, e.Message.Filename, "webm", convertSettings);
						}
						catch (Exception ex)
						{
							log.Debug("Screen recording failed", ex);
						}
					}));
					t.Start();
					break;
				case Platform.Linux:
					try
					{
						process = new Process();
						// An absolute path is used here, while the Mac branch relies on ffmpeg
						// being found on the PATH.
						process.StartInfo.FileName = "/usr/bin/ffmpeg";
						process.StartInfo.Arguments = "-video_size " +
													  e.Message.Width + "x" + e.Message.Height +
													  " -framerate 25 -f x11grab -i :0.0+0,0 \"" + e.Message.Filename + "\"";
						process.StartInfo.RedirectStandardInput = true;
						process.StartInfo.UseShellExecute = false;
						process.Start();
					}
					catch (Exception ex)
					{
						log.Debug("Screen recording failed", ex);
					}


					break;
				case Platform.Mac:
					try
					{
						// Every occurrence of "webm" in the path is replaced, including any in
						// folder names, not just the extension.
						e.Message.Filename = e.Message.Filename.Replace("webm", "avi");
						process = new Process();
						process.StartInfo.FileName = "ffmpeg"; 
						process.StartInfo.Arguments = "-f avfoundation -i \"1\" -pix_fmt yuv420p -y -r 10 \"" + e.Message.Filename + "\"";
						process.StartInfo.UseShellExecute = false;
						process.StartInfo.RedirectStandardOutput = true;
						process.StartInfo.RedirectStandardInput = true;
						process.StartInfo.CreateNoWindow = true;
						process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
						process.Start();
					}
					catch (Exception ex)
					{
						log.Debug("Screen recording failed", ex);
					}

					break;
			}
		}
	}
}
