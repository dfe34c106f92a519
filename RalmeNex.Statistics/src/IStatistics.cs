/*
 * Contract for usage telemetry: Start opens a session, the TrackEvent overloads record events into
 * it, SetLicence attaches edition, key and version, and Stop closes and uploads it, while
 * TrackException reports at once through the given proxy.
 */
using RalmeNex.Shared.Enums;
using System;
using System.Net;

namespace RalmeNex.Statistics
{
    public interface IStatistics
    {
        void Start(string platform);
        void Stop(IWebProxy proxy);
        void ToggleAutoSync(bool sync);
        void SetLicence(ProgramVersion edition, string licenceKey, string version);
        void TrackException(string className, string methodName, Exception ex, IWebProxy proxy, string log, string stacktrace);
        void TrackEvent(string category, string eventName);
        void TrackEvent(string category, string eventName, double secondsToFinish);
        void TrackEvent(string category, string eventName, string customValue);
    }
}
