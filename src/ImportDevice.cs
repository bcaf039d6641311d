/*
 * Writes an exported device's transformed configuration and parameters into a target config object
 * through EddVariantAccess and a command processor. ImportConfiguration merges the imported
 * configuration word into the target's function module vector. ImportParameters rebuilds the
 * exported parameters with ExportParamComposite and writes them over the target's top-level
 * parameters and their children, skipping the vector's first index that ImportConfiguration
 * writes, so the configuration is meant to be imported first. Names exported as changed but
 * missing from the transformed data are reset to defaults, and failed writes are reported through
 * the feedback service.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Windows.Forms;
using Siemens.Automation.CommonServices;
using Siemens.MC.Drives.Edd.ChangeDevice.Constants;
using Siemens.MC.Drives.Edd.Common;
using Siemens.MC.Drives.Edd.EddAccess;
using Siemens.Simatic.HwConfiguration.Basics.Basics;
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;
using Siemens.Simatic.HwConfiguration.Basics.Basics.Actions;

namespace Siemens.MC.Drives.Edd.ChangeDevice
{
    class ImportDevice
    {
        IConfigObject m_TargetObject;
        EddVariantAccess m_variantAccess;
        XmlDocument m_transformedParameters;
        XmlDocument m_transformedConfig;
        ChangeDeviceFeedbackService m_FeedbackService;
        /// <summary>
        /// Names exported as changed; FindRemovedParameters takes out every name present in the
        /// transformed data, and removals change the set received in the constructor.
        /// </summary>
        HashSet<string> exportedParameterNames;
        internal ImportDevice(IConfigObject targetObject, EddVariantAccess variantAccess, ExportedDevice exportedDevice, ChangeDeviceFeedbackService feedbackService)
        {
            exportedParameterNames = exportedDevice.ExportedParameterNames;
            m_TargetObject = targetObject;
            m_variantAccess = variantAccess;
            m_transformedParameters = exportedDevice.TransformedParameters;
            m_transformedConfig = exportedDevice.TransformedConfig;
            m_FeedbackService = feedbackService;
        }
        /// <summary>
        /// Set configuration vector back to it.
        /// </summary>
        internal void ImportConfiguration(ICommandProcessor commandProcessor)
        {
            Trace.TraceInformation(string.Format("[SDR] Loading configuration to the configObject {0}.", m_TargetObject.ConfigObject.ConfigObjectType.Name));
            // An empty document is only traced as an error and nothing is written.
            if (m_transformedConfig.HasChildNodes)
            {
                try
                {
                    IEddVariant parameters = m_variantAccess.GetAllParametersNonFilteredCollector(m_TargetObject.ConfigObject);
                    string importedCfgVec =
                        m_transformedConfig.SelectSingleNode(ExportImportConstants.s_XmlIConfigConfigurationNodePath).Attributes[ExportImportConstants.s_XmlAttributeConfiguration].Value;

                    // Finds the vector among the top-level parameters and then its first-index
                    // child; SingleOrDefault throws if either number occurs more than once.
                    var p108Ah = ((IParameter)parameters).ChildList.SingleOrDefault(x => x.ParameterNumber == ExportImportConstants.s_parameterFunctionModuleVector);
                    p108Ah = p108Ah.ChildList.SingleOrDefault(x => x.ParameterNumber == ExportImportConstants.s_parameterFunctionModuleVectorFirstIndex);

                    // The export writes the word as a signed Int32, and a rule may write it above
                    // int.MaxValue; parsed as Int64 and cast, both give the same 32 bits.
                    uint importedP108AhParamValue = (uint)Convert.ToInt64(importedCfgVec);
                    uint targetP108AhParamValue = (uint)p108Ah.ReadValue();
                    // The target keeps its upper 12 bits and the import supplies the lower 20:
                    // target 0xABC00000 with imported 0x12345678 gives 0xABC45678.
                    uint newP108Value = (targetP108AhParamValue & 0xfff00000) | (importedP108AhParamValue & 0x000FFFFF);
                    string msg = String.Format("p108 setting details... imported: {0} , target: {1}, result: {2}",
                        importedP108AhParamValue, targetP108AhParamValue, newP108Value);
                    
                    Trace.TraceInformation(msg);

                    // An invalid value or rejected write throws InvalidOperationException, which
                    // the catches below do not handle, so it reaches the caller; a non-numeric
                    // vector string raises FormatException and is only traced.
                    if (!ParameterInfo.IsValidValue(p108Ah, newP108Value) ||
                        !EddVariantAccess.SetAttributeValue(p108Ah, newP108Value, commandProcessor))
                    {
                        throw new InvalidOperationException("Could not set p108 to the required value! " + msg);
                    }
                }
                catch (XPathException ex)
                {
                    Trace.WriteLine("[SDR][ERROR] ImportDevice.ImportConfiguration: Error occurred while selecting first xml node that matches XPath Expression. Message: " + ex.Message);
                }
                catch (FormatException ex)
                {
                    Trace.WriteLine("[SDR][ERROR] ImportDevice.ImportConfiguration: Error occurred while formatting the values. Message: " + ex.Message);
                }
                catch (OverflowException ex)
                {
                    Trace.WriteLine("[SDR][ERROR] ImportDevice.ImportConfiguration: Error occurred while converting the value. Message: " + ex.Message);
                }
            }
            else
            {
                Trace.TraceError("[SDR] ChangeDevice import changed configuration vector failed.");
            }
        }

        /// <summary>
        /// Parameters which requested to export (set as changed by the user)
        /// and not changed are set as default values.
        /// </summary>
        internal void ImportParameters(ICommandProcessor commandProcessor)
        {
            Trace.TraceInformation(string.Format("[SDR] Loading parameters to the configObject {0}.", m_TargetObject.ConfigObject.ConfigObjectType.Name));
            if (m_transformedParameters.HasChildNodes)
            {
                var compositeExportedParams = new ExportParamComposite();
                // A FormatException from converting one value stops all remaining parameters and
                // is only traced; other exceptions, such as a repeated name in the XML, propagate.
                try
                {
                    Dictionary<string, ExportParam> exportedParams = compositeExportedParams.Composite(m_transformedParameters);
                    // Must run before the loop, which uses the reduced name set to decide what to
                    // reset to default.
                    FindRemovedParameters(exportedParams);
                    IterateAndSetParameterValues(exportedParams, commandProcessor);
                }
                catch (XPathException ex)
                {
                    Trace.WriteLine("[SDR][ERROR] ImportDevice.ImportConfiguration: Error occurred while selecting list of xml nodes that matches XPath Expression. Message: " + ex.Message);
                }
                catch (FormatException ex)
                {
                    Trace.WriteLine("[SDR][ERROR] ImportDevice.ImportConfiguration: Error occurred while casting the type of the value. Message: " + ex.Message);
                }
                catch (OverflowException ex)
                {
                    Trace.WriteLine("[SDR][ERROR] ImportDevice.ImportConfiguration: Error occurred while casting the type of the value. Message: " + ex.Message);
                }
            }
            else
            {
                Trace.TraceError("[SDR] ChangeDevice import device parameter values failed.");
            }
        }

        /// <summary>
        /// Child names of compound parameters are removed too, so exported child entries are not
        /// reset; names absent from the set are simply ignored.
        /// </summary>
        private void FindRemovedParameters(Dictionary<string, ExportParam> @params)
        {
            foreach (var exportedParam in @params)
            {
                exportedParameterNames.Remove(exportedParam.Key);

                if (exportedParam.Value.IsCompound())
                {
                    foreach (var childParam in exportedParam.Value.Childs)
                    {
                        exportedParameterNames.Remove(childParam.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Iterates through all odc parameters and 
        /// set values to odc parameters according to the dictionary of exported parameters.
        /// It performs parameter value check before set the value to the parameter.
        /// Exported parameters that are check within the exported dictionary.
        /// Parameters set as default are check within changed params member.
        /// </summary>
        /// <param name="sourceParameters">dictionary of exported parameters</param>
        private void IterateAndSetParameterValues(Dictionary<string, ExportParam> sourceParameters, ICommandProcessor commandProcessor)
        {
            var allParameters = m_variantAccess.GetAllParametersNonFilteredCollector(m_TargetObject.ConfigObject);

            foreach (IParameter parameter in ((IParameter)allParameters).ChildList)
            {
                try
                {
                    // Three cases per top-level target parameter: present in the transformed data
                    // gets its value written, exported as changed but absent is reset to default,
                    // anything else is only traced.
                    if (sourceParameters.Keys.Contains(parameter.ParameterNumber))
                    {
                        if (sourceParameters[parameter.ParameterNumber].IsCompound())
                        {
                            // The bound comes from the target's children; only those also in the
                            // exported Childs are written, and exported children the target lacks
                            // are ignored.
                            for (int i = 0; i < parameter.ChildItemCount; i++) // child[index] index need to be in range
                            {
                                string ch = parameter.ChildList[i].ParameterNumber;
                                // Only the child number is compared, so a child with this number
                                // is skipped in whichever compound parameter it appears.
                                if (ch == ExportImportConstants.s_parameterFunctionModuleVectorFirstIndex)
                                {
                                    // p108[0] was already set. Do not set it again.
                                    continue;
                                }
                                if (sourceParameters[parameter.ParameterNumber].Childs.ContainsKey(parameter.ChildList[i].ParameterNumber))
                                {
                                    // On false the default has already been written when the value
                                    // was invalid; the warning carries the exported value and
                                    // child number.
                                    if (!SetParameterValue(parameter.ChildList[i], sourceParameters[parameter.ParameterNumber].Childs, commandProcessor))
                                    {
                                        m_FeedbackService.AddMessage("IDS_IM_WAR_SET_PARAM", ActionReturnCode.ActionNotAllowed, MessageOrder.ActionFailed,
                                            sourceParameters[parameter.ParameterNumber].Childs[ch].Value, ch);
                                    }
                                }
                                else
                                {
                                    Trace.TraceInformation(string.Format("Unexported parameter found! Name:{0}.", parameter.ParameterNumber));
                                }
                            }
                        }
                        else
                        {
                            if (!SetParameterValue(parameter, sourceParameters, commandProcessor))
                            {
                                m_FeedbackService.AddMessage("IDS_IM_WAR_SET_PARAM", ActionReturnCode.ActionNotAllowed, MessageOrder.ActionFailed,
                                    sourceParameters[parameter.ParameterNumber].Value, parameter.ParameterNumber);
                            }
                        }
                    }
                    else if (exportedParameterNames.Contains(parameter.ParameterNumber))
                    {
                        // set parameter exported as changed with exportParameters method to default.
                        if (!EddVariantAccess.SetComplexParameterToDefaultValue(parameter, commandProcessor))
                        {
                            Trace.TraceError("Could not set parameter {0} value back to default!", parameter.ParameterNumber);
                            m_FeedbackService.AddMessage("IDS_IM_WAR_SET_PARAM", ActionReturnCode.ActionNotAllowed, MessageOrder.ActionFailed,
                                                                parameter.DefaultValue, parameter.ParameterNumber);

                        }
                    }
                    else
                    {
                        Trace.TraceInformation(string.Format("Unexported parameter found! Name:{0}.", parameter.ParameterNumber));
                    }
                }
                catch (Exception)
                {
                    // The failing parameter may be one that is not in sourceParameters.
                    ExportParam source;
                    sourceParameters.TryGetValue(parameter.ParameterNumber, out source);
                    Trace.TraceError(
                        string.Format(
                        "CATCH Name:{0}, Type:{1}, Value:{2}.",
                        parameter.ParameterNumber, source?.TypeName, source));
                    // Rethrowing aborts the remaining parameters; ImportParameters only absorbs
                    // format, overflow and XPath errors.
                    throw;
                }
            }
        }
        private bool SetParameterValue(IParameter parameter, Dictionary<string, ExportParam> sourceParameters, ICommandProcessor commandProcessor)
        {
            // The stored type name is resolved with Type.GetType and the string converted to it,
            // e.g. "42" with "System.UInt16" becomes ushort 42; an unparsable value raises
            // FormatException.
            object valueChangedToType = Convert.ChangeType(sourceParameters[parameter.ParameterNumber].Value, Type.GetType(sourceParameters[parameter.ParameterNumber].TypeName));
            if (ParameterInfo.IsValidValue(parameter, valueChangedToType))
            {
                return EddVariantAccess.SetAttributeValue(parameter, valueChangedToType, commandProcessor);
            }
            else
            {
                Trace.TraceWarning("Value {0} is invalid for parameter {1}, setting to default value!", valueChangedToType, parameter.ParameterNumber);
                // The invalid value is replaced by the default and false is returned so the caller
                // adds a warning, whatever the default write returns.
                EddVariantAccess.SetAttributeValue(parameter, parameter.DefaultValue, commandProcessor);
                return false;
            }
        }
    }
}
