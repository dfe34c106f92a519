namespace RalmeNex.Views
{
    /// <summary>
    /// View for the Hub- and Node-configurations
    /// </summary>
    public interface ISeleniumConfigurationView : IView
    {
        /// <summary>
        /// Shows a modal dialog, which allows configuration of the <see cref="Devices.Models.GridTwoSettings"/>.
        /// </summary>
        /// <param name="isHub">Display configuration for Hub or Node</param>
        /// <returns>true, if updated was victorious, aka Ok was pressed</returns>
        bool ShowModal(bool isHub);

        /// <summary>
        /// Host value; the fields below edit the hub or node settings shown by ShowModal.
        /// </summary>
        string HostValue { get; set; }
        
        /// <summary>
        /// Port the hub or node listens on.
        /// </summary>
        int PortValue { get; set; }
        
        int BrowserTimeoutValue { get; set; }
        
        /// <summary>
        /// Cleanup cycle value of the grid.
        /// </summary>
        int CleanUPCycleValue { get; set; }
        
        string LogValue { get; set; }
        
        /// <summary>
        /// Session and instance limits for the node.
        /// </summary>
        int MaxSessionsValue { get; set; }
        
        int NewSessionTimeoutValue { get; set; }
        
        int SessionTimeoutValue { get; set; }
        
        int MaxInstancesValue { get; set; }
    }
}
