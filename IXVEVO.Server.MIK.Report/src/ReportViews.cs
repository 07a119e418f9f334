/*
 * Provides the report pages' criteria editor and their result tables. The editor keeps an
 * observable list of condition rows, makes new empty rows by copying a pattern row, and after
 * every change re-derives each row's operator visibility and group flag. Each result view turns a
 * report's result object into GridView columns and rows. The hardware view builds a fixed set of
 * device columns, adds one column per entry of the result's visibility map, and gives the same
 * column map back to the report.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace IXVEVO.Server.MIK.Report
{
    /// <summary>
    /// The criteria editor of a report page: one row per condition with a select box, its bracket,
    /// the operator joining it to the row before, and the page's four columns (templates and
    /// headers set by the page). Add appends an empty row of the kind the page gave; Remove drops
    /// the selected rows.
    /// </summary>
    public class ReportConditionStatementEditor : UserControl
    {
        private readonly GridView grid = new GridView();
        private readonly ListView list = new ListView();
        /// <summary>
        /// The ConditionStatements setter replaces this field. The button handlers read the field
        /// on each click, so they always act on the list currently shown.
        /// </summary>
        private ObservableCollection<IReportConditionStatement> statements = new ObservableCollection<IReportConditionStatement>();
        /// <summary>
        /// NewBlank is called on this row. It is taken from the first list assigned that holds a
        /// ReportConditionStatement and is then kept. Add, Remove Selected and Reset all need it,
        /// so such a list must be assigned before they are used.
        /// </summary>
        private ReportConditionStatement pattern;
        private PropertyDataTemplates templates;
        private PropertyColumnHeaders headers;

        public ReportConditionStatementEditor()
        {
            list.View = grid;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left };
            buttons.Children.Add(NewButton("Add Condition", (s, e) => { statements.Add(pattern.NewBlank()); MarkRows(); }));
            buttons.Children.Add(NewButton("Remove Selected", (s, e) => RemoveSelected()));
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(list);
            Content = panel;
            // Before the page sets templates and headers, this gives the three fixed columns plus
            // four columns with no header or cell template. Each of the two setters rebuilds every
            // column.
            BuildColumns();
        }

        public List<IReportConditionStatement> ConditionStatements
        {
            get
            {
                // Refreshes the row flags before copying. The caller gets a new list, so adding or
                // removing items in it does not change the editor's rows.
                MarkRows();
                return statements.ToList();
            }
            set
            {
                statements = new ObservableCollection<IReportConditionStatement>(value ?? new List<IReportConditionStatement>());
                // The ?? keeps an earlier pattern, so only the first suitable assignment sets it.
                pattern = pattern ?? statements.OfType<ReportConditionStatement>().FirstOrDefault();
                // The collection is a new object, so the ListView must be bound to it again.
                list.ItemsSource = statements;
                MarkRows();
            }
        }

        public PropertyDataTemplates PropertyTemplates
        {
            set { templates = value; BuildColumns(); }
        }

        public PropertyColumnHeaders PropertyHeaders
        {
            set { headers = value; BuildColumns(); }
        }

        /// <summary>Back to one empty row.</summary>
        public void Reset()
        {
            ConditionStatements = new List<IReportConditionStatement> { pattern.NewBlank() };
        }

        private static Button NewButton(string text, RoutedEventHandler click)
        {
            Button button = new Button { Content = text, Margin = new Thickness(4) };
            button.Click += click;
            return button;
        }

        private void RemoveSelected()
        {
            // ToList takes a snapshot first. Removing items from the ObservableCollection while
            // enumerating it would throw an InvalidOperationException.
            foreach (IReportConditionStatement statement in statements.Where(s => s.IsSelected).ToList())
            {
                statements.Remove(statement);
            }
            // The editor never stays empty. Removing every row leaves one blank row.
            if (statements.Count == 0)
            {
                statements.Add(pattern.NewBlank());
            }
            MarkRows();
        }

        /// <summary>The first row shows no operator; rows from an open bracket to its close are in a group.</summary>
        private void MarkRows()
        {
            // Depth counts open brackets. A row is in a group while depth is above zero. Example
            // with the groups None, Start, None, End, None: depth goes 0, 1, 1, 1 then 0, so rows
            // two to four are grouped.
            int depth = 0;
            for (int i = 0; i < statements.Count; i++)
            {
                IReportConditionStatement statement = statements[i];
                statement.ShowLogicalOperator = i > 0;
                depth += statement.SelectionGroup == ConditionSelectionGroup.Start ? 1 : 0;
                // The flag is set before the End row lowers depth, so the closing row still counts
                // as part of its group.
                statement.IsPartOfGroup = depth > 0;
                // The check on depth means an End with no open Start leaves depth at zero instead
                // of going negative.
                depth -= statement.SelectionGroup == ConditionSelectionGroup.End && depth > 0 ? 1 : 0;
            }
        }

        private void BuildColumns()
        {
            // Clearing first stops repeated calls from stacking columns.
            grid.Columns.Clear();
            grid.Columns.Add(new GridViewColumn { CellTemplate = ReportTemplates.Parse("<DataTemplate><CheckBox IsChecked='{Binding IsSelected, Mode=TwoWay}'/></DataTemplate>") });
            grid.Columns.Add(new GridViewColumn
            {
                Header = "( )",
                CellTemplate = ReportTemplates.Parse(@"<DataTemplate><DataTemplate.Resources><helper:EnumDescriptionConverter x:Key='description'/></DataTemplate.Resources>
                    <ComboBox ItemsSource='{Binding SelectionGroupList}' SelectedItem='{Binding SelectionGroup, Mode=TwoWay}'>
                    <ComboBox.ItemTemplate><DataTemplate><TextBlock Text='{Binding Converter={StaticResource description}}'/></DataTemplate></ComboBox.ItemTemplate></ComboBox></DataTemplate>")
            });
            grid.Columns.Add(new GridViewColumn
            {
                Header = "And/Or",
                CellTemplate = ReportTemplates.Parse(@"<DataTemplate><DataTemplate.Resources><BooleanToVisibilityConverter x:Key='visible'/></DataTemplate.Resources>
                    <ComboBox ItemsSource='{Binding LogicalOperatorList}' SelectedItem='{Binding LogicalOperator, Mode=TwoWay}' Visibility='{Binding ShowLogicalOperator, Converter={StaticResource visible}}'/></DataTemplate>")
            });
            // Both constructors build four-element arrays, so indexes 0 to 3 are valid. Until the
            // page sets them, the cells and headers stay null.
            for (int i = 0; i < 4; i++)
            {
                grid.Columns.Add(new GridViewColumn { Header = headers == null ? null : headers.Headers[i], CellTemplate = templates == null ? null : templates.Templates[i] });
            }
        }
    }

    /// <summary>A report result as a table.</summary>
    public abstract class ReportResultView : UserControl, IReportView
    {
        private readonly GridView grid = new GridView();
        private readonly ListView list = new ListView();

        protected ReportResultView()
        {
            list.View = grid;
            Content = list;
        }

        public abstract IMIKReport Report { set; }

        /// <summary>A column of the property path; a hidden one has no width.</summary>
        protected static GridViewColumn NewColumn(string header, string path, bool visible)
        {
            // The path is resolved against each row item. For example, "DeviceName" reads
            // DeviceInformation.DeviceName.
            GridViewColumn column = new GridViewColumn { Header = header, DisplayMemberBinding = new Binding(path) };
            if (!visible)
            {
                // With zero width the column is hidden but stays in the grid, and it still appears
                // in the map the report keeps.
                column.Width = 0;
            }
            return column;
        }

        protected void Show(IEnumerable<GridViewColumn> columns, IEnumerable rows)
        {
            // Each call replaces all columns and the item source, so a view can be given one
            // report after another.
            grid.Columns.Clear();
            foreach (GridViewColumn column in columns)
            {
                grid.Columns.Add(column);
            }
            list.ItemsSource = rows;
        }
    }

    /// <summary>
    /// The devices of a hardware inventory report: their inventory summary and the criteria's
    /// class properties; the report exports the same columns.
    /// </summary>
    public class HardwareInventoryResultView : ReportResultView
    {
        private static readonly string[] DeviceHeaders = { "Device ID", "Device Name", "Model", "Processor", "Serial Number", "OS Name", "OS Version", "Physical Memory" };
        private static readonly string[] DeviceMembers = { "DeviceId", "DeviceName", "Model", "Processor", "SerialNumber", "OSName", "OSVersion", "PhysicalMemorySize" };
        private HardwareInventoryReportResult result;

        public override IMIKReport Report
        {
            set
            {
                HardwareInventoryReport report = value as HardwareInventoryReport;
                // A null report, or one of another type, leaves the result null. The view then
                // shows only the device columns and no rows.
                result = report == null ? null : report.ResultObject as HardwareInventoryReportResult;
                Dictionary<GridViewColumn, bool> columns = new Dictionary<GridViewColumn, bool>();
                for (int i = 0; i < DeviceHeaders.Length; i++)
                {
                    // The eight device columns are always visible. DeviceHeaders and DeviceMembers
                    // must keep the same length and order.
                    columns.Add(NewColumn(DeviceHeaders[i], DeviceMembers[i], true), true);
                }
                foreach (KeyValuePair<string, bool> column in result == null ? new Dictionary<string, bool>() : result.AdditionalColumnVisibilityMap)
                {
                    // The key is both the header and the string index into AdditionalProperties.
                    // For a key K, the path is AdditionalProperties[K].Value, and the map's value
                    // decides whether the column has width.
                    columns.Add(NewColumn(column.Key, string.Format("AdditionalProperties[{0}].Value", column.Key), column.Value), column.Value);
                }
                Show(columns.Keys, result == null ? null : result.DeviceInfoList);
                if (report != null)
                {
                    // The report keeps the same column objects and visibility flags, so its export
                    // matches the columns shown here.
                    report.SetColumnCacheDictionary(columns);
                }
            }
        }

        /// <summary>The devices shown (none before a report is generated).</summary>
        public DeviceInformationList Data
        {
            // Each call returns a new wrapper, but it holds the result's own list, not a copy.
            get { return new DeviceInformationList { DeviceInfoList = result == null ? new List<DeviceInformation>() : result.DeviceInfoList }; }
        }
    }

    /// <summary>The bulletins of a security bulletin report, in the columns it exports.</summary>
    public class BulletinResultView : ReportResultView
    {
        public override IMIKReport Report
        {
            set
            {
                // Any report is accepted. A result that is not a BulletinReportResult gives the
                // five columns with no rows.
                BulletinReportResult result = value == null ? null : value.ResultObject as BulletinReportResult;
                // The paths are BulletinInformation properties. Types and Softpaqs hold the
                // advisory's values joined with spaces.
                Show(new[] { NewColumn("Type", "Types", true), NewColumn("Number of Products", "ProductCount", true), NewColumn("Last Update", "LastUpdateTime", true),
                    NewColumn("Title", "Title", true), NewColumn("Softpaqs", "Softpaqs", true) }, result == null ? null : result.Data);
            }
        }
    }
}
