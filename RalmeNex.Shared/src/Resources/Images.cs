namespace RalmeNex.Resources
{
    /// <summary>
    /// Marks the assembly that embeds the images, named RalmeNex.Resources.Resources.&lt;name&gt;.png.
    /// </summary>
    public static class Images
    {
    }
}
