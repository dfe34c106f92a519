/*
 * Records the desktop to a video file with ffmpeg, driven by start and stop messages from the
 * message bus. The constructor subscribes both handlers. A start request picks a path by platform.
 * On Windows it runs the NReco converter on a separate thread. On Linux and Mac it launches an
 * ffmpeg process directly. A stop request hands the current converter and process to a worker
 * thread and clears the two fields, which are the only state shared between start and stop.
 */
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
	public class ScreenRecorderService
	{
		private log4net.ILog log = log4net.LogManager.GetLogger(typeof(ScreenRecorderService));
		/// <summary>
		/// Holds the running recording: the converter on Windows, the process on Linux and Mac, and
		/// null when nothing is recording.
		/// </summary>
		private NReco.VideoConverter.FFMpegConverter fFMpegConverter;
		private System.Diagnostics.Process process;

		public ScreenRecorderService()
		{
			// The license is set before any converter is created in the start handler.
			NReco.VideoConverter.License.SetLicenseKey("YOUR_LICENSE_OWNER",
			                                           "YOUR_LICENSE_KEY");

			MessageBus.Bus<ScreenRecordingStartRequested>.Instance.MessageRecieved += ScreenRecordingStartRequested;
			MessageBus.Bus<ScreenRecordingStopRequested>.Instance.MessageRecieved += ScreenRecordingStopRequested;
		}

		private void ScreenRecordingStopRequested(object sender, BusEventArgs<ScreenRecordingStopRequested> e)
		{
			// The thread stops the recording running now; a start right after it sets up its own. It is
			// a foreground thread, so a program that closes right after waits until the file is written.
			var worker = new Thread(StopWorker_DoWork);
			// Both references travel as one Tuple because a thread start takes a single object.
			// Clearing the fields afterwards lets the next start see that no recording is running.
			worker.Start(Tuple.Create(fFMpegConverter, process));
			fFMpegConverter = null;
			process = null;
		}

		private void StopWorker_DoWork(object argument)
		{
			var fFMpegConverter = ((Tuple<FFMpegConverter, Process>)argument).Item1;
			var process = ((Tuple<FFMpegConverter, Process>)argument).Item2;
			if (fFMpegConverter != null)
			{
				// When Stop reports failure, Abort ends the conversion instead.
				if (!fFMpegConverter.Stop())
				{
					fFMpegConverter.Abort();
				}
				fFMpegConverter = null;
			}
			if (process != null)
			{
				// The Linux and Mac paths redirect standard input, so writing q asks ffmpeg to
				// finish and close the file.
				if (process.StartInfo.RedirectStandardInput)
				{
					process.StandardInput.WriteLine("q\n");
					process.StandardInput.Close();
				}
				// WaitForExit has no timeout, so this worker waits as long as ffmpeg takes to
				// exit.
				process.WaitForExit();
				process.Close();
				process.Dispose();
			}
		}

		private void ScreenRecordingStartRequested(object sender, BusEventArgs<ScreenRecordingStartRequested> e)
		{
			if (fFMpegConverter != null || process != null)
			{
				// Stopping runs on its own thread, so the previous recording may still be
				// shutting down while the new one starts below.
				ScreenRecordingStopRequested(this, null);
			}

			var folder = Path.GetDirectoryName(e.Message.Filename);
			if (!Directory.Exists(folder))
				Directory.CreateDirectory(folder);

			switch (PlatformHelper.RunningPlatform())
			{
				case Platform.Windows:
					// The converter is stored in the field before its thread starts, so a stop
					// request can reach it.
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
						// Only this case applies inside the Windows branch, so the input is
						// gdigrab with yuv420p output.
						case Platform.Windows:
							inputFormat = "gdigrab";
							convertSettings.CustomOutputArgs = "-pix_fmt yuv420p";
							break;
						default:
							break;
					}

					// ConvertMedia blocks until the recording ends, so it runs on its own thread
					// and the handler returns at once. Failures are only logged at debug level.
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
						// With Width 1280, Height 720 and DISPLAY ":0", the arguments become
						// -video_size 1280x720 -y -framerate 25 -f x11grab -i :0+0,0 followed by
						// the quoted file name.
						process.StartInfo.FileName = "/usr/bin/ffmpeg";
						// Without a size ffmpeg grabs the whole screen of the display the program runs on.
						process.StartInfo.Arguments = (e.Message.Width > 0 && e.Message.Height > 0 ? "-video_size " +
													  e.Message.Width + "x" + e.Message.Height + " " : "") +
													  "-y -framerate 25 -f x11grab -i " + Environment.GetEnvironmentVariable("DISPLAY") + "+0,0 \"" + e.Message.Filename + "\"";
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
						// The message's own Filename is changed, and every "webm" in the path is
						// replaced, so "/tmp/rec.webm" becomes "/tmp/rec.avi".
						e.Message.Filename = e.Message.Filename.Replace("webm", "avi");
						process = new Process();
						process.StartInfo.FileName = "ffmpeg"; 
						// -y overwrites an existing file, and -r 10 writes ten frames per second.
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
