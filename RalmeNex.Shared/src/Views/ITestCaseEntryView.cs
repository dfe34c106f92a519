/*
 * List entry that holds one TestCase and raises events, without data, to edit, delete, run or show
 * details of it.
 */
using RalmeNex.Shared.Models;
using System;


namespace RalmeNex.Views
{
    public interface ITestCaseEntryView : IView
    {
        TestCase TestCase { get; set; }

        event EventHandler EditRequested;
        event EventHandler DeleteRequested;
        event EventHandler RunRequested;
        event EventHandler DetailsRequested;
    }
}
