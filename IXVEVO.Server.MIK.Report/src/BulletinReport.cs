/*
 * Builds a bulletin report from an ordered list of condition statements, saves and reloads those
 * statements, and writes results to CSV. Generate fetches one bulletin list per statement through
 * BulletinHelper. It interleaves the lists with group markers and logical operators in a
 * ListExpression and evaluates it. The outcome stays in the result field, where ResultObject and
 * Export read it, until the criteria change. Setting CriteriaList replaces the statements and
 * drops any earlier result. Load restores statements from a binary file in the report folder.
 */
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.Report.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading.Tasks;
using WPFUserControls.Helper;

namespace IXVEVO.Server.MIK.Report
{
    /// <summary>
    /// Holds the evaluated bulletin list for ResultObject and Export.
    /// </summary>
    [Serializable]
    public class BulletinReportResult {
        private List<BulletinInformation> reportData;

        public List<BulletinInformation> Data
        {
            get
            {
                return reportData;
            }
            set
            {
                reportData = value;
            }
        }
    }

    [Serializable]
    public class BulletinReport : MIKReportImp
    {
        private BulletinReportResult result;
        /// <summary>
        /// Ordered conditions. Each statement after the first carries the operator that joins it to
        /// the statement before it.
        /// </summary>
        private List<BulletinConditionStatement> criteriaList = new List<BulletinConditionStatement>();
        

        public BulletinReport()
            : base()
        {

        }

        public BulletinReport(List<BulletinConditionStatement> criteriaList)
            : base()
        {
            // Copies the given list, so later changes to the caller's list do not alter this
            // report.
            this.criteriaList = new List<BulletinConditionStatement>(criteriaList);
        }

