namespace IXVEVO.Server.MIK.UIWizardTemplate.SureClick.Properties
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("IXVEVO.Server.MIK.UIWizardTemplate.SureClick.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string activateSureClick
        {
            get
            {
                return ResourceManager.GetString("activateSureClick", resourceCulture);
            }
        }

        public static string AddButton
        {
            get
            {
                return ResourceManager.GetString("AddButton", resourceCulture);
            }
        }

        public static string AddTSites
        {
            get
            {
                return ResourceManager.GetString("AddTSites", resourceCulture);
            }
        }

        public static string chkBox_Disabled
        {
            get
            {
                return ResourceManager.GetString("chkBox_Disabled", resourceCulture);
            }
        }

        public static string chkBox_Enabled
        {
            get
            {
                return ResourceManager.GetString("chkBox_Enabled", resourceCulture);
            }
        }

        public static string errorStr1
        {
            get
            {
                return ResourceManager.GetString("errorStr1", resourceCulture);
            }
        }

        public static string errorStr2
        {
            get
            {
                return ResourceManager.GetString("errorStr2", resourceCulture);
            }
        }

        public static string errorStr3
        {
            get
            {
                return ResourceManager.GetString("errorStr3", resourceCulture);
            }
        }

        public static string errorStr4
        {
            get
            {
                return ResourceManager.GetString("errorStr4", resourceCulture);
            }
        }

        public static string ForceEnablement
        {
            get
            {
                return ResourceManager.GetString("ForceEnablement", resourceCulture);
            }
        }

        public static string PluginInfo
        {
            get
            {
                return ResourceManager.GetString("PluginInfo", resourceCulture);
            }
        }

        public static string PluginTitle
        {
            get
            {
                return ResourceManager.GetString("PluginTitle", resourceCulture);
            }
        }

        public static string PreventLocalUser
        {
            get
            {
                return ResourceManager.GetString("PreventLocalUser", resourceCulture);
            }
        }

        public static string TrustedSites
        {
            get
            {
                return ResourceManager.GetString("TrustedSites", resourceCulture);
            }
        }

        public static string TrustedSitesInfo
        {
            get
            {
                return ResourceManager.GetString("TrustedSitesInfo", resourceCulture);
            }
        }
    }
}
