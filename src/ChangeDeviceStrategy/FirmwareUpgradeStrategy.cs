using System.Diagnostics;

using Siemens.Simatic.HwConfiguration.Basics.Basics;
using Siemens.Simatic.HwConfiguration.Basics.Basics.Actions;
using Siemens.MC.Drives.Edd.ChangeDevice.Constants;
using Siemens.MC.Drives.Edd.Common;
using Siemens.MC.Drives.Edd.EddAccess;
using Siemens.Automation.CommonServices;

using System.Collections.Generic;
using System;
using System.Linq;
using System.Xml;

namespace Siemens.MC.Drives.Edd.ChangeDevice.ChangeDeviceStrategy
{
    /// <summary>
    /// class FirmwareUpgradeStrategy
    /// </summary>
    class FirmwareUpgradeStrategy : IChangeDeviceStrategy
    {
        /// <summary>
        /// The string containing the source device name 
        /// </summary>
        string m_SourceDeviceName;

        /// <summary>
        /// The string containing the source device project name 
        /// </summary>
        string m_SourceDeviceProjectName;

        /// <summary>
        /// The string containing the source firmware version 
        /// </summary>
        string m_SourceFwVersion;

        /// <summary>
        /// The string containing the target firmware version 
        /// </summary>
        string m_TargetFwVersion;

        /// <summary>
        /// The object containing the parse rules. 
        /// </summary>
        DeviceUpgradeRules m_ParseRules;

        /// <summary>
        /// implementing IChangeDeviceStrategy.Execute method.
        /// </summary>
        /// <param name="sourceConfigBase">the source device config object</param>  
        /// <param name="targetConfigBase">the target device config object</param>
        /// <param name="feedbackService">the change device feedback service</param> 
        public void Execute(IConfigBase sourceConfigBase, IConfigBase targetConfigBase, ChangeDeviceFeedbackService feedbackService)
        {
            // Passing null makes the overload create its own EddVariantAccess.
            Execute(sourceConfigBase, targetConfigBase, feedbackService, null);
        }

