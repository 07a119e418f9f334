/*
 * Turns a feature type into a plugin wizard UI instance. Most feature types map to a plugin
 * assembly file and a full type name, which are then loaded and constructed by reflection from the
 * application base directory. The BiosPassword type is built directly, and any feature type
 * without a case yields null. Loading or construction failures are logged and reported to the
 * caller as null. A missing manifest during a ClientSecurity policy edit is reported as a thrown
 * exception instead.
 */
namespace IXVEVO.Server.MIK.UI.Templates.PluginFactory
{
    using IXVEVO.Server.MIK.Logger;
    using IXVEVO.Server.MIK.SDKCore;
    using IXVEVO.Server.MIK.UI.Templates.Interfaces;
    using System;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Class that can be used to get a UI Instance
    /// </summary>
    public class PluginUIFactory
    {
        /// <summary>
        /// Manifest file in the application base directory. Only the ClientSecurity case reads it,
        /// and only when a policy is being edited. Because the field is public and static, it can
        /// be pointed elsewhere before a call.
        /// </summary>
        public static string HEPManifestPath = AppDomain.CurrentDomain.BaseDirectory + @"HEPManifest.xml";
    /// <summary>
    /// Create a Plugin UI instance from its feature type 
    /// </summary>
    /// <param name="featureType">featureType type as defined in MIKCore</param>
    /// <returns>Newly created IPluginWizardUI</returns>
    public static IPluginWizardUI CreatePluginUI2(FeatureType featureType, MIKCore mikCore, bool isEditPolicy)
    {
        // Logs the inputs first, so every call is recorded, including calls that later return null
        // or throw.
        LogService.GetInstance().Info(string.Format("{0}:FeatureType = {1} Edit Policy = {2}",
              MethodBase.GetCurrentMethod().Name, featureType, isEditPolicy));

        string assemblyName = "";
        string typeName = "";
        // Defaults select a parameterless constructor called with no arguments. Only a case that
        // needs constructor arguments replaces both values, and the two arrays must stay matched
        // in length and order.
        Type[] types = Type.EmptyTypes;
        object[] parameters = new object[] { };

        switch (featureType)
        {
            case FeatureType.BCU:
                {
                    assemblyName = "IXVEVO.Server.MIK.UIWizardTemplate.BCU.dll";
                    typeName = "IXVEVO.Server.MIK.UIWizardTemplate.BCU.BIOSConfigurationUI";
                }
                break;
            case FeatureType.ClientSecurity:
                {
                    assemblyName = "IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.dll";
                    typeName = "IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.ClientSecurityUI3";
                    // This check runs before the try block, so the exception reaches the caller
                    // instead of becoming a null return. With isEditPolicy false, a missing
                    // manifest is not checked.
                    if (isEditPolicy && false == File.Exists(HEPManifestPath))
                    {
                        throw new Exception("Unable to initialze plugin. HP Sure Run Missing Manifest File.");
                    }

                    // ClientSecurity is the only reflected plugin built with a constructor that
                    // takes MIKCore; the other cases ignore mikCore.
                    types = new Type[] { typeof(MIKCore) };
                    parameters = new object[] { mikCore };
                }
                break;
            case FeatureType.SureView:
                {
                    assemblyName = "IXVEVO.Server.MIK.UIWizardTemplate.SureView.dll";
                    typeName = "IXVEVO.Server.MIK.UIWizardTemplate.SureView.SureView2";
                }
                break;
            case FeatureType.SureClick:
                {
                    assemblyName = "IXVEVO.Server.MIK.UIWizardTemplate.SureClick.dll";
                    typeName = "IXVEVO.Server.MIK.UIWizardTemplate.SureClick.SureClick";
                }
                break;
            case FeatureType.Velocity:
                {
                    assemblyName = "IXVEVO.Server.MIK.UIWizardTemplate.Velocity.dll";
                    typeName = "IXVEVO.Server.MIK.UIWizardTemplate.Velocity.VelocityUI2";
                }
                break;
            case FeatureType.SureStart:
                {
                    assemblyName = "IXVEVO.Server.MIK.UIWizardTemplate.SureStart.dll";
                    typeName = "IXVEVO.Server.MIK.UIWizardTemplate.SureStart.SureStartUI3";
                }
                break;
            case FeatureType.WorkWise:
                {
                    assemblyName = "IXVEVO.Server.MIK.UIWizardTemplate.WorkWise.dll";
                    typeName = "IXVEVO.Server.MIK.UIWizardTemplate.WorkWise.WorkWiseUI2";
                }
                break;
            case FeatureType.PhoneWise:
                {
                    assemblyName = "IXVEVO.Server.MIK.UIWizardTemplate.PhoneWise.dll";
                    typeName = "IXVEVO.Server.MIK.UIWizardTemplate.PhoneWise.PhoneWiseUI";
                }
                break;
            case FeatureType.TPMFW:
                {
                    assemblyName = "IXVEVO.Server.MIK.UIWizardTemplate.TPMFirmwareUpgrade.dll";
                    typeName = "IXVEVO.Server.MIK.UIWizardTemplate.TPMFirmwareUpgrade.TPMUI2";
                }
                break;
            case FeatureType.DeviceGuard:
                {
                    assemblyName = "IXVEVO.Server.MIK.UIWizardTemplate.DeviceGuard.dll";
                    typeName = "IXVEVO.Server.MIK.UIWizardTemplate.DeviceGuard.DeviceGuard2";
                }
                break;
            case FeatureType.ConferencingKeyboard:
                {
                    assemblyName = "IXVEVO.Server.MIK.UIWizardTemplate.ConferencingKeyboard.dll";
                    typeName = "IXVEVO.Server.MIK.UIWizardTemplate.ConferencingKeyboard.ConferencingKeyboard";
                }
                break;
            case FeatureType.BiosPassword:
                {
                    // Built with a direct constructor call rather than by reflection, and returned
                    // straight away, so the load and cast steps below are skipped.
                    return new UIWizardTemplate.BiosPasswordPlugin.BiosPasswordPluginUIClass(mikCore, isEditPolicy);
                }
            case FeatureType.PowerManagement:
                {
                    assemblyName = "IXVEVO.Server.MIK.UIWizardTemplate.PowerManagement.dll";
                    typeName = "IXVEVO.Server.MIK.UIWizardTemplate.PowerManagement.PowerManagementUI2";
                }
                break;
            case FeatureType.Audio:
                {
                    assemblyName = "IXVEVO.Server.MIK.UIWizardTemplate.Audio.dll";
                    typeName = "IXVEVO.Server.MIK.UIWizardTemplate.Audio.AudioUI2";
                }
                break;
            case FeatureType.GALRIREX:
                {
                    assemblyName = "IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX.dll";
                    typeName = "IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX.HPImageAssistant";
                }
                break;
            case FeatureType.SureShield:
            {
                assemblyName = "IXVEVO.Server.MIK.UIWizardTemplate.SureShield.dll";
                typeName = "IXVEVO.Server.MIK.UIWizardTemplate.SureShield.SureShieldUI";
            }
            break;
            default:
                {
                    // Feature types with no case here have no UI, so the caller gets null.
                    return null;
                }
        }

        object obj = null;

        LogService.GetInstance().Info(string.Format("{0}: Assembly Name = {1} Type Name = {2}",
              MethodBase.GetCurrentMethod().Name, assemblyName, typeName));
        try
        {
            // LoadFile needs an absolute path, so the file name is appended to the base directory.
            // If the type name is not found, GetType returns null. If no constructor matches the
            // types array, GetConstructor returns null. Either way the next call in the chain
            // throws inside this try, and the method returns null.
            obj = Assembly.LoadFile(AppDomain.CurrentDomain.BaseDirectory + assemblyName)
                    .GetType(typeName)
                    .GetConstructor(types)
                    .Invoke(parameters);

        }
        catch (Exception ex)
        {
            // The feature type goes to the info log, and the exception message goes to the error
            // log.
            LogService.GetInstance().Info(String.Format("FeatureType = {0} Exception encountered.", featureType.ToString()));
            if (obj == null)
            {
                LogService.GetInstance().Error(ex.Message);
            }
            return null;
        }

            if (null != obj)
            {
                // The as cast yields null when the constructed object does not implement
                // IPluginWizardUI, so an unexpected type also reaches the caller as null instead
                // of throwing.
                return (obj as IPluginWizardUI);
            }

            return null;
        }
    }
}
