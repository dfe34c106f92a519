namespace RalmeNex.VirtualBox
{
    /// <summary>
    /// One medium attachment of a machine as read from IMachine_getMediumAttachments.
    /// </summary>
    public class Attachment
    {
        public string Medium { get; set; }
        public string Type { get; set; }
    }
}
