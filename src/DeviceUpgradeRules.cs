/*
 * Collects the ordered list of firmware upgrade scripts that convert a device from a source to a
 * target firmware version. Start either takes explicit XML files or builds a script directory from
 * the executable's folder and the target version. It then hands the files to parseCuXmls, which
 * tries them in order and stops at the first that yields a complete path. In each file the first
 * target-version entry whose device path matches is checked against its minimum version, and its
 * transstep entries are walked until one ends at the target version. Every script met on the way
 * is appended as an UpgradeRule to one shared list.
 */
using Siemens.Automation.Basics.Xml;
using Siemens.MC.Drives.Edd.ChangeDevice.Constants;
using Siemens.MC.Drives.Edd.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace Siemens.MC.Drives.Edd.ChangeDevice
{
    class DeviceUpgradeRules
    {
        /// <summary>
        /// Returns the live list, not a copy, holding rules in the order steps and scripts were
        /// found.
        /// </summary>
        public List<UpgradeRule> UpgradeRules { get { return m_upgradeRules; } }
        /// <summary>
        /// Files are loaded straight from their paths because no MetaReader is passed on.
        /// </summary>
        public void Start(IEnumerable<string> files, string sourceFW, string targetFW, string targetName)
        {
            parseCuXmls(files, sourceFW, targetFW, targetName);
        }

        /// <summary>
        /// metaReader is null for plain paths and set when the names came from
        /// MetaReader.GetAllMetaFiles, so parseCuXml loads them through the same reader. A file
        /// that fails to load or gives no full path returns false and the next file is tried; when
        /// none succeeds, UpgradeRules keeps whatever rules the failed attempts added.
        /// </summary>
        private void parseCuXmls(IEnumerable<string> files, string sourceFW, string targetFW, string targetName, MetaReader metaReader = null)
        {
            foreach (string fileName in files)
            {
                Trace.TraceInformation("[SDR] Parse file -> {0} ", fileName);
                if (parseCuXml(sourceFW, targetFW, targetName, fileName, metaReader))
                {
                    // found script for source and target FW
                    break;
                }
            }
        }

        /// <summary>
        /// The directory is the executable folder plus s_DirUp plus s_CvscriptLocation formatted
        /// with targetFW, so each target version has its own script directory. A missing directory
        /// is only traced and leaves UpgradeRules unchanged. Exceptions that reach here, such as
        /// the ArgumentException from AddUpgradeRule, are traced with message, site and stack and
        /// then rethrown.
        /// </summary>
        public void Start(string sourceFW, string targetFW, string targetName)
        {
            try
            {
                string mydir = Path.GetDirectoryName(Application.ExecutablePath);
                string metaDir = Path.Combine(mydir, ChangeDeviceConstants.s_DirUp);
                string relativePath = string.Format(ChangeDeviceConstants.s_CvscriptLocation, targetFW);
                string scriptPath = Path.Combine(metaDir, relativePath);
                if (!Directory.Exists(scriptPath))
                {
                    Trace.TraceInformation("[SDR] Directory {0} does not exist! Conversation from FW {1} to FW {2} .", scriptPath, sourceFW, targetFW);
                    return;
                }
                MetaReader metaReader = new MetaReader() { MetaDirPah = scriptPath };
                string[] filenames = metaReader.GetAllMetaFiles();
                parseCuXmls(filenames, sourceFW, targetFW, targetName, metaReader);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("[SDR]-ParseDeviceUpgradeRules ex.Message =  {0}", ex.Message));
                Trace.WriteLine(string.Format("[SDR]-ParseDeviceUpgradeRules ex.TargetSite =  {0}", ex.TargetSite));
                Trace.WriteLine(string.Format("[SDR]-ParseDeviceUpgradeRules ex.StackTrace =  {0}", ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// Both backslash-separated paths must have the same number of segments. A device segment
        /// matching s_MlfbRegex needs a node segment that also matches and that
        /// DeviceInfo.IsSameMLFB accepts; any other device segment must equal the node segment
        /// exactly and case-sensitively. Only device segments are tested against the pattern, so a
        /// node segment that matches it is compared by plain equality when the device segment does
        /// not. The first differing segment returns false without looking further.
        /// </summary>
        private bool IsDeviceFound(string device, string node)
        {
            string[] devParts = device.Split(ChangeDeviceConstants.s_Backslash);
            string[] nodeParts = node.Split(ChangeDeviceConstants.s_Backslash);

            if (nodeParts.Count() != devParts.Count())
            {
                return false;
            }

            var regex = new System.Text.RegularExpressions.Regex(DeviceInfo.s_MlfbRegex);
            for (int i = 0; i < devParts.Count(); i++)
            {
                if (regex.IsMatch(devParts[i]))
                {
                    if (regex.IsMatch(nodeParts[i]))
                    {
                        if (!DeviceInfo.IsSameMLFB(devParts[i], nodeParts[i]))
                        {
                            // no same MLFB device
                            return false;
                        }
                    }
                    else
                    {
                        // not the same unknown match
                        return false;
                    }
                }
                else
                {
                    if (!devParts[i].Equals(nodeParts[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// The first target-version child whose device attribute matches decides the result, so
        /// later entries for the same device are not tried even when that one returns false. Load,
        /// path and XPath errors are traced and turned into false, letting parseCuXmls move on to
        /// the next file; other exceptions pass through.
        /// </summary>
        private bool parseCuXml(string sourceFW, string targetFW, string device, string cvsXml, MetaReader metaReader)
        {
            SecureXmlDocument doc = new SecureXmlDocument();
            try
            {
                if (metaReader != null)
                {
                    doc = metaReader.LoadXmlDocument(cvsXml);
                }
                else
                {
                    doc.Load(cvsXml);
                }

                if (doc.DocumentElement == null)
                {
                    return false;
                }
                // select easy transtable node
                XmlNode xnList = doc.DocumentElement.SelectSingleNode(ChangeDeviceConstants.s_XmlNodeTranstable);
                if (xnList != null)
                {
                    // Only element children with the target-version name count; text, comments and
                    // other elements are skipped.
                    foreach (XmlNode node in xnList.ChildNodes)
                    {
                        if (XmlNodeType.Element == node.NodeType && ChangeDeviceConstants.s_XmlNodeTargetversion == node.Name)
                        {
                            //targetversion node found
                            var devicePath = node.Attributes[ChangeDeviceConstants.s_XmlAttributeDevice].Value;
                            if (IsDeviceFound(device, devicePath))
                            {
                                return CollectTransformationRules(sourceFW, targetFW, node);
                            }
                        }
                    }
                }
            }
            catch (XPathException ex)
            {
                Trace.WriteLine("[SDR][ERROR] DeviceUpgradeRules.parseCuXml: Error occurred while selecting first xml node that matches XPath Expression. Message: " + ex.Message);
            }
            catch (XmlException ex)
            {
                Trace.WriteLine("[SDR][ERROR] DeviceUpgradeRules.parseCuXml: Error occurred while loading the xml doc. Message: " + ex.Message);
            }
            catch (PathTooLongException ex)
            {
                Trace.WriteLine("[SDR][ERROR] DeviceUpgradeRules.parseCuXml: Directory path is too long. Message: " + ex.Message);
            }
            catch (DirectoryNotFoundException ex)
            {
                Trace.WriteLine("[SDR][ERROR] DeviceUpgradeRules.parseCuXml: Error occurred while loading the xml doc. Message: " + ex.Message);
            }
            catch (UnauthorizedAccessException ex)
            {
                Trace.WriteLine("[SDR][ERROR] DeviceUpgradeRules.parseCuXml: Error occurred while loading the xml doc. Message: " + ex.Message);
            }
            catch (NotSupportedException ex)
            {
                Trace.WriteLine("[SDR][ERROR] DeviceUpgradeRules.parseCuXml: Error occurred while appending child to XmlWriter. Message: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Any string Version.TryParse rejects, such as a single component like "4", makes the
        /// entry a miss. A source below the entry's minimum means no conversion, and an entry
        /// without a transsteps child gives false; otherwise CheckTransformationSteps decides.
        /// </summary>
        private bool CollectTransformationRules(string sourceFW, string targetFW, XmlNode xmlNode)
        {
            Version fwVersion;
            Version minFwVersion;
            Version ToFwVersion;
            string minfw = xmlNode.Attributes[ChangeDeviceConstants.s_XmlAttributeMinver].Value;
            if (!Version.TryParse(sourceFW, out fwVersion))
            {
                return false;
            }

            if (!Version.TryParse(minfw, out minFwVersion))
            {
                return false;
            }
            if (!Version.TryParse(targetFW, out ToFwVersion))
            {
                return false;
            }
            // Parse all versions not only the find from xml: f.e. fw=4.5 , ver defined for FW 2.4 -> 4.1 . 
            // Only list style upgrading is supported currently
            if (fwVersion < minFwVersion)
            {
                Trace.TraceInformation("[SDR] ChangeDevice is not possible. source FW {0} < min FW {1}.", sourceFW, minfw);
                return false;
            }
            XmlNode steps = xmlNode.SelectSingleNode(ChangeDeviceConstants.s_XmlNodeTranssteps);
            if (steps == null)
            {
                return false;
            }
            Trace.TraceInformation("[SDR] ChangeDevice source FW {0} , target FW {1}.", sourceFW, targetFW);
            //have to be 1 : n ( list style )
            return CheckTransformationSteps(steps, fwVersion, ToFwVersion);
        }
        /// <summary>
        /// Steps are walked in document order only. Every step whose source version is at or above
        /// the device's source version adds all its scripts, and the walk ends with true at the
        /// first step whose target equals the requested one. Example: source 4.5, target 4.7, steps
        /// 4.4-&gt;4.5, 4.5-&gt;4.6, 4.6-&gt;4.7: the first is skipped, the next two add scripts,
        /// the third returns true. When no step reaches the target, false is returned but the rules
        /// already added stay in the list.
        /// </summary>
        private bool CheckTransformationSteps(XmlNode transSteps, Version sourceFwVersion, Version targerFwVersion)
        {
            foreach (XmlNode step in transSteps.ChildNodes)
            {
                Version TargetVersion, SourceVersion;
                if (XmlNodeType.Element == step.NodeType && ChangeDeviceConstants.s_XmlNodeTransstep == step.Name)
                {
                    // An unparsable version in any step ends the whole walk with false, even after
                    // earlier steps added rules.
                    if (!Version.TryParse(step.Attributes[ChangeDeviceConstants.s_XmlAttributeSourcever].Value, out SourceVersion))
                    {
                        return false;
                    }

                    if (!Version.TryParse(step.Attributes[ChangeDeviceConstants.s_XmlAttributeTargetver].Value, out TargetVersion))
                    {
                        return false;
                    }

                    // if step is relevant for the current fw version
                    if (SourceVersion >= sourceFwVersion)
                    {
                        // Order restarts at 0 in each step, so a rule is placed by TargetVersion
                        // together with Order.
                        int order = 0;
                        foreach (XmlNode transscripts in step.ChildNodes)
                        {
                            //scripts nodes following transstep node
                            if (XmlNodeType.Element == transscripts.NodeType && ChangeDeviceConstants.s_XmlNodeScript == transscripts.Name)
                            {
                                string _lang = transscripts.Attributes[ChangeDeviceConstants.s_XmlAttributeLang].Value;
                                string _type = transscripts.Attributes[ChangeDeviceConstants.s_XmlAttributeType].Value;
                                string _name = transscripts.Attributes[ChangeDeviceConstants.s_XmlAttributeName].Value;
                                AddUpgradeRule(_lang, _type, _name, TargetVersion, order++);
                            }
                        }

                        // if the target fw is reach we got the steps
                        if (TargetVersion == targerFwVersion)
                        {
                            // Version equality compares every component, so "4.7" and "4.7.0"
                            // differ; the target string and the targetver attribute must use the
                            // same form.
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// lang and type must match the constants exactly; any other value throws ArgumentException
        /// before the rule is added, and parseCuXml does not catch it, so the whole Start call
        /// fails.
        /// </summary>
        private void AddUpgradeRule(string lang, string type, string name, Version targetVersion, int order)
        {
            UpgradeRule rule = new UpgradeRule();

            rule.Name = name;
            rule.TargetVersion = targetVersion;
            rule.Order = order;
            switch (lang)
            {
                case ChangeDeviceConstants.s_XmlLangAttributeValueXsl:
                    rule.Lang = Language.xsl;
                    break;
                case ChangeDeviceConstants.s_XmlLangAttributeValueMdd:
                    rule.Lang = Language.mdd;
                    break;
                default:
                    throw new ArgumentException(string.Format("Invalid language value in lang attribute {0}", lang));
            }
            switch (type)
            {
                case ChangeDeviceConstants.s_XmlTypeAttributeValueIConfig:
                    rule.Type = Type.IConfig;
                    break;
                case ChangeDeviceConstants.s_XmlTypeAttributeValueISymbol:
                    rule.Type = Type.ISymbol;
                    break;
                case ChangeDeviceConstants.s_XmlTypeAttributeValueObject:
                    rule.Type = Type.Object;
                    break;
                default:
                    throw new ArgumentException(string.Format("Invalid language value in type attribute {0}", type));
            }


            // No check is made for a rule with the same name or version already in the list.
            UpgradeRules.Add(rule);
        }

        /// <summary>
        /// Data for one script found in a step: its mapped lang and type, its name, the target
        /// version of the step that listed it and its position within that step.
        /// </summary>
        public class UpgradeRule
        {
            public Language Lang { get; set; }
            /// <summary>
            /// Inside DeviceUpgradeRules, Type names the nested enum below, not System.Type.
            /// </summary>
            public Type Type { get; set; }
            public string Name { get; set; }
            public Version TargetVersion { get; set; }
            public int Order { get; set; }

            public override string ToString()
            {
                return string.Format("[SDR] TargetVersion: {0}, Order: {1}, Lang: {2}, Name: {3}", TargetVersion, Order, Lang, Name);
            }
        }
        public enum Language
        {
            xsl,
            mdd
        }
        public enum Type
        {
            IConfig,
            ISymbol,
            Object
        }
        /// <summary>
        /// Filled only by AddUpgradeRule and never cleared here, so rules accumulate across files
        /// and across Start calls.
        /// </summary>
        List<UpgradeRule> m_upgradeRules = new List<UpgradeRule>();
    }
}
