/*
 * Event data mapping each resource to a list of problems; the constructor keeps the given
 * dictionary reference rather than a copy.
 */
using RalmeNex.Reporting.Data.Elements;
using System;
using System.Collections.Generic;

namespace RalmeNex.Reporting
{
    public class ReportUpdatedEventArgs : EventArgs
    {
        public IDictionary<Resource, List<Problem>> ProblemList { get; private set; }

        public ReportUpdatedEventArgs(IDictionary<Resource, List<Problem>> problemList)
        {
            ProblemList = problemList;   
        }
    }
}
