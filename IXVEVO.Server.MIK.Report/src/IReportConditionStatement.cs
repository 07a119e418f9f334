/*
 * Contract for one report filter condition: its shown text, the query it yields, the logical
 * operator joining it, and whether it opens or closes a bracketed group.
 */
using System.Collections.Generic;

namespace IXVEVO.Server.MIK.Report
{
    public interface IReportConditionStatement
    {
        ConditionSelectionGroup SelectionGroup { get; set; }
        bool IsSelected { get; set; }
        LogicalOperator LogicalOperator { get; set; }
        List<LogicalOperator> LogicalOperatorList { get; }
        string Text { get; set; }
        bool ShowLogicalOperator { get; set; }
        string Query { get; }
        bool IsPartOfGroup { get; set; }
    }
}