        /// <summary>
        /// Returns null when there are no statements. Otherwise it returns a BulletinReportResult,
        /// which also stays in the result field. Blocks the calling thread until the bulletins for
        /// every statement are fetched.
        /// </summary>
        public override object Generate()
        {
            result = new BulletinReportResult();

            List<BulletinInformation> queryResult = new List<BulletinInformation>();

            if (criteriaList == null || criteriaList.Count == 0)
            {
                return null;
            }

            ListExpression<BulletinInformation> expr = new ListExpression<BulletinInformation>();

            // Each statement but the last adds an optional Start marker, its bulletin list, an
            // optional End marker, then the next statement's operator. The last list is added
            // after the loop with no operator. Example: statements A, B with Or and C with And
            // yield A Or B And C before evaluation.
            for (int i = 0; i < criteriaList.Count - 1; i++)
            {
                BulletinConditionStatement selection = criteriaList[i];
                var task = Task.Run(async () => {
                    var tablesselections = await GetBulletinData(selection);
                    return tablesselections;
                });
                var selections = task.Result.ToList();

                // The operator comes from the following statement, because each statement's
                // operator links it to its predecessor. The first statement's operator is never
                // used here.
                LogicalOperator op = criteriaList[i + 1].LogicalOperator;
                if (criteriaList[i].SelectionGroup == ConditionSelectionGroup.Start)
                {
                    expr.Add(ConditionSelectionGroup.Start);
                }

                expr.Add<List<BulletinInformation>>(selections);

                if (criteriaList[i].SelectionGroup == ConditionSelectionGroup.End)
                {
                    expr.Add(ConditionSelectionGroup.End);
                }

                expr.Add(op);
            }

            var lastTask = Task.Run(async () => {
                var selections = await GetBulletinData(criteriaList[criteriaList.Count - 1]);
                return selections;
            });


            lastTask.Wait();

          
            var lastSel = lastTask.Result.ToList();
            expr.Add<List<BulletinInformation>>(lastSel);
            // ListExpression evaluates the built expression; only the list it returns becomes the
            // report data.
            queryResult = expr.Evaluate2();
         

            result.Data = queryResult.ToList();

  
            return result;
        }
        /// <summary>
        /// Reads &lt;folder&gt;\&lt;name&gt;.hwreport with BinaryFormatter. Copies only the name
        /// and the statements into this instance and clears the collection name. Any exception is
        /// logged and gives false, with no fields of this report changed.
        /// </summary>
        public override bool Load(string sReportName)
        {
            string folderPath = ReportIOUtils.GetReportFolderPath();
            string filePath = string.Format("{0}\\{1}.{2}", folderPath, sReportName, "hwreport");

            try
            {
                Stream openFileStream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite);
                IFormatter formatter = new BinaryFormatter();
                BulletinReport report = (BulletinReport)formatter.Deserialize(openFileStream);
                openFileStream.Dispose();

                this.name = report.name;
                this.collectionName = "";
                this.criteriaList = report.criteriaList;

                return true;
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(ex);
                return false;
            }
        }
        public override object ResultObject
        {
            get
            {
                return result;
            }
        }
        /// <summary>
        /// Returns false when Generate has not produced a result since the last criteria change.
        /// The date and title are wrapped in quotes: the date pattern has a comma after the
        /// weekday, and a title may hold commas, either of which would otherwise split a CSV
        /// column.
        /// </summary>
        public override bool Export(string sFilePath)
        {
            try
            {
                if (result == null)
                {
                    return false;
                }

                StreamWriter sw = new StreamWriter(sFilePath);
                sw.WriteLine("Type, Number of Products, Last Update, Title, Softpaqs");
                foreach (BulletinInformation bulletin in result.Data)
                {
                    sw.WriteLine(string.Format("{0},{1},{2},{3},{4}", bulletin.Types, bulletin.ProductCount, string.Format("\"{0}\"", bulletin.LastUpdateTime.ToString("dddd, dd MMMM yyyy")), string.Format("\"{0}\"", bulletin.Title), bulletin.Softpaqs));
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
        /// The getter returns a new list each time, so adding or removing through it does not touch
        /// the report, though the statements themselves are shared. The setter clears the current
        /// statements and casts each incoming one with as, so a statement of another type is stored
        /// as null. It then discards any earlier result.
        /// </summary>
        public List<IReportConditionStatement> CriteriaList
        {
            get
            {
                List<IReportConditionStatement> result = new List<IReportConditionStatement>();

                foreach (BulletinConditionStatement statement in this.criteriaList)
                {
                    result.Add(statement);
                }

                return result;
            }
            set
            {
                if (this.criteriaList != null)
                {
                    this.criteriaList.Clear();
                }

                foreach (IReportConditionStatement statement in value)
                {
                    BulletinConditionStatement realStatement = statement as BulletinConditionStatement;
                    this.criteriaList.Add(realStatement);
                }

                ClearResult();
            }
        }
        /// <summary>
        /// The first statement reads "Bulletins on ...". Each later one starts a new line prefixed
        /// with its logical operator, matching the order in which Generate joins them.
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

                BulletinConditionStatement statement = criteriaList[0];
                sb.Append(string.Format("Bulletins on {0} {1} \"{2}\"", statement.Platform, statement.Condition.GetDescriptionString(), statement.Text));

                for (int i = 1; i < criteriaList.Count; i++)
                {
                    statement = criteriaList[i];
                    sb.AppendLine();
                    sb.Append(string.Format("{0} Bulletins on {1} {2} \"{3}\"", statement.LogicalOperator, statement.Platform, statement.Condition.GetDescriptionString(), statement.Text));
                }
                
                return sb.ToString();
            }
        }
        /// <summary>
        /// Valid only when every statement has a collection name and a platform; an empty list
        /// counts as valid. A null statement throws inside the loop, is logged as a warning and
        /// makes the report invalid.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                try
                {
                    foreach (BulletinConditionStatement statement in this.criteriaList)
                    {

                        if (string.IsNullOrEmpty(statement.DeviceCollection))
                        {
                            return false;
                        }

                        if (statement.Platform == null)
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
            int count = this.criteriaList.Count;
            for (int i = 0; i < count - 1; i++)
            {
            
            }
        }

        public void ResetName()
        {
            this.name = null;
        }

        #region private methods

        /// <summary>
        /// Logs the statement, then queries bulletins using its platform's baseboard product id and
        /// model name plus the statement's condition and text. The helper hands back an empty or
        /// partial list rather than throwing.
        /// </summary>
        private async Task<List<BulletinInformation>> GetBulletinData(BulletinConditionStatement statement)
        {
            LogService.GetInstance().Info(string.Format("Getting bulletin data for condition {0} {1} {2} ({3}) {4} {5} ",
                statement.LogicalOperator, statement.DeviceCollection, statement.Platform.ModelName, statement.Platform.BaseboardProductId, statement.LogicalOperator , statement.Text));
            List<BulletinInformation> bulletinList = await BulletinHelper.GetBulletinsAsync(statement.Platform.BaseboardProductId, statement.Platform.ModelName, statement.Condition, statement.Text);
            if (bulletinList != null)
            {
                LogService.GetInstance().Info(string.Format("Retrieved {0} records", bulletinList.Count()));
            }
            return bulletinList;
        }

        private bool FilterBulletinData(IXVEVO.ManageabilityData.Interfaces.IAdvisory bulletin, BulletinCondition condition, string filterText)
        {
            if (string.IsNullOrEmpty(filterText))
            {
                return true;
            }

            switch (condition)
            {
                case BulletinCondition.Contain:
                    return bulletin.FullTitle.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0;
                case BulletinCondition.NotContain:
                    return bulletin.FullTitle.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) < 0;
                case BulletinCondition.Equal:
                    return String.Compare(bulletin.FullTitle, filterText, true) == 0;
                case BulletinCondition.NotEqual:
                    return String.Compare(bulletin.FullTitle, filterText, true) != 0;
            }

            return true;
        }

        /// <summary>
        /// With no result, ResultObject returns null and Export returns false until Generate runs
        /// again.
        /// </summary>
        private void ClearResult()
        {
            if (result != null)
            {
                result = null;
            }
        }

        private string StringFromList(List<string> stringList)
        {
            if (stringList == null || stringList.Count == 0)
            {
                return "\" \"";
            }

            StringBuilder sb = new StringBuilder();
            foreach (string str in stringList)
            {
                sb.Append(str);
                sb.Append(" ");
            }

            return sb.ToString();
        }
    
        #endregion
    }
}