        /// <summary>
        /// public method to Execute the change device.
        /// </summary>
        /// <param name="sourceConfigBase">the source device config object</param>  
        /// <param name="targetConfigBase">the target device config object</param>
        /// <param name="feedbackService">the change device feedback service</param> 
        /// <param name="eddCache">the edd variant access class </param> 
        void Execute(IConfigBase sourceConfigBase, IConfigBase targetConfigBase, ChangeDeviceFeedbackService feedbackService, EddVariantAccess eddCache)
        {
            Trace.TraceInformation(string.Format("[SDR] ChangeDevice started from type {0} .", sourceConfigBase.ConfigObject.ConfigObjectType.Name));
            
            // Reuses a cache supplied by the caller so the target's EDD state is shared; otherwise
            // a fresh one is used.
            eddCache = (eddCache != null) ? eddCache : new EddVariantAccess();

            m_SourceDeviceName = DeviceInfo.GetDeviceName(sourceConfigBase);
            m_SourceDeviceProjectName = DeviceInfo.GetDeviceProjectName(sourceConfigBase);
            m_SourceFwVersion = DeviceInfo.GetFirmware(sourceConfigBase);
            m_TargetFwVersion = DeviceInfo.GetFirmware(targetConfigBase);

            //Change the below variable to true if you need to test DCUpgrad
            Boolean isEnabled = false;
            // Test mode is fixed at compile time; with false, every plugin call returns at once.
            OfflineUpgradeTestPlugin offlineUpgradeTestPlugin = new OfflineUpgradeTestPlugin(isEnabled);
            try
            {
                offlineUpgradeTestPlugin.Init(sourceConfigBase);
                m_ParseRules = new DeviceUpgradeRules();
                LoadTransformationRules(targetConfigBase);
                // The second OrderBy sorts again over the whole sequence, so rules end up ordered
                // by TargetVersion, with Order only breaking ties within one version.
                // ExecuteMDDRules uses the same ordering.
                var orderedUpgradeRules = m_ParseRules.UpgradeRules.OrderBy(a => a.Order).OrderBy(a => a.TargetVersion);
                // Having no rules is not an error; export and import still run.
                if (m_ParseRules.UpgradeRules.Count == 0)
                {
                    Trace.TraceInformation("[SDR] There are no rules to execute.");
                }
                var mcCommandProcessor = DeviceInfo.GetCommandProcessor(targetConfigBase);

                IEddVariant sourceNonFilteredParams = eddCache.GetAllParametersNonFilteredCollector(sourceConfigBase);
                // Collected before the import so the read-only parameter list comes from the
                // target before any change.
                IEddVariant targetAllParamsToDefault = eddCache.GetAllParametersToDefaultCollector(targetConfigBase);

                // Returns early without adding any feedback message, so the caller sees neither
                // success nor failure.
                if (((IParameter)sourceNonFilteredParams).ChildList == null)
                    return; // safety net in case there's no internal EddObject
                ExportedDevice deviceExport = new ExportedDevice(((IParameter)sourceNonFilteredParams).ChildList);
                try
                {
                    // export
                    deviceExport.Export();

                    //Write the Startdrive source version to an xml file
                    offlineUpgradeTestPlugin.WriteExportedDevice(deviceExport);

                    // apply xslt transformation
                    deviceExport.ExecuteXsltRulesOnExportedData(orderedUpgradeRules, m_TargetFwVersion);

                    // Configuration is imported before parameters, and follow-up parametrization
                    // is turned off in between so that changing a parameter does not trigger
                    // dependent changes beyond what the import file holds.
                    var deviceImport = new ImportDevice(targetConfigBase, eddCache, deviceExport, feedbackService);

                    // import configurations
                    deviceImport.ImportConfiguration(mcCommandProcessor);

                    // Disable the Folgeparametrierung so that there are no commands sent
                    // to the target device.  All parameters will be handled in
                    // relation to the import file
                    eddCache.SetFolgeparametrierung(targetConfigBase, false);

                    // import Parameters
                    deviceImport.ImportParameters(mcCommandProcessor);

                    // set all parameters with access 0 from target device to their default values.
                    RestoreDefaultValueOnReadOnlyParameters(((IParameter)targetAllParamsToDefault).ChildList, mcCommandProcessor, feedbackService);
                }
                finally
                {
                    // Enable the Folgeparametrierung again after the import
                    eddCache.SetFolgeparametrierung(targetConfigBase, true);

                    // Only clears the local reference; nothing is disposed.
                    if (deviceExport != null)
                        deviceExport = null;
                }
                // MDD rules run after follow-up parametrization is back on, and after the import.
                // A failed MDD method is only traced and does not stop the upgrade.
                ExecuteMDDRules(targetConfigBase, eddCache);

                //Export the target device to compare results
                if (isEnabled)
                    offlineUpgradeTestPlugin.ExportResults(eddCache.GetAllParametersNonFilteredCollector(targetConfigBase));
            }
            catch(InvalidOperationException exception)
            {
                // Only InvalidOperationException and XmlException are turned into an "upgrade not
                // complete" result; any other exception reaches the caller.
                Trace.WriteLine("[SDR][ERROR] FirmwareUpgradeStrategy.Execute: Exception received while attempting offline upgrade! Message:" + exception.Message);

                FeedBackAddMessage(feedbackService);
                return;
            }
            catch(XmlException exception)
            {
                Trace.WriteLine("[SDR][ERROR] FirmwareUpgradeStrategy.Execute: Exception received while attempting offline upgrade! Message:" + exception.Message);

                FeedBackAddMessage(feedbackService);
                return;
            }
            finally
            {
                //Object cleanup
                if (offlineUpgradeTestPlugin != null)
                    offlineUpgradeTestPlugin = null;
            }

            // Any logged message from the import turns the result into a warning, even if every
            // step succeeded.
            if(feedbackService.LogMessages.Any())
            {
                feedbackService.AddMessage("IDS_UPGRADE_COMPLETE_WITH_WARNS", ActionReturnCode.warning, MessageOrder.Default, m_SourceDeviceProjectName, m_SourceDeviceName, "V" + m_SourceFwVersion, "V" + m_TargetFwVersion);
            }
            else
            {
                if (!DeviceInfo.IsCompactDevice(sourceConfigBase.ConfigObjectType.Name))
                {
                    feedbackService.AddMessage("IDS_UPGRADE_COMPLETE", ActionReturnCode.success, MessageOrder.Default, m_SourceDeviceProjectName, m_SourceDeviceName, "V" + m_SourceFwVersion, "V" + m_TargetFwVersion);
                }
                else
                {
                    if (DeviceInfo.IsSamePmCompactDevice(sourceConfigBase.ConfigObjectType, targetConfigBase.ConfigObjectType))
                        feedbackService.AddMessage("IDS_UPGRADE_COMPLETE", ActionReturnCode.success, MessageOrder.Default, m_SourceDeviceProjectName, m_SourceDeviceName, "V" + m_SourceFwVersion, "V" + m_TargetFwVersion);
                    else
                        feedbackService.AddMessage("IDS_COMPACT_DEVICE_UPGRADE_PMCHANGE_COMPLETE", ActionReturnCode.success, MessageOrder.Default, m_SourceDeviceProjectName, m_SourceDeviceName, "V" + m_SourceFwVersion, "V" + m_TargetFwVersion);
                }
            }
            // Added on every path that reaches this point, including the one that ends with
            // warnings.
            feedbackService.AddMessage("IDS_MSG_PLEASEDOWNLOAD", ActionReturnCode.success, MessageOrder.IBNFirst);
        }

