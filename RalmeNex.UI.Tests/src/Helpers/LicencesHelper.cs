namespace RalmeNex.UI.Tests.Helpers
{
    /// <summary>
    /// Licences helper.
    /// </summary>
    public static class LicencesHelper
    {
        /// <summary>
        /// Gets a valid professional licence.
        /// </summary>
        /// <returns>The valid professional licence.</returns>
        public static string GetValidProfessionalLicence() 
        {
            // These methods return fixed licence strings that tests type into the application to
            // cover each licence kind.
            return "<PROFESSIONAL_LICENCE_KEY>";   
        }

        /// <summary>
        /// Gets a valid studio licence.
        /// </summary>
        /// <returns>The valid studio licence.</returns>
        public static string GetValidStudioLicence() 
        {
            return "<STUDIO_LICENCE_KEY>";
        }

        /// <summary>
        /// Gets a valid multibrowser professional licence.
        /// </summary>
        /// <returns>The valid multibrowser professional licence.</returns>
        public static string GetValidMultiBrowserProfessionalLicence()
        {
            return "<MULTIBROWSER_PROFESSIONAL_LICENCE_KEY>";
        }

        /// <summary>
        /// Gets a valid multibrowser standard licence.
        /// </summary>
        /// <returns>The valid multibrowser standard licence.</returns>
        public static string GetValidMultiBrowserStandardLicence()
        {
            return "<MULTIBROWSER_STANDARD_LICENCE_KEY>";
        }

        /// <summary>
        /// Gets the valid offline licence.
        /// </summary>
        /// <returns>The valid offline licence.</returns>
        public static string GetValidOfflineLicence()
        {
            // The offline licence and the trial key return the same string, so tests using either
            // one exercise the same key.
            return "<OFFLINE_TRIAL_LICENCE_KEY>";
        }

        /// <summary>
        /// Gets a valid trial key.
        /// </summary>
        /// <returns>The valid trial key.</returns>
        public static string GetValidTrialKey()
        {
            return "<OFFLINE_TRIAL_LICENCE_KEY>";
        }

        /// <summary>
        /// Gets the expired key.
        /// </summary>
        /// <returns>The expired key.</returns>
        public static string GetExpiredKey() 
        {
            // Expected to be refused as expired; an expired trial has its own key below.
            return "<EXPIRED_LICENCE_KEY>";
        }

        /// <summary>
        /// Gets the expired trial key.
        /// </summary>
        /// <returns>The expired trial key.</returns>
        public static string GetExpiredTrialKey() 
        {
            return "<EXPIRED_TRIAL_LICENCE_KEY>";
        }

        /// <summary>
        /// Gets the manual key.
        /// </summary>
        /// <returns>The manual key.</returns>
        public static string GetManualKey() 
        {
            // Used for the manual entry path, kept apart from the keys above.
            return "<MANUAL_LICENCE_KEY>";
        }

        /// <summary>
        /// Gets the valid server licence.
        /// </summary>
        /// <returns>The valid server key.</returns>
        public static string GetValidServerKey()
        {
            // Server licence; kept apart from the professional and studio keys.
            return "<SERVER_LICENCE_KEY>";
        }
    }
}
