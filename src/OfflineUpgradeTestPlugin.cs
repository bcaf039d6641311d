using System;
using System.Diagnostics;
using System.IO;
using Siemens.Automation.Basics.Xml;
using Siemens.MC.Drives.Edd.EddAccess;
using Siemens.Simatic.HwConfiguration.Basics.Basics;
using Version = Siemens.Simatic.HwConfiguration.Basics.Basics.Version;
using System.Xml;
using Siemens.Automation.CommonServices;

namespace Siemens.MC.Drives.Edd.ChangeDevice
{
    /// <summary>
    /// Test harness for the firmware upgrade: when enabled it saves the source and target exports
    /// to the desktop and compares them with the Starter exports stored under the same rollout
    /// name. When disabled, every member returns at once and writes nothing.
    /// </summary>
    class OfflineUpgradeTestPlugin
    {
        /// <summary>
        /// Set only in the constructor, so a single instance is either fully active or fully inert
        /// for its whole life.
        /// </summary>
        public Boolean TestEnabled { private set; get; }

        /// <summary>
        /// Constructor for OfflineUpgradeTestPlugin
        /// </summary>
        /// <param name="isEnabled">Input bool value that the test harness is enabled or not</param>
        internal OfflineUpgradeTestPlugin(Boolean isEnabled)
        {
            TestEnabled = isEnabled;
           
        }

        /// <summary>
        /// These paths stay null until Init succeeds; the later methods use them without checking,
        /// so Init must run first.
        /// </summary>
        string startdriveProjectBeforePath;
        string startdriveProjectBeforeFilePath;
        string startdriveProjectAfterPath;
        string startdriveProjectAfterFilePath;
        string starterProjectBeforeFilePath;
        string starterProjectAfterFilePath;
        string compareResultPath;

        /// <summary>
        /// Calculate the folder and file paths for source/target exports
        /// </summary>
        /// <param name="sourceConfigBase"></param>
        internal void Init(IConfigObject sourceConfigBase)
        {
            if (!TestEnabled)
                return;
 
            // Any exception other than the ones caught below propagates to the caller. This
            // includes an ArgumentOutOfRangeException from Substring when the config object text
            // has no ':' or '/'.
            try
            {
                string mydocPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);

                // The rollout name is the text after ": " and before the first '/'. For example,
                // "Proj: Roll1/Drive" gives a start of 4 + 2 = 6 and a length of 11 - (2 + 4) = 5,
                // which yields "Roll1".
                String confObj = sourceConfigBase.ConfigObject.ToString();
                //Note: Use this line to get the rollout project name
                String rolloutProjName = confObj.Substring(confObj.IndexOf(':') + 2, confObj.IndexOf('/') - (2 + confObj.IndexOf(':')));

                //Each rollout is stored under its unique folder
                //Before directory
                startdriveProjectBeforePath = mydocPath + "\\HochrustenProjects\\StartDrive_projects(V13SP1)\\Result\\" + rolloutProjName + "\\Before\\";
                // The Before and After exports share one file name and are told apart only by
                // their folder.
                startdriveProjectBeforeFilePath = startdriveProjectBeforePath + "ISymbol.xml";

                //After directory
                startdriveProjectAfterPath = mydocPath + "\\HochrustenProjects\\StartDrive_projects(V13SP1)\\Result\\" + rolloutProjName + "\\After\\";
                startdriveProjectAfterFilePath = startdriveProjectAfterPath + "ISymbol.xml";

                //Starter project paths for Before and After files
                starterProjectBeforeFilePath = mydocPath + "\\HochrustenProjects\\Hochruesten_Starter_projects\\Before\\XML_" + rolloutProjName + "\\Control_Unit\\ISymbol.xml";
                starterProjectAfterFilePath = mydocPath + "\\HochrustenProjects\\Hochruesten_Starter_projects\\After\\XML_" + rolloutProjName + "\\Control_Unit\\ISymbol.xml";

                //Path of the comparison result file
                compareResultPath = mydocPath + "\\HochrustenProjects\\StartDrive_projects(V13SP1)\\Result\\" + rolloutProjName;

                // CreateDirectory also creates any missing parent folders, so the whole
                // HochrustenProjects tree is built here.
                Directory.CreateDirectory(startdriveProjectBeforePath); //If exists then do nothing
                Directory.CreateDirectory(startdriveProjectAfterPath); //If exists then do nothing

                //If the directory exists then do nothing otherwise create a directory
                if (!Directory.Exists(startdriveProjectBeforePath))
                    Directory.CreateDirectory(startdriveProjectBeforePath);

                //If the directory exists then do nothing otherwise create a directory
                if (!Directory.Exists(startdriveProjectAfterPath))
                    Directory.CreateDirectory(startdriveProjectAfterPath);
            }
            catch (PlatformNotSupportedException exception)
            {
                // Failures are only traced. The paths may then be partly set, and the later Save
                // or Load calls will fail on their own.
                Trace.WriteLine("[SDR][ERROR] OfflineUpgradeTestPlugin.Init: Error occurred while getting the folder path from desktop. Message: " + exception.Message);
            }
            catch (UnauthorizedAccessException exception)
            {
                Trace.WriteLine("[SDR][ERROR] OfflineUpgradeTestPlugin.Init: Error occurred while creating the directory. Message: " + exception.Message);
            }
            catch (PathTooLongException exception)
            {
                Trace.WriteLine("[SDR][ERROR] OfflineUpgradeTestPlugin.Init: Error occurred while creating the directory. Message: " + exception.Message);
            }
            catch (DirectoryNotFoundException exception)
            {
                Trace.WriteLine("[SDR][ERROR] OfflineUpgradeTestPlugin.Init: Error occurred while creating the directory. Message: " + exception.Message);
            }
            catch (NotSupportedException exception)
            {
                Trace.WriteLine("[SDR][ERROR] OfflineUpgradeTestPlugin.Init: Error occurred while creating the directory. Message: " + exception.Message);
            }
        }

