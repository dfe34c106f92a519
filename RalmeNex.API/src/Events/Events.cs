/*
 * Defines the event payloads for browser notifications. Each payload carries a BrowserID and a
 * CallingType to identify its source. On top of that, each adds one of the following: layout data,
 * a status with an error code and message, progress in percent and megabytes, or raw screenshot
 * bytes.
 */
using System;

using RalmeNex.Models;
using RalmeNex.Enums;

namespace RalmeNex.API.Events
{
	public class LayoutEventDataArgs : EventArgs
	{
		public int BrowserID { get; set; }
		public string CallingType { get; set; }
		public LayoutData LayoutData { get; set; }
	}

	public class StatusChangedEventArgs : EventArgs
	{
		public int BrowserID { get; set; }
		public string CallingType { get; set; }
		public BrowserStatus Status { get; set; }
		public ErrorCode Error { get; set; }
		public string ErrorMessage { get; set; }
	}

	public class ProgressChangedEventArgs : EventArgs
	{
		public int BrowserID { get; set; }
		public string CallingType { get; set; }
		/// <summary>
		/// Percent is stored separately from CurrentMB and TotalMB, and nothing here derives one
		/// from the others or bounds its range.
		/// </summary>
		public int Percent { get; set; }
		public int CurrentMB { get; set; }
		public int TotalMB { get; set; }
		public BrowserStatus Status { get; set; }
	}

	public class ScreenshotCompletedEventArgs : EventArgs
	{
		public int BrowserID { get; set; }
		public string CallingType { get; set; }
		public byte[] Screenshot { get; set; }
	}
}
