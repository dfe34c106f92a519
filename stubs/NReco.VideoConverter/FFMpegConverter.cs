// Stand-in for NReco.VideoConverter (not served on NuGet): runs the system's ffmpeg (found on PATH) with
// the given input, formats and extra arguments; Stop asks ffmpeg to finish by sending "q".
using System;
using System.Diagnostics;
using System.Text;

namespace NReco.VideoConverter
{
    public static class License
    {
        /// <summary>The system ffmpeg needs no key; the call is accepted and ignored.</summary>
        public static void SetLicenseKey(string owner, string key)
        {
        }
    }

    public class ConvertSettings
    {
        public string CustomInputArgs { get; set; }
        public string CustomOutputArgs { get; set; }
    }

    public class FFMpegException : Exception
    {
        public FFMpegException(int exitCode, string message) : base("ffmpeg exited with code " + exitCode + ": " + message)
        {
        }
    }

    public class FFMpegConverter
    {
        private Process process;
        private bool aborted;

        /// <summary>Runs ffmpeg and blocks until it ends; a failing run throws FFMpegException with ffmpeg's error output.</summary>
        public void ConvertMedia(string inputFile, string inputFormat, string outputFile, string outputFormat, ConvertSettings settings)
        {
            settings = settings ?? new ConvertSettings();
            var arguments = new StringBuilder("-y -loglevel error");
            if (!string.IsNullOrEmpty(inputFormat))
                arguments.Append(" -f ").Append(inputFormat);
            if (!string.IsNullOrEmpty(settings.CustomInputArgs))
                arguments.Append(' ').Append(settings.CustomInputArgs);
            arguments.Append(" -i \"").Append(inputFile).Append('"');
            if (!string.IsNullOrEmpty(settings.CustomOutputArgs))
                arguments.Append(' ').Append(settings.CustomOutputArgs);
            if (!string.IsNullOrEmpty(outputFormat))
                arguments.Append(" -f ").Append(outputFormat);
            arguments.Append(" \"").Append(outputFile).Append('"');

            var errors = new StringBuilder();
            var p = new Process();
            p.StartInfo = new ProcessStartInfo("ffmpeg", arguments.ToString())
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardError = true
            };
            p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (errors) errors.AppendLine(e.Data); };
            aborted = false;
            p.Start();
            process = p;
            p.BeginErrorReadLine();
            p.WaitForExit();
            int exitCode = p.ExitCode;
            process = null;
            p.Dispose();

            if (exitCode != 0 && !aborted)
                throw new FFMpegException(exitCode, errors.ToString());
        }

        /// <summary>Sends "q" to the running ffmpeg and waits for it to finish writing; false when it did not end in time.</summary>
        public bool Stop()
        {
            var p = process;
            if (p == null)
                return true;
            try
            {
                p.StandardInput.Write('q');
                p.StandardInput.Flush();
                p.StandardInput.Close();
                return p.WaitForExit(10000);
            }
            catch (Exception)
            {
                try { return p.HasExited; } catch (InvalidOperationException) { return true; }
            }
        }

        /// <summary>Kills the running ffmpeg.</summary>
        public void Abort()
        {
            var p = process;
            if (p == null)
                return;
            aborted = true;
            try { p.Kill(); } catch (InvalidOperationException) { }
        }
    }
}
