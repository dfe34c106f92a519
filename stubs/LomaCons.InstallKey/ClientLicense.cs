// Stand-in for the LomaCons.InstallKey licence client (not served on NuGet). It always refuses: no key is
// accepted, nothing is stored as valid and no server is contacted.
using System;
using System.Net;

namespace LomaCons.InstallKey.Common
{
    public class NotLicensedException : Exception
    {
        public NotLicensedException(string message) : base(message)
        {
        }
    }
}

namespace LomaCons.InstallKey.ClientSide
{
    public class ClientLicense
    {
        private const string Refusal = "No licence server is available; the key was not accepted.";

        /// <summary>The installed key; there never is one.</summary>
        public string InstallKey
        {
            get { return string.Empty; }
        }

        public bool IsLicensed
        {
            get { return false; }
        }

        public bool ValidateAgainstServer(string installKey, IWebProxy proxy, out string serverResponse)
        {
            serverResponse = Refusal;
            return false;
        }

        /// <summary>Returns the surety for a key without validating it; no key yields one.</summary>
        public string PrivateGetUnvalidatedSurety(string installKey)
        {
            return null;
        }

        /// <summary>Stores a surety locally; an unvalidated surety is never stored.</summary>
        public void PersistLocalSurety(string surety)
        {
        }
    }
}
