/*
 * A report contract that builds its result as an object, and loads, saves and exports through file
 * paths with bool outcomes, plus a write-only hook that hands a view its report.
 */
using System;

namespace IXVEVO.Server.MIK.Report
{
    internal interface IReportView
    {
        IMIKReport Report { set; }
    }
    public interface IMIKReport
    {
        object Generate();
        object ResultObject { get; }
        /// <param name="sFilePath"></param>
        bool Load(string sFilePath);
        /// <param name="sFilePath"></param>
        bool Save(string sFilePath);
        /// <param name="sFilePath"></param>
        bool Export(string sFilePath);
        string QueryString { get; }
        string Name { get; }

        DateTime LastUpdatedTime { get; }
        bool IsValid { get; }
    }

    
}
