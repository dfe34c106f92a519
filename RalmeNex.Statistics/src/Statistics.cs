/*
 * Collects usage telemetry for one program session and posts it as JSON over HTTP. Start fills
 * machine details into the shared Installation and opens a Run, TrackEvent calls append to it,
 * SetLicence adds key and version, and Stop stamps the end time and uploads the whole
 * installation. Start must run before any TrackEvent or Stop, since they index Run[0] of a list
 * that starts empty. Exception reports are sent immediately and separately, regardless of the
 * auto-sync flag, and every upload failure is swallowed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using RalmeNex.Shared.Enums;
using System.Globalization;
using System.Threading;

namespace RalmeNex.Statistics
{
    public class Statistics : IStatistics
    {
        /// <summary>
        /// Kept here because exception reports are built outside the installation object.
        /// </summary>
        private string platform;
        private string version;
        /// <summary>
        /// Created in the constructor; everything Stop uploads accumulates in this one object.
        /// </summary>
        private Installation installation;
        /// <summary>
        /// Defaults to on and gates only the statistics upload in Stop, not exception reports.
        /// </summary>
        private bool sync = true;

        public Statistics()
        {
            installation = new Installation();
        }

        /// <summary>
        /// A second call appends another empty Run but rewrites Run[0], clearing its events and
        /// resetting its start time.
        /// </summary>
        public void Start(string platform)
        {
            this.platform = platform;
            installation.OSPlatform = platform;
            installation.InstallDate = DateTime.Now;
            installation.CPUCores = Environment.ProcessorCount;
            // PROCESSOR_IDENTIFIER is a Windows environment variable; where it is unset this stays
            // null.
            installation.CPUType = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
            installation.OSArchitecture = Environment.Is64BitOperatingSystem ? "64bit" : "32bit";
            // InstalledUICulture reflects the language the OS was installed with, not the current
            // thread's culture.
            installation.OSLanguage = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
            installation.OSVersion = Environment.OSVersion.Version.ToString();
            installation.Run.Add(new Run());
            installation.Run[0].Start = DateTime.Now;
            installation.Run[0].UsageEvent = new List<UsageEvent>();
        }

        public void Stop(IWebProxy proxy)
        {
            // The upload is attempted even when no events were tracked; UploadStatistics itself
            // returns early if auto-sync is off.
            installation.Run[0].End = DateTime.Now;
            UploadStatistics(proxy);
        }

        public void SetLicence(ProgramVersion edition, string licenceKey, string version)
        {
            // Stored twice: the field feeds exception reports, the installation copy feeds the
            // statistics upload.
            this.version = version;
            installation.InstallKey = licenceKey;
            installation.Edition = edition.ToString();
            installation.Version = version;
        }

        public void TrackException(string className, string methodName, Exception ex, IWebProxy proxy, string log, string stacktrace)
        {
            ExceptionsLog exceptionsLog = new ExceptionsLog();
            exceptionsLog.ClassName = className;
            exceptionsLog.Log = log;
            // A null ex throws here, before anything is uploaded.
            exceptionsLog.Message = ex.Message;
            exceptionsLog.MethodName = methodName;
            exceptionsLog.Occured = DateTime.Now;
            exceptionsLog.OSArchitecture = Environment.Is64BitOperatingSystem ? "64bit" : "32bit";
            exceptionsLog.OSVersion = Environment.OSVersion.Version.ToString();
            exceptionsLog.OSPlatform = platform;
            // Taken from the caller's argument, not from ex.StackTrace.
            exceptionsLog.Stacktrace = stacktrace;
            exceptionsLog.Version = version;
            exceptionsLog.InstallKey = installation.InstallKey;
            UploadException(proxy, exceptionsLog);
        }

        /// <summary>
        /// Events stay in memory until Stop; CustomText stays null and CustomValue stays 0.
        /// </summary>
        public void TrackEvent(string category, string eventName)
        {
            UsageEvent customEvent = new UsageEvent()
            {
                Category = category,
                Name = eventName,
            };
            installation.Run[0].UsageEvent.Add(customEvent);
        }

        /// <summary>
        /// The duration goes into CustomValue, so a zero duration looks the same as an event
        /// without a value.
        /// </summary>
        public void TrackEvent(string category, string eventName, double secondsToFinish)
        {
            UsageEvent customEvent = new UsageEvent()
            {
                Category = category,
                Name = eventName,
                CustomValue = secondsToFinish
            };
            installation.Run[0].UsageEvent.Add(customEvent);
        }

        public void TrackEvent(string category, string eventName, string customValue)
        {
            UsageEvent customEvent = new UsageEvent()
            {
                Category = category,
                Name = eventName,
                CustomText = customValue
            };
            installation.Run[0].UsageEvent.Add(customEvent);
        }

        public void ToggleAutoSync(bool sync)
        {
            this.sync = sync;
        }

        /// <summary>
        /// Serializes the whole installation, every run and event, as it stands at the moment of
        /// the call.
        /// </summary>
        private void UploadStatistics(IWebProxy proxy)
        {
            // Any synchronous failure, such as a bad proxy or a serialization error, is caught and
            // dropped, so the caller never sees it.
            try
            {
                if (!sync) return;
                Uri url = new Uri("https://www.telemetry.example/Generator/Try/UsageNew");
                var obj = JsonConvert.SerializeObject(installation);
                using (var wc = new WebClient())
                {
                    wc.Proxy = proxy;
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // UploadStringAsync returns without waiting for the request; the thread then
                    // sleeps 500 ms before the using block disposes the client, and the request's
                    // outcome is never checked.
                    wc.UploadStringAsync(url, obj);
                    Thread.Sleep(500);
                }
            }
            catch (Exception)
            {
            }
        }

        private void UploadException(IWebProxy proxy, ExceptionsLog exceptionsLog)
        {
            try
            {
                string url = "https://www.telemetry.example/Generator/Try/UsageException";
                var obj = JsonConvert.SerializeObject(exceptionsLog);
                using (var wc = new WebClient())
                {
                    wc.Proxy = proxy;
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // UploadString blocks until the server responds, so TrackException holds the
                    // calling thread for the whole request.
                    wc.UploadString(url, obj);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
