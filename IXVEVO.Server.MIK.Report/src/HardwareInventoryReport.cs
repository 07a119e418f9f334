/*
 * Builds a hardware inventory report from an ordered list of condition statements. Generate runs
 * each statement's query against the collection, combines the per-statement device lists in a
 * ListExpression using selection-group markers and each following statement's logical operator,
 * then attaches per-device property values and a column-visibility map. The result is held in
 * memory, exposed as ResultObject and written as CSV by Export, whose header comes from the grid
 * columns passed to SetColumnCacheDictionary. Only name, collection name and criteria survive Save
 * and Load, and replacing the criteria through CriteriaList discards the previous result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IXVEVO.Server.MIK.Logger;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Controls;

namespace IXVEVO.Server.MIK.Report
{
    /// <summary>
    /// Pairs the matched devices with the additional columns; the map's key order is the order of
    /// the extra CSV cells.
    /// </summary>
    public class HardwareInventoryReportResult
    {
        public List<DeviceInformation> DeviceInfoList { get; set; }
        public Dictionary<string, bool> AdditionalColumnVisibilityMap { get; set; }

        /// <summary>A device's exported values in the order of the additional columns, "Not Found" where it has none.</summary>
        public IEnumerable<string> AdditionalValues(DeviceInformation deviceInfo)
        {
            // Each value is wrapped in double quotes, e.g. a value 8 becomes "8" with the quotes
            // included; a missing key or a null value both give "Not Found".
            foreach (var columnName in AdditionalColumnVisibilityMap.Keys)
            {
                HardwareInventoryPropertyValue value;
                string propertyValue = "\"Not Found\"";
                if (deviceInfo.AdditionalProperties.TryGetValue(columnName, out value) && value.Value != null)
                {
                    propertyValue = string.Format("\"{0}\"", value.Value);
                }
                yield return propertyValue;
            }
        }
    }

    [Serializable]
    public class HardwareInventoryReport : MIKReportImp
    {
        /// <summary>
        /// Not serialized and not touched by Load, so a loaded report keeps whatever result this
        /// instance already had.
        /// </summary>
        [NonSerialized]
        private HardwareInventoryReportResult result = null;

        private List<HardwareInventoryConditionStatement> criteriaList = new List<HardwareInventoryConditionStatement>();
        /// <summary>
        /// Export uses only the keys, in enumeration order, to write the header row.
        /// </summary>
        [NonSerialized]
        private Dictionary<GridViewColumn, bool> columnsCacheDictionary = new Dictionary<GridViewColumn, bool>();

        public HardwareInventoryReport()
        {}

        public HardwareInventoryReport(string collectionName, List<HardwareInventoryConditionStatement> criteriaList)
        {
            this.collectionName = collectionName;
            // Copies the list so later changes to the caller's list do not alter the report; the
            // statements themselves are shared.
            this.criteriaList = new List<HardwareInventoryConditionStatement>(criteriaList);
        }

        /// <summary>
        /// Entries are copied into the existing dictionary, so the caller keeps ownership of its
        /// own; the order of dict decides the header order in Export.
        /// </summary>
        public void SetColumnCacheDictionary(Dictionary<GridViewColumn, bool> dict)
        {
            if (this.columnsCacheDictionary != null)
            {
                this.columnsCacheDictionary.Clear();
            }

            foreach (var item in dict)
            {
                this.columnsCacheDictionary.Add(item.Key, item.Value);
            }
        }

        public override object Generate()
        {
            // The old result is replaced before the empty check, so with no criteria Generate
            // returns null while ResultObject yields an empty result whose lists are null.
            result = new HardwareInventoryReportResult();
            List<DeviceInformation> deviceInfoList = new List<DeviceInformation>();
            Dictionary<string, bool> columnVisibilityMap = new Dictionary<string, bool>();
            if (this.criteriaList == null || this.criteriaList.Count == 0)
            {
                return null;
            }

            var mainListExpression = new ListExpression<DeviceInformation>();

            // Builds the expression for all but the last statement: an optional Start marker, the
            // statement's device list, an optional End marker, then the next statement's operator.
            // Example: A (Start), B (Or, End), C (And) gives Start, A, Or, B, End, And, C. The
            // first statement's own operator is never used.
            for (int i = 0; i < this.criteriaList.Count - 1; i++)
            {
                List<DeviceInformation> currentResultList = ReportUtils.GenerateHardwareInventoryReport(this.criteriaList[i].Query, collectionName);
                LogicalOperator nextOperator = this.criteriaList[i + 1].LogicalOperator;

                if (this.criteriaList[i].SelectionGroup == ConditionSelectionGroup.Start)
                {
                    mainListExpression.Add(ConditionSelectionGroup.Start);
                }

                mainListExpression.Add(currentResultList);

                if (this.criteriaList[i].SelectionGroup == ConditionSelectionGroup.End)
                {
                    mainListExpression.Add(ConditionSelectionGroup.End);
                }

                mainListExpression.Add(nextOperator);
            }

            // The last list is appended without checking its selection-group markers, so the
            // expression ends on a list rather than an operator.
            List<DeviceInformation> lastCriteriaResultList = ReportUtils.GenerateHardwareInventoryReport(this.criteriaList[this.criteriaList.Count - 1].Query, collectionName);
            mainListExpression.Add(lastCriteriaResultList);

            // The combined list may hold several entries with the same DeviceId; the steps below
            // handle that.
            deviceInfoList = mainListExpression.Evaluate2();

            // assemble the columns, cleanup the conditions first
            var cleanList = new List<HardwareInventoryConditionStatement>();
            // Removes repeated statements as judged by their Equals, so each class is queried once
            // per device further down.
            foreach (var item in this.criteriaList)
            {
                if (!cleanList.Contains(item))
                {
                    cleanList.Add(item);
                }
            }

            //generate additional column names
            LogService.GetInstance().Info("Retrieving additional columns", "Generate");
            // Every property of every criterion's class becomes a hidden column keyed
            // "Class.Property", e.g. "Memory.Size"; the first insertion fixes a column's position.
            foreach (var item in this.criteriaList)
            {
                foreach (var property in ReportUtils.GetHardwareInventoryProperties(item.ClassName))
                {
                    string columnName = item.ClassName + "." + property.Name;
                    if (!columnVisibilityMap.Keys.Contains(columnName))
                    {
                        columnVisibilityMap.Add(columnName, false);
                    }
                }
            }

            // The key uses the Field's string form; if it matches no existing key, the indexer
            // adds a new visible column at the end.
            foreach (var item in this.criteriaList)
            {
                string columnName = item.ClassName + "." + item.Field;
                columnVisibilityMap[columnName] = true;
            }

            //get the colum value for each device
            List<string> deviceIDList = new List<string>();
            // Distinct device ids in first-seen order.
            foreach (var item in deviceInfoList)
            {
                if (!deviceIDList.Contains(item.DeviceId))
                {
                    deviceIDList.Add(item.DeviceId);
                }
            }

            // For each device and each distinct statement, the i-th row of property values goes to
            // the device's i-th entry in deviceInfoList. Example: a device with two entries and
            // two rows gets row 0 on the first entry and row 1 on the second; with one row, the
            // second entry gets none.
            foreach (var deviceID in deviceIDList)
            {
                foreach (var item in cleanList)
                {
                    string className = ReportUtils.GetHardareInventoryClassName(item.ClassName);

                    List<Dictionary<string, HardwareInventoryProperty>> properties = ReportUtils.GetAllHardwareInventoryPropertyValuesForClass(item, deviceID);
                    int i = 0;

                    foreach (var deviceInfo in deviceInfoList)
                    {
                        if (deviceInfo.DeviceId != deviceID)
                        {
                            continue;
                        }

                        // A device that another criterion (Or) brought in has no rows of this one.
                        if (i >= properties.Count)
                        {
                            break;
                        }

                        var propertyEnumerator = properties[i].GetEnumerator();
                        while (propertyEnumerator.MoveNext())
                        {
                            var currentKeyValuePair = propertyEnumerator.Current;
                            string columnName = currentKeyValuePair.Key;

                            // Dictionary.Add throws ArgumentException when the column is already
                            // set on this entry, e.g. when two statements read the same class; the
                            // first value is kept and the clash is logged.
                            try
                            {
                                deviceInfo.AdditionalProperties.Add(columnName, new HardwareInventoryPropertyValue { Name = currentKeyValuePair.Value.Name, Value = currentKeyValuePair.Value.Value });
                            }
                            catch (ArgumentException aex)
                            {
                                LogService.GetInstance().Error(aex);
                            }
                        }
                        // Advances only on entries of the current device, keeping rows and entries
                        // aligned.
                        i++;
                    }
                }
            }

            result.AdditionalColumnVisibilityMap = ProcessColumnVisibilityMap(columnVisibilityMap);
            result.DeviceInfoList = deviceInfoList;

            return result;
        }

        /// <summary>
        /// When the first key's class prefix is "HPEC", every column is made visible except
        /// HPEC.Easy_Clean_Report_Data_ID, which is set hidden and added if absent; any other map
        /// is returned unchanged. Errors are logged and the input map is returned.
        /// </summary>
        private Dictionary<string, bool> ProcessColumnVisibilityMap(Dictionary<string, bool> columnVisibilityMap)
        {
            int size = columnVisibilityMap.Count;
            if (size <= 0)
            {
                return columnVisibilityMap;
            }

            try
            {
                if (columnVisibilityMap.Keys.ElementAt(0).Split('.')[0] == "HPEC")
                {
                    Dictionary<string, bool> newMap = new Dictionary<string, bool>();
                    for (int i = 0; i < size; i++)
                    {
                        newMap.Add(columnVisibilityMap.Keys.ElementAt(i), true);
                    }

                    newMap["HPEC.Easy_Clean_Report_Data_ID"] = false; //Hide ID column.

                    return newMap;
                }
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(ex);
            }

            return columnVisibilityMap;
        }

        /// <summary>
        /// Reads "&lt;name&gt;.hwreport" from the report folder and copies only name, collection
        /// name and criteria into this instance; lastUpdatedTime and the result stay as they were.
        /// A missing file or a stream holding another type is logged and returns false.
        /// </summary>
        public override bool Load(string sReportName)
        {
            string ReportFolderPath = ReportIOUtils.GetReportFolderPath();

            string sFilePath = $"{ReportFolderPath}\\{sReportName}.hwreport";
            try
            {
                Stream stream = new FileStream(sFilePath, System.IO.FileMode.Open, FileAccess.ReadWrite);
                BinaryFormatter formatter = new BinaryFormatter();

                HardwareInventoryReport report = (HardwareInventoryReport)formatter.Deserialize(stream);
                stream.Dispose();
                this.name = report.name;
                this.collectionName = report.collectionName;
                this.criteriaList = report.criteriaList;

                return true;
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(ex);
                return false;
            }
        }

        public override object ResultObject { get { return this.result;} }



        /// <summary>
        /// Writes one header line from the cached columns, then per device eight unquoted fixed
        /// fields followed by the quoted additional values, each cell ending in a comma. Headers
        /// and cells line up only if the cached columns are the eight fixed ones followed by the
        /// additional columns in map order.
        /// </summary>
        public override bool Export(string sFilePath)
        {
            try
            {
                if (this.result == null)
                {
                    return false;
                }

                StreamWriter sw = new StreamWriter(sFilePath);
                foreach (var column in this.columnsCacheDictionary.Keys)
                {
                    // A plain string header is written as is; otherwise it is treated as a
                    // GridViewColumnHeader and its TextBlock text or raw Content is written.
                    if (column.Header.GetType() == typeof(string)) //not expander
                    {
                        sw.Write(column.Header);
                    } else
                    {
                        GridViewColumnHeader header = column.Header as GridViewColumnHeader;
                        if (header.Content.GetType() == typeof(TextBlock)) //not expander
                        {
                            sw.Write(((TextBlock)header.Content)?.Text);
                        } else
                        {
                            sw.Write(header.Content);
                        }
                    }
                    sw.Write(",");
                }

                sw.WriteLine();

                foreach(var deviceInfo in this.result.DeviceInfoList)
                {
                    sw.Write(string.Format("{0},{1},{2},{3},{4},{5},{6},{7},", deviceInfo.DeviceId, deviceInfo.DeviceName, deviceInfo.Model, deviceInfo.Processor, deviceInfo.SerialNumber, deviceInfo.OSName, deviceInfo.OSVersion, deviceInfo.PhysicalMemorySize));
                    foreach(var propertyValue in this.result.AdditionalValues(deviceInfo))
                    {
                        sw.Write(propertyValue);
                        sw.Write(",");
                    }
                    sw.WriteLine();
                }

                sw.Flush();
                sw.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(ex);
                return false;
            }
        }

        /// <summary>
        /// The getter returns a new list on every call, so adding to it does not change the report.
        /// </summary>
        public List<IReportConditionStatement> CriteriaList
        {
            get
            {
                List<IReportConditionStatement> array = new List<IReportConditionStatement>();

                foreach (var item in this.criteriaList)
                {
                    array.Add(item);
                }

                return array;
            }
            set
            {
                if (this.criteriaList != null)
                {
                    this.criteriaList.Clear();
                }

                foreach (var item in value)
                {
                    // Items of any other type become null entries, which make IsValid return false
                    // when it reads their ClassName.
                    var reportItem = item as HardwareInventoryConditionStatement;
                    this.criteriaList.Add(reportItem);
                }

                // Any earlier result is emptied so it cannot be exported against the new criteria.
                ClearResult();
            }
        }

        /// <summary>
        /// One statement per line, e.g. "Memory.Size &gt; 4" then "And Disk.Model = X"; the first
        /// statement's operator is left out.
        /// </summary>
        public override string QueryString
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (this.criteriaList.Count == 0)
                {
                    return "";
                }

                var firstItem = this.criteriaList[0];
                sb.Append(string.Format("{0}.{1} {2} {3}",firstItem.ClassName,firstItem.Field.Name, firstItem.Condition, firstItem.Text));
                for (int i = 1; i < this.criteriaList.Count; i++)
                {
                    var item = this.criteriaList[i];
                    sb.AppendLine();
                    sb.Append(string.Format("{0} {1}.{2} {3} {4}", item.LogicalOperator, item.ClassName, item.Field.Name, item.Condition, item.Text));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// An empty list is valid; any exception, such as from a null entry, is logged as a warning
        /// and makes the report invalid.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                try
                {
                    foreach (var item in this.criteriaList)
                    {
                        if (String.IsNullOrEmpty(item.ClassName))
                        {
                            return false;
                        }

                        if (item.Field == null)
                        {
                            return false;
                        }

                        if (String.IsNullOrEmpty(item.Field.Name))
                        {
                            return false;
                        }
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    LogService.GetInstance().Warn(ex);
                    return false;
                }
            }
        }

        public void ResolveSelectionGroup()
        {
            int itemCount = this.criteriaList.Count;
            for (int i = 0; i < itemCount - 1; i++)
            {
            }
        }

        /// <summary>
        /// Name stays null until the next Save sets it.
        /// </summary>
        public void ResetName()
        {
            this.name = null;
        }

        #region Private Helpers

        /// <summary>
        /// Clears the lists inside the result object as well, so code still holding an earlier
        /// ResultObject sees them empty.
        /// </summary>
        private void ClearResult()
        {
            if (result != null)
            {
                result.AdditionalColumnVisibilityMap?.Clear();
                result.DeviceInfoList?.Clear();
                this.result = null;
            }
        }

        #endregion
    }
}
