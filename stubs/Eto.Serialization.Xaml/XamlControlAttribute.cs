// Stand-in for Eto.Serialization.Xaml's XamlControlAttribute: a marker on properties that a .xeto fills.
using System;

namespace Eto.Serialization.Xaml
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class XamlControlAttribute : Attribute
	{
	}
}
