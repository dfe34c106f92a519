/*
 * Contract for loading an HtmlDocument from a Uri or HTML text.
 */
using System;
using HtmlAgilityPack;

namespace RalmeNex.Reporting.Shared
{
    public interface IHtmlAgilityHelper
    {
        HtmlDocument LoadDocument(Uri uri);
        HtmlDocument LoadHTML(string html);
    }
}
