using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IXVEVO.Server.MIK.Report
{
    /// <summary>
    /// A criterion row of the condition editor: the bracket it opens or closes, the operator that
    /// joins it to the row before, and its value text. The lists the editor offers are read from the
    /// server when asked, so they are not saved with a report.
    /// </summary>
    [Serializable]
    public abstract class ReportConditionStatement : IReportConditionStatement, INotifyPropertyChanged
    {
        private bool showLogicalOperator;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected ReportConditionStatement(ConditionSelectionGroup selectionGroup, LogicalOperator logicalOperator, string text, bool isSelected)
        {
            SelectionGroup = selectionGroup;
            LogicalOperator = logicalOperator;
            Text = text;
            IsSelected = isSelected;
        }

        public ConditionSelectionGroup SelectionGroup { get; set; }
        public bool IsSelected { get; set; }
        public LogicalOperator LogicalOperator { get; set; }
        public List<LogicalOperator> LogicalOperatorList => new List<LogicalOperator> { LogicalOperator.And, LogicalOperator.Or };
        public List<ConditionSelectionGroup> SelectionGroupList => Enum.GetValues(typeof(ConditionSelectionGroup)).Cast<ConditionSelectionGroup>().ToList();
        public string Text { get; set; }
        public bool IsPartOfGroup { get; set; }
        public abstract string Query { get; }

        /// <summary>The first row has no operator to show.</summary>
        public bool ShowLogicalOperator
        {
            get { return showLogicalOperator; }
            set { showLogicalOperator = value; OnPropertyChanged(nameof(ShowLogicalOperator)); }
        }

        /// <summary>A new empty row of the same kind.</summary>
        public abstract ReportConditionStatement NewBlank();

        /// <summary>Sets a choice another list depends on: a new value empties the dependent choice and renews its list.</summary>
        protected void Choose(ref string choice, string value, Action clearDependent, string dependent, string dependentList)
        {
            if (choice != value)
            {
                choice = value;
                clearDependent();
                OnPropertyChanged(dependent);
                OnPropertyChanged(dependentList);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A hardware inventory criterion: a class (its inventory group name), one of its properties,
    /// a comparison and a value. Query is the WQL that selects the class's rows that meet it.
    /// </summary>
    [Serializable]
    public class HardwareInventoryConditionStatement : ReportConditionStatement
    {
        private string className;

        public HardwareInventoryConditionStatement(ConditionSelectionGroup selectionGroup, LogicalOperator logicalOperator, string className, HardwareInventoryProperty field,
            HardwareInventoryCondition condition, string text, bool isSelected)
            : base(selectionGroup, logicalOperator, text, isSelected)
        {
            this.className = className;
            Field = field;
            Condition = condition;
        }

        /// <summary>A new class empties the field and renews the field list.</summary>
        public string ClassName
        {
            get { return className; }
            set { Choose(ref className, value, () => Field = null, nameof(Field), nameof(FieldList)); }
        }

        public HardwareInventoryProperty Field { get; set; }
        public HardwareInventoryCondition Condition { get; set; }
        public List<string> ClassNameList => ReportUtils.GetHardwareInventoryClasses();
        public List<HardwareInventoryProperty> FieldList => string.IsNullOrEmpty(className) ? new List<HardwareInventoryProperty>() : ReportUtils.GetHardwareInventoryProperties(className);
        public List<HardwareInventoryCondition> ConditionList => Enum.GetValues(typeof(HardwareInventoryCondition)).Cast<HardwareInventoryCondition>().ToList();

        public override string Query
        {
            get
            {
                string field = Field == null ? "" : Field.Name;
                string value = ReportUtils.EscapeWqlString(Text ?? "");
                string where;
                switch (Condition)
                {
                    case HardwareInventoryCondition.NotEqual:
                        where = string.Format("{0} != '{1}'", field, value);
                        break;
                    case HardwareInventoryCondition.Contain:
                        where = string.Format("{0} LIKE '%{1}%'", field, value);
                        break;
                    case HardwareInventoryCondition.NotContain:
                        where = string.Format("NOT ({0} LIKE '%{1}%')", field, value);
                        break;
                    default:
                        where = string.Format("{0} = '{1}'", field, value);
                        break;
                }
                return string.Format("SELECT * FROM {0} WHERE {1}", ReportUtils.GetHardareInventoryClassName(className), where);
            }
        }

        public override ReportConditionStatement NewBlank()
        {
            return new HardwareInventoryConditionStatement(ConditionSelectionGroup.None, LogicalOperator.And, "", null, HardwareInventoryCondition.Equal, "", false);
        }
    }

    /// <summary>
    /// A security bulletin criterion: a collection, one of its platforms, and a comparison with
    /// the bulletin title.
    /// </summary>
    [Serializable]
    public class BulletinConditionStatement : ReportConditionStatement
    {
        private string deviceCollection;

        public BulletinConditionStatement(ConditionSelectionGroup selectionGroup, LogicalOperator logicalOperator, string deviceCollection, ComputerProduct platform,
            BulletinCondition condition, string text, bool isSelected)
            : base(selectionGroup, logicalOperator, text, isSelected)
        {
            this.deviceCollection = deviceCollection;
            Platform = platform;
            Condition = condition;
        }

        /// <summary>A new collection empties the platform and renews the platform list.</summary>
        public string DeviceCollection
        {
            get { return deviceCollection; }
            set { Choose(ref deviceCollection, value, () => Platform = null, nameof(Platform), nameof(PlatformList)); }
        }

        public ComputerProduct Platform { get; set; }
        public BulletinCondition Condition { get; set; }
        public List<string> CollectionList => ReportUtils.GetAllCollectionNames();
        public List<ComputerProduct> PlatformList => string.IsNullOrEmpty(deviceCollection) ? new List<ComputerProduct>() : ReportUtils.GetComputerProductsFromDeviceCollection(deviceCollection);
        public List<BulletinCondition> ConditionList => Enum.GetValues(typeof(BulletinCondition)).Cast<BulletinCondition>().ToList();

        /// <summary>What the advisory service is asked: the platform and the title comparison.</summary>
        public override string Query => string.Format("{0} {1} '{2}'", Platform, Condition, Text);

        public override ReportConditionStatement NewBlank()
        {
            return new BulletinConditionStatement(ConditionSelectionGroup.None, LogicalOperator.And, "", null, BulletinCondition.Contain, "", false);
        }
    }
}