        /// <summary>
        /// Holds the source export so ExportResults can compare it later; it is null if
        /// WriteExportedDevice never ran.
        /// </summary>
        XmlDocument sourceDeviceExported { get; set; }

        //Write the exported device XmlDocument to a file path
        internal void WriteExportedDevice(ExportedDevice exported)
        {
            if (!TestEnabled)
                return;

            // Keeps a reference to the same document that the caller transforms afterwards, so the
            // comparison may see the transformed data rather than the original source.
            sourceDeviceExported = exported.ExportedParameters;

            // This save happens before the XSLT rules run, so the file on disk holds the
            // untransformed source.
            exported.ExportedParameters.Save(startdriveProjectBeforeFilePath);
        }

        //Export the results
        internal void ExportResults(IEddVariant targetEddItem)
        {
            if (!TestEnabled)
                return;

            // Expects an item that implements IParameter; anything else throws
            // InvalidCastException here, outside the try block.
            ExportedDevice targetDeviceExport = new ExportedDevice(((IParameter)targetEddItem).ChildList);
            try
            {
                targetDeviceExport.Export();

                targetDeviceExport.ExportedParameters.Save(startdriveProjectAfterFilePath);

                //fill it up with the data
                XmlDocument targetExportDocument = targetDeviceExport.ExportedParameters;

                // The four runs below write into the same result folder, and each pair is
                // identified by the two labels passed with it.
                Compare compObj = new Compare();

                //parameter list of exported files before data transformation
                SecureXmlDocument starterSourceDoc = new SecureXmlDocument();
                // The Starter exports must already exist on disk; a missing file ends the
                // comparison through FileNotFoundException.
                starterSourceDoc.Load(starterProjectBeforeFilePath);

                //parameter list of exported files after data transformation
                SecureXmlDocument starterTargetDoc = new SecureXmlDocument();
                starterTargetDoc.Load(starterProjectAfterFilePath);

                compObj.Execute(sourceDeviceExported, targetExportDocument, compareResultPath,
                    "StartdriveSource", "StartdriveTarget"); //Compare the startdrive source and target

                compObj.Execute(starterSourceDoc, starterTargetDoc, compareResultPath,
                    "StarterSource", "StarterTarget"); //Compare the starter source and target

                //parameter list of exported files after data transformation
                compObj.Execute(targetExportDocument, starterTargetDoc, compareResultPath,
                    "StartdriveTarget", "StarterTarget"); //Compare the startdrive target and starter target

                //parameter list of exported files before data transformation
                compObj.Execute(sourceDeviceExported, starterSourceDoc, compareResultPath,
                    "StartdriveSource", "StarterSource"); //Compare the startdrive source and starter source
            }
            catch (InvalidOperationException exception)
            {
                Trace.WriteLine("[SDR][ERROR] OfflineUpgradeTestPlugin.ExportResults: Exceptions occured while exporting the results!. Message: " + exception.Message);
            }
            catch (XmlException exception)
            {
                Trace.WriteLine("[SDR][ERROR] OfflineUpgradeTestPlugin.ExportResults: Exception occurred while exporting the results! Message: " + exception.Message);
            }
            catch (PathTooLongException exception)
            {
                Trace.WriteLine("[SDR][ERROR] OfflineUpgradeTestPlugin.ExportResults: Directory path is too long. Message: " + exception.Message);
            }
            catch (DirectoryNotFoundException exception)
            {
                Trace.WriteLine("[SDR][ERROR] OfflineUpgradeTestPlugin.ExportResults: Error occurred while loading the xml doc. Message: " + exception.Message);
            }
            catch (UnauthorizedAccessException exception)
            {
                Trace.WriteLine("[SDR][ERROR] OfflineUpgradeTestPlugin.ExportResults: Error occurred while loading the xml doc. Message: " + exception.Message);
            }
            catch (FileNotFoundException exception)
            {
                Trace.WriteLine("[SDR][ERROR] OfflineUpgradeTestPlugin.ExportResults: Error occurred while loading the xml doc. Message: " + exception.Message);
            }
            catch (NotSupportedException exception)
            {
                Trace.WriteLine("[SDR][ERROR] OfflineUpgradeTestPlugin.ExportResults: Error occurred while appending child to XmlWriter. Message: " + exception.Message);
            }
            finally
            {
                // Only clears the local reference; nothing is disposed.
                if (targetDeviceExport != null)
                    targetDeviceExport = null;
            }
        }
    }
}
