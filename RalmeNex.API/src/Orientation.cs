/*
 * Lists three orientations, and the alias members below reuse the Landscape and Portrait values.
 */
using System.IO.Compression;

namespace RalmeNex.API
{
	public enum Orientation
	{
		/// <summary>
		/// Landscape is 0, so a default Orientation value is Landscape.
		/// </summary>
		Landscape, 
		Portrait,
		Automatic,
		LANDSCAPE = Landscape,
		PORTRAIT = Portrait,
		portrait = Portrait
	}
}