        /// <summary>
        /// method to rule for add message
        /// </summary>
        /// <param name="feedbackService">the change device feedback service</param>
        private void FeedBackAddMessage(ChangeDeviceFeedbackService feedbackService)
        {
            // Unlike the success messages, this one carries no device name.
            feedbackService.AddMessage("IDS_UPGRADE_NOT_COMPLETE", ActionReturnCode.error, MessageOrder.Default, m_SourceDeviceProjectName, "V" + m_SourceFwVersion, "V" + m_TargetFwVersion);
            feedbackService.LogResult();
        }

        /// <summary>
        /// method to set all parameters wiith access 0 to their default value.
        /// </summary>
        /// <param name="targetParameterList">List of parameters from target device</param>
        /// <param name="commandProcessor">the changedevice command processer</param>
        /// <param name="feedbackService">the change device feedback service</param> 
        bool RestoreDefaultValueOnReadOnlyParameters(IList<IParameter> targetParameterList, ICommandProcessor commandProcessor, ChangeDeviceFeedbackService feedbackService)
        {
            // Runs through every parameter even after a failure and returns false if any one
            // failed; the caller ignores the result.
            bool returnValue = true;
            foreach (var targetParam in targetParameterList)
            {
                // Skip r203 as (re)write attempts break masks and connectors visibility.
                if (targetParam.ParameterNumber == ExportImportConstants.s_parameterPowerModuleKeyParameterCodeNumber)
                {
                    Trace.TraceInformation("Skipping r203 to retain access to masks and parameter list");
                    continue;
                }

                // Each failure is turned into a warning message, which then makes the overall
                // result a warning through LogMessages.
                if (false == EddVariantAccess.SetComplexParameterToDefaultValue(targetParam, commandProcessor))
                {
                    Trace.TraceError("Could not set parameter {0} value back to default!", targetParam.ParameterNumber);
                    feedbackService.AddMessage("IDS_IM_WAR_SET_PARAM", ActionReturnCode.warning, MessageOrder.Warning, targetParam.DefaultValue, targetParam.ParameterNumber);
                    returnValue = false;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// method to execute the MDD rules.
        /// </summary>
        /// <param name="targetObject">the target confog object</param>
        /// <param name="cache">EddVariantAccess object containing the target config object</param>
        bool ExecuteMDDRules(IConfigBase targetObject, EddVariantAccess cache)
        {
            bool isSuccess = true;
            // Only rules with the mdd language run here; XSLT rules were already applied to the
            // export.
            foreach (DeviceUpgradeRules.UpgradeRule rule in m_ParseRules.UpgradeRules.OrderBy(a => a.Order).OrderBy(a => a.TargetVersion))
            {
                if (rule.Lang == DeviceUpgradeRules.Language.mdd)
                {
                    Trace.TraceInformation(string.Format("[SDR] MDD method name for execution {0}.", rule.Name));
                    object mddResult = null;
                    if (!cache.RunMddMethod(targetObject, rule.Name, ref mddResult))
                    {
                        Trace.TraceError("Could not run MDD method: " + rule.Name);
                        isSuccess = false;
                    }
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// method to load the transformation rules
        /// </summary>
        /// <param name="targetObject">the target confog object</param>
        void LoadTransformationRules(IConfigBase targetObject)
        {
            // Rules are chosen by the source and target firmware and by the target device type.
            m_ParseRules.Start(m_SourceFwVersion, m_TargetFwVersion, targetObject.ConfigObjectType.Name);
        }
    } // end of class
} // end of namespace
