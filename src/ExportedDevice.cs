/*
 * Exports a device's writable parameters into two XML documents and can then run XSLT upgrade
 * rules over them. The ISymbol document holds one Symbol element per parameter, with value and
 * description nodes; compound parameters nest their children under a Members element. The IConfig
 * document holds a single configuration number read from one parameter. Export must run first to
 * fill both documents. ExecuteXsltRulesOnExportedData then chains the stylesheet rules, feeding
 * each result to the next. Transform loads each stylesheet from a folder derived from the
 * executable's location and the target firmware.
 */
namespace Siemens.MC.Drives.Edd.ChangeDevice
{
    using Siemens.MC.Drives.Edd.ChangeDevice.Constants;
    using Siemens.MC.Drives.Edd.Common;
    using Siemens.MC.Drives.Edd.EddAccess;
    using System.IO;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Xsl;
    using System;
    using System.Windows.Forms;
    using System.Diagnostics;

    /// <summary>
    /// Class containing exported parameters
    /// </summary>
    class ExportedDevice
    {
        /// <summary>
        /// Parameters the export walks. Each item becomes at most one top-level symbol, and one
        /// item also supplies the configuration number.
        /// </summary>
        IList<IParameter> SourceParameterList { get; set; }

        /// <summary>
        /// Exported XmlDocument containing ISymbol info
        /// </summary>
        internal XmlDocument ExportedParameters { get; private set; }

        /// <summary>
        /// Transformed Parameters after executing xsl transformation.
        /// </summary>
        internal XmlDocument TransformedParameters { get; private set; }

        /// <summary>
        /// Exported XmlDocument containing IConfig info
        /// </summary>
        XmlDocument ExportedConfig { get; set; }

        /// <summary>
        /// Transformed Config after executing xsl transformation.
        /// </summary>
        internal XmlDocument TransformedConfig { get; private set; }

