/*
 * Exception type that VirtualBoxSDK catches to detect failed web service calls, such as a refused
 * machine lock.
 */
using System;

namespace RalmeNex.VirtualBox
{
    public class VirtualBoxException : Exception
    {
        public VirtualBoxException(string message) : base(message)
        { }

        public VirtualBoxException(string message, Exception innerException) : base(message, innerException) { }
    }

}
