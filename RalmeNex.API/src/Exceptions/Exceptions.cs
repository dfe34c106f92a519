/*
 * Declares six exception types that differ only by type, and each passes its message straight to
 * Exception. Callers can tell failures apart by catching the specific type: an unavailable virtual
 * machine, or a browser that is missing, downloading, already running or not running.
 */
using System;

namespace RalmeNex.API.Exceptions
{
	[Serializable]
	public class VirtualMachineNotAvailableException : Exception
	{
		public VirtualMachineNotAvailableException(string message) : base(message)
		{

		}
	}

	[Serializable]
	public class BrowserDownloadingException : Exception
	{
		public BrowserDownloadingException(string message) : base(message)
		{

		}
	}

	[Serializable]
	public class BrowserAlreadyRunningException : Exception
	{
		public BrowserAlreadyRunningException(string message) : base(message)
		{

		}
	}

	/// <summary>
	/// RalmeNexAPIException is not a base class for the other five, so catching only this type will
	/// not catch them.
	/// </summary>
	[Serializable]
	public class RalmeNexAPIException : Exception
	{
		public RalmeNexAPIException(string message) : base(message)
		{

		}
	}

	[Serializable]
	public class BrowserNotFoundException : Exception
	{
		public BrowserNotFoundException(string message) : base(message)
		{

		}
	}

	[Serializable]
	public class BrowserNotRunningException : Exception
	{
		public BrowserNotRunningException(string message) : base(message)
		{

		}
	}
}
