/*
 * Shows, for one source setting, a grid with a row per cascade target and a column per source
 * value; each cell holds the value that target takes when the source has that value. Assigning
 * CascadeSource triggers PopulateListView, which asks CascadeHelper for the target names, their
 * labels and each target value, fills cascadeList, and builds the GridView columns by index. Row
 * data and column bindings share one rule: the i-th entry of CascadeInfo.Values belongs to the
 * i-th value of the source definition.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using com.hp.dfm.biosalias;
using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.BCU.UI
{
    /// <summary>
    /// One grid row. Target is the target's display label rather than its name, and Values is
    /// positional, aligned with the source definition's values.
    /// </summary>
    class CascadeInfo
    {
        public string Target { get; set; }
        public List<string> Values { get; set; }
    }

    /// <summary>
    /// Interaction logic for CascadeTable.xaml
    /// </summary>
    public partial class CascadeTable : System.Windows.Controls.UserControl
    {
        #region MEMBER VARIABLES

        private AliasSetting.SettingDefinition cascadeSource;
        private List<CascadeInfo> cascadeList = new List<CascadeInfo>();
        #endregion

        #region PROPERTIES

        /// <summary>
        /// Write-only. The table is built at the moment of assignment, so it relies on the
        /// constructor's InitializeComponent having already created the list view.
        /// </summary>
        public AliasSetting.SettingDefinition CascadeSource
        {
            set 
            {
                cascadeSource = value;
                PopulateListView(cascadeSource);
            }
        }

        #endregion

        #region CONSTRUCTORS
        public CascadeTable()
        {
            InitializeComponent();
        }

        #endregion
       
        #region METHODS

        private void PopulateListView(AliasSetting.SettingDefinition settingDef)
        {
            try
            {
                var cascFrom = CascadeHelper.GetCascadeSettingList(settingDef);
                foreach (string setting in cascFrom)
                {
                    var cascadeInfo = new CascadeInfo
                    {
                        Target = CascadeHelper.GetSettingLabelString(setting),
                        
                    };
                    cascadeInfo.Values = new List<string>();
                    if (settingDef.Values != null)
                    {
                        foreach (SettingValue value in settingDef.Values)
                        {

                            // An empty string comes back when this source value does not cascade
                            // to the target; it still fills its slot, so indexes stay aligned with
                            // the columns.
                            string cascadeValue = CascadeHelper.GetCascadeTargetValueForSourceValue(settingDef,
                                                                                                    setting, value);

                            cascadeInfo.Values.Add(cascadeValue);
                        }
                    }
                    cascadeList.Add(cascadeInfo);
                }

                var gridView = new GridView();
                cascadeInformationListview.View = gridView;

                gridView.Columns.Add(new GridViewColumn
                {
                    Header = "Cascade Target",
                    DisplayMemberBinding = new Binding("Target")
                });
                // Number of columns with label as "value" is equal to the number of values in a setting
                // so we iterate over here accordingly
                if (settingDef.Values != null)
                {
                    int count = 0;
                    foreach (SettingValue value in settingDef.Values)
                    {
                        // Paths such as Values[0] and Values[1] bind each column to the matching
                        // slot of every row. For example, a setting with two values gives three
                        // columns: Cascade Target plus one per value.
                        var binding = new System.Windows.Data.Binding("Values[" + count.ToString() + "]");
                        // A value with no label gets the header Regular Expression.
                        string header = "";
                        if (value.Label != null)
                            header = value.Label;
                        else
                            header = "Regular Expression";
                        gridView.Columns.Add(
                                        new GridViewColumn
                                        {
                                            Header = header,
                                            DisplayMemberBinding = binding
                                        });
                        count++;
                    }
                }
                else
                    gridView.Columns.Add(
                     new GridViewColumn
                     {
                         Header = "Regular expression",
                     });
                
                // finally add the item source to the listView
                cascadeInformationListview.ItemsSource = cascadeList;

            }
            catch (Exception e)
            {
                LogService.GetInstance().Error("Exception caught while populating the ListView in the CascadeTable.", e);
            }

        }
        #endregion

    }
}