        /// <summary>
        /// List of Parameters which are exported
        /// </summary>
        internal HashSet<string> ExportedParameterNames { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="paramList">Source Parameter List</param>
        internal ExportedDevice(IList<IParameter> paramList)
        {
            // Both documents are created empty only here, so Export adds their root elements once
            // per instance. A second call would try to add a second document element, which
            // XmlDocument rejects.
            ExportedParameters = new XmlDocument();
            ExportedConfig = new XmlDocument();

            // The list is kept by reference, so Export sees whatever the list holds when it runs,
            // not when the constructor ran.
            SourceParameterList = paramList;
        }

        /// <summary>
        /// Main Export function
        /// </summary>
        /// <returns>Export parameters to Xml</returns>
        internal HashSet<string> Export()
        {
            // The name set is rebuilt on every call. It includes every exported top-level
            // parameter and all children of compound ones.
            ExportedParameterNames = new HashSet<string>();

            // The ISymbol root must exist before AppendSymbols runs, because AppendSymbols hangs
            // its container under DocumentElement.
            this.CreateDocumentStructureISymbol();
            this.CreateDocumentIConfig();

            this.AppendSymbols();

            return ExportedParameterNames;
        }

        /// <summary>
        /// Creates wholein ISymbol 
        /// </summary>
        private void CreateDocumentStructureISymbol()
        {
            XmlNode root = ExportedParameters.CreateElement(string.Empty, ExportImportConstants.s_XmlNodeISymbol, string.Empty);
            ExportedParameters.AppendChild(root);
        }

        /// <summary>
        /// Creates wholein Iconfig
        /// </summary>
        private void CreateDocumentIConfig()
        {
            try
            {
                // The result is an IConfig root holding one Configuration element. Its
                // configuration attribute holds the function-module vector number, and its
                // description attribute is empty.
                XmlNode root = ExportedConfig.CreateElement(string.Empty, ExportImportConstants.s_XmlNodeIConfig, string.Empty);
                ExportedConfig.AppendChild(root);

                XmlNode configurationChild = ExportedConfig.CreateElement(string.Empty, ExportImportConstants.s_XmlNodeConfiguration, string.Empty);
                root.AppendChild(configurationChild);
                //Reading Channel 0 number for device of selected
                UInt32 channel0Value = Convert.ToUInt32(SourceParameterList.SingleOrDefault(x => x.ParameterNumber == ExportImportConstants.s_parameterFunctionModuleVector).ReadValue());
                int channel0 = (int)channel0Value;
                AddAttributeToNode(ExportedConfig, configurationChild, ExportImportConstants.s_XmlAttributeConfiguration, channel0.ToString());
                AddAttributeToNode(ExportedConfig, configurationChild, ExportImportConstants.s_XmlAttributeDescription, string.Empty);
            }

            catch(FormatException ex)
            {
                // The root and Configuration elements are already appended at this point, so a
                // caught error leaves a Configuration element with no attributes.
                Trace.WriteLine("[SDR][ERROR] ExportedDevice.CreateDocumentIConfig: Error occurred while formatting the Value. Message: " + ex.Message);
            }
            catch (OverflowException ex)
            {
                Trace.WriteLine("[SDR][ERROR] ExportedDevice.CreateDocumentIConfig: Operation is overflown. Message: " + ex.Message);
            }

        }

        private void AppendSymbols()
        {
            // The symbol container is the root's first and only child, and the FirstChild chains
            // below depend on that.
            XmlNode symbolContainer = ExportedParameters.CreateElement(string.Empty, ExportImportConstants.s_XmlNodeDefault_Symbols, string.Empty);
            ExportedParameters.DocumentElement.AppendChild(symbolContainer);

            XmlNode parentElement = null;

            foreach (IParameter param in SourceParameterList)
            {
                EddItemBase technologyParam = param as EddItemBase;
                // Items not derived from EddItemBase, and read-only parameters, are left out of
                // both the XML and the name set.
                if (technologyParam != null && !ParameterInfo.IsReadonlyParameter(param))
                {
                    // Every value of this parameter and its children is read from the device
                    // before any of its nodes are built.
                    ReadValueRepeatedly(param);

                    ExportedParameterNames.Add(technologyParam.ParameterNumber);

                    // Evaluating classification for this IParameter
                    if (!ParameterInfo.IsComplexParameter(technologyParam))
                    {
                        // Simple parameters go straight into the symbol container.
                        parentElement = ExportedParameters.FirstChild.FirstChild;
                        AppendSimpleSymbol(ExportedParameters, parentElement, param);
                    }
                    else
                    {
                        // In this case I have a parent and parent will have childs
                        AppendComplexSymbol(ExportedParameters, symbolContainer, param);
                        // Walks root, container, the last Symbol (the one just appended) and that
                        // Symbol's last child, which is Members, because AppendComplexSymbol
                        // appends Members last.
                        parentElement = ExportedParameters.FirstChild.FirstChild.LastChild.LastChild;

                        // Children are appended as simple symbols under Members. They are added to
                        // the name set without the read-only check that top-level parameters pass.
                        for(int i=0; i < param.ChildItemCount; i++)
                        {
                            AppendSimpleSymbol(ExportedParameters, parentElement, param.ChildList[i]);
                            ExportedParameterNames.Add(param.ChildList[i].ParameterNumber); 
                        }
                    }
                }      
            }
        }

        /// <summary>
        /// Reads parameter value every time from device
        /// </summary>
        /// <param name="param">parameter to be read from device</param>
        private void ReadValueRepeatedly(IParameter param)
        {
            // Items that are not IEddVariant are only logged; nothing is read for them.
            var eddParam = param as IEddVariant;

            if (eddParam == null)
            {
                Trace.TraceInformation("Reading parameter value failed");
                return;
            }

            // The recursion reads every descendant before the item itself, depth first.
            if (eddParam.ChildItemCount > 0)
            {
                foreach (var child in eddParam.ChildList)
                {
                    ReadValueRepeatedly(child);
                }
            }
            
            eddParam.ReadValue();
        }

        /// <summary>
        /// A BICO input yields the value of the item it references, read again from the device;
        /// other items yield their cached value as text. A non-IEddVariant item or a null cache
        /// gives an empty string, and only the null cache is logged.
        /// </summary>
        private string GetParamValue(IParameter param)
        {
            string paramValue = string.Empty;

            IEddVariant varient = param as IEddVariant;
            if (varient != null)
            {
                if (varient.ObjectClass == EDDL_CLASSID.EDD_COMPONENT_CLASSID_BICO_INPUT)
                {
                    EddItemBicoInput eddItemBicoInput = varient as EddItemBicoInput;
                    if (eddItemBicoInput != null)
                    {
                        paramValue = GetFormattedValue(eddItemBicoInput.OutputReferenceItem.ReadValue().ToString());
                    }
                }
                else if (varient.CachedValue != null)
                {
                    paramValue = GetFormattedValue(varient.CachedValue.ToString());
                }
                else
                {
                    Trace.TraceInformation(string.Format("CachedValue is null for: Name:{0},Type:{1},Class{2}", varient.Name,varient.ObjectType.ToString(),varient.ObjectClass.ToString()));
                }
            }

            return paramValue;
        }

        /// <summary>
        /// Formatting the Value If it contain ".0"
        /// </summary>
        /// <param name="paramValue"></param>
        /// <returns></returns>
        string GetFormattedValue(string paramValue)
        {
            // Drops a trailing ".0" so integral floats read as integers, e.g. "2.0" becomes "2".
            if (paramValue.EndsWith(".0"))
            {
                // For "-3.0" this gives "-3"; "1.50" and "2.00" stay unchanged, because only the
                // exact suffix ".0" is removed.
                return paramValue.Substring(0, paramValue.Length - 2);
            }
            return paramValue;
        }

        /// <summary>
        /// Returns the CLR type name of the value, for example "System.Single" for a float. It
        /// makes the same BICO-input and cached-value choice as GetParamValue, so a BICO input is
        /// read from the device once more here. An empty result is logged and returned as is.
        /// </summary>
        private string GetParameterType(IParameter param)
        {
            string paramType = string.Empty;

            IEddVariant varient = param as IEddVariant;
            if (varient != null)
            {
                if (varient.ObjectClass == EDDL_CLASSID.EDD_COMPONENT_CLASSID_BICO_INPUT)
                {
                    EddItemBicoInput eddItemBicoInput = varient as EddItemBicoInput;
                    if (eddItemBicoInput != null)
                    {
                        paramType = eddItemBicoInput.OutputReferenceItem.ReadValue().GetType().ToString();
                    }
                }
                else if (varient.CachedValue != null)
                {
                    paramType = varient.CachedValue.GetType().ToString();
                }
            }
            if (string.IsNullOrEmpty(paramType))
            {
                Trace.TraceInformation(string.Format("Parameter type is empty for {0}", param.ParameterNumber));
            }
            return paramType;

        }
        /// <summary>
        /// Unlike GetParameterType, this returns the item's own Type as text, and for ordinary
        /// items only when a value is cached.
        /// </summary>
        private string GetParameterTypeSpec(IParameter param)
        {
            string paramType = string.Empty;

            IEddVariant varient = param as IEddVariant;
            if (varient != null)
            {
                if (varient.ObjectClass == EDDL_CLASSID.EDD_COMPONENT_CLASSID_BICO_INPUT)
                {
                    EddItemBicoInput eddItemBicoInput = varient as EddItemBicoInput;
                    if (eddItemBicoInput != null)
                    {
                        paramType = eddItemBicoInput.OutputReferenceItem.Type.ToString();
                    }
                }
                else if (varient.CachedValue != null)
                {
                    paramType = varient.Type.ToString();
                }
            }
            if (string.IsNullOrEmpty(paramType))
            {
                // Fallback for items with no type found so far. When the first child is a BICO
                // input, the parent takes the Type of the item that child references.
                if (varient.ChildItemCount > 0)
                {
                    EddItemBicoInput eddItemBicoInput = varient.ChildList[0] as EddItemBicoInput;
                    if (eddItemBicoInput != null)
                    {
                        paramType = eddItemBicoInput.OutputReferenceItem.Type.ToString();
                    }
                }
            }
            if (string.IsNullOrEmpty(paramType))
            {
                Trace.TraceInformation(string.Format("Getting parameter typeSpec is empty for {0}", param.ParameterNumber));
            }
            return paramType;
        }

        /// <summary>
        /// Builds a Symbol with an ESSymbolDescr and an empty Members element. Members has to stay
        /// the last child, because AppendSymbols finds it with LastChild.
        /// </summary>
        private void AppendComplexSymbol(XmlDocument targetDocument, XmlNode parentElement, IParameter param)
        {
            XmlNode symbol = targetDocument.CreateElement(string.Empty, ExportImportConstants.s_XmlNodeSymbol, string.Empty);
            AddAttributeToNode(targetDocument, symbol, ExportImportConstants.s_XmlAttributeName, param.ParameterNumber);

            AppendSimpleESSymbolDescrNode(targetDocument, symbol, param);

            XmlNode memberContainer = targetDocument.CreateElement(string.Empty, ExportImportConstants.s_XmlNodeMembers, string.Empty);
            symbol.AppendChild(memberContainer);

            parentElement.AppendChild(symbol);
        }

        /// <summary>
        /// A simple symbol holds a Value node followed by an ESSymbolDescr node, which carries a
        /// VarInitDefVal copy of the same type and value.
        /// </summary>
        private void AppendSimpleSymbol(XmlDocument targetDocument, XmlNode parentElement, IParameter param)
        {
            XmlNode symbol = targetDocument.CreateElement(string.Empty, ExportImportConstants.s_XmlNodeSymbol, string.Empty);
            AddAttributeToNode(targetDocument, symbol, ExportImportConstants.s_XmlAttributeName, param.ParameterNumber);

            this.AppendValueNode(targetDocument, symbol, param);
            this.AppendESSymbolDescrNode(targetDocument, symbol, param);

            parentElement.AppendChild(symbol);
        }

        private void AppendValueNode(XmlDocument targetDocument, XmlNode parentElement, IParameter param)
        {
            XmlNode valueContainer = targetDocument.CreateElement(string.Empty, ExportImportConstants.s_XmlNodeValue, string.Empty);
            // Type is computed before Value. For a BICO input each call reads the referenced item
            // again, so one such symbol causes four reads across Value and VarInitDefVal.
            AddAttributeToNode(targetDocument, valueContainer, ExportImportConstants.s_XmlAttributeType, GetParameterType(param));
            AddAttributeToNode(targetDocument, valueContainer, ExportImportConstants.s_XmlAttributeValue, GetParamValue(param));

            parentElement.AppendChild(valueContainer);
        }

        private void AppendESSymbolDescrNode(XmlDocument targetDocument, XmlNode parentElement, IParameter param)
        {
            XmlNode descrContainer = targetDocument.CreateElement(string.Empty, ExportImportConstants.s_XmlNodeESSymbolDescr, string.Empty);
            AddAttributeToNode(targetDocument, descrContainer, ExportImportConstants.s_XmlAttributeName, param.ParameterNumber);
            // Properties and Retain are written as the fixed text "0" and "False" for every
            // symbol.
            AddAttributeToNode(targetDocument, descrContainer, ExportImportConstants.s_XmlAttributeProperties, "0");
            AddAttributeToNode(targetDocument, descrContainer, ExportImportConstants.s_XmlAttributeRetain, "False");
            // SymbolClass is the ObjectClass enum name, and the cast needs param to be an
            // IEddVariant for this line to run.
            AddAttributeToNode(targetDocument, descrContainer, ExportImportConstants.s_XmlAttributeSymbolClass, (param as IEddVariant).ObjectClass.ToString());
            AddAttributeToNode(targetDocument, descrContainer, ExportImportConstants.s_XmlAttributeTypeSpec, GetParameterTypeSpec(param));

            AppendVarInitDefValNode(targetDocument, descrContainer, param);

            parentElement.AppendChild(descrContainer);
        }

        /// <summary>
        /// Writes the same attributes as AppendESSymbolDescrNode but without VarInitDefVal. It is
        /// used for compound symbols, whose values are written in their member symbols.
        /// </summary>
        private void AppendSimpleESSymbolDescrNode(XmlDocument targetDocument, XmlNode parentElement, IParameter param)
        {
            XmlNode descrContainer = targetDocument.CreateElement(string.Empty, ExportImportConstants.s_XmlNodeESSymbolDescr, string.Empty);
            AddAttributeToNode(targetDocument, descrContainer, ExportImportConstants.s_XmlAttributeName, param.ParameterNumber);
            AddAttributeToNode(targetDocument, descrContainer, ExportImportConstants.s_XmlAttributeProperties, "0");
            AddAttributeToNode(targetDocument, descrContainer, ExportImportConstants.s_XmlAttributeRetain, "False");
            AddAttributeToNode(targetDocument, descrContainer, ExportImportConstants.s_XmlAttributeSymbolClass, (param as IEddVariant).ObjectClass.ToString());
            AddAttributeToNode(targetDocument, descrContainer, ExportImportConstants.s_XmlAttributeTypeSpec,    GetParameterTypeSpec(param));

            parentElement.AppendChild(descrContainer);
        }

        private void AppendVarInitDefValNode(XmlDocument targetDocument, XmlNode parentElement, IParameter param)
        {
            XmlNode valueContainer = targetDocument.CreateElement(string.Empty, ExportImportConstants.s_XmlNodeVarInitDefVal, string.Empty);
            AddAttributeToNode(targetDocument, valueContainer, ExportImportConstants.s_XmlAttributeType,GetParameterType(param));
            AddAttributeToNode(targetDocument, valueContainer, ExportImportConstants.s_XmlAttributeValue,GetParamValue(param));

            parentElement.AppendChild(valueContainer);
        }

        private void AddAttributeToNode(XmlDocument targetDocument, XmlNode parent, string attName, string attValue)
        {
            // Attributes are created without a namespace. XmlAttributeCollection.Append replaces
            // an existing attribute of the same name, so writing a name twice keeps the last
            // value.
            XmlAttribute attrValue = targetDocument.CreateAttribute(attName);
            attrValue.Value = attValue;
            parent.Attributes.Append(attrValue);
        }

        /// <summary>
        /// Executes the Xslt upgrade rules on the exported parameters and configuration.
        /// </summary>
        public XmlDocument ExecuteXsltRulesOnExportedData(IEnumerable<DeviceUpgradeRules.UpgradeRule> rules, string targetFw)
        {
            // Both chains start from the exported documents themselves, not copies, so with no
            // matching rule the returned document is ExportedParameters.
            TransformedParameters = ExportedParameters;
            TransformedConfig = ExportedConfig;
            // Rules run in the given order, and each one transforms the previous result; rules in
            // another language or of another type are skipped. An exception from Transform ends
            // the loop, leaving the properties at the last completed step.
            foreach (DeviceUpgradeRules.UpgradeRule rule in rules)
            {
                if (rule.Lang == DeviceUpgradeRules.Language.xsl)
                {
                    switch (rule.Type)
                    {
                        case DeviceUpgradeRules.Type.IConfig:
                            Trace.TraceInformation(string.Format("[SDR] Xslt rule name for execution {0}.", rule.Name));
                            TransformedConfig = Transform(TransformedConfig, rule.Name, targetFw);
                            break;
                        case DeviceUpgradeRules.Type.ISymbol:
                            Trace.TraceInformation(string.Format("[SDR] Xslt rule name for execution {0}.", rule.Name));
                            TransformedParameters = Transform(TransformedParameters, rule.Name, targetFw);
                            break;
                        default:
                            break;
                    }
                }
            }
            // Only the parameter result is returned; the configuration result is read from
            // TransformedConfig.
            return TransformedParameters;

        }
        private XmlDocument Transform(XmlDocument tempDoc, string xslFilePath, string targetFw)
        {
            XslCompiledTransform xslTransform = new XslCompiledTransform();
            try
            {
                // The stylesheet folder is the executable's folder, then s_DirUp, then the
                // conversion location formatted with targetFw, then the rule's own folder.
                string rootPath = Path.GetDirectoryName(Application.ExecutablePath);
                rootPath = Path.Combine(rootPath, ChangeDeviceConstants.s_DirUp);
                string path = string.Format(ChangeDeviceConstants.s_XmlImportConversionLocation, targetFw);
                path = Path.Combine(rootPath, path);

                // The rule name is split at s_Backslash: the first part names the rule folder and
                // the second the stylesheet file. Later parts are ignored, and a name without the
                // separator throws IndexOutOfRangeException, which is not caught here.
                string[] parts = xslFilePath.Split(ChangeDeviceConstants.s_Backslash);
                string ruleName = parts[0];
                string ruleFileName = parts[1];
                // The separator is appended so the folder path given to MetaDirPah ends with it.
                string rulePath = Path.Combine(path, ruleName + ChangeDeviceConstants.s_Backslash);
                xslTransform = new MetaReader() { MetaDirPah = rulePath }.LoadXslDocument(ruleFileName);

                if (xslTransform != null)
                {
                    XmlDocument transformed = new XmlDocument();
                    // The writer appends the transform output into the new, empty document, so the
                    // input document is never changed.
                    using (XmlWriter writer = transformed.CreateNavigator().AppendChild())
                    {
                        xslTransform.Transform(tempDoc, null, writer);
                        writer.Close();
                    }
                    return transformed;
                }
            }

            catch (PathTooLongException ex)
            {
                // Each listed exception is logged and rethrown unchanged. Other exceptions pass
                // through without a log entry.
                Trace.WriteLine("[SDR][ERROR] ExportedDevice.Transform: Directory path is too long. Message: " + ex.Message);
                throw;
            }

            catch(FormatException ex)
            {
                Trace.WriteLine("[SDR][ERROR] ExportedDevice.Transform: Error occurred while formatting the path. Message: " + ex.Message);
                throw;
            }

            catch (NotSupportedException ex)
            {
                Trace.WriteLine("[SDR][ERROR] ExportedDevice.Transform: Error occurred while appending child to XmlWriter. Message: " + ex.Message);
                throw;
            }

            catch (XsltException ex)
            {
                Trace.WriteLine("[SDR][ERROR] ExportedDevice.Transform: Error occurred while executting the transform. Message: " + ex.Message);
                throw;
            }
            finally
            {
                if (xslTransform != null)
                {
                    xslTransform = null;
                }
            }
            // Reached when the loader returns null.
            throw new FileNotFoundException("Could not find XSL transformation file: " + xslFilePath);
        }
    }
}
