/*
 * Checks the offline upgrade harness end to end. It seeds a temporary desktop with one device's
 * exported ISymbol.xml in the Before and After folders, then runs the plugin against a newer
 * target device. Finally it checks that the Roll1 result folder holds both exports and four text
 * reports.
 */
using System;
using System.IO;
using System.Linq;
using ExampleHost;
using Siemens.MC.Drives.Edd.EddAccess;
using Siemens.Simatic.HwConfiguration.Basics.Basics;
using Xunit;
using static Siemens.MC.Drives.Edd.ChangeDevice.Tests.Devices;

namespace Siemens.MC.Drives.Edd.ChangeDevice.Tests
{
    /// <summary>
    /// The offline upgrade test harness, switched on, with the desktop in a temporary folder.
    /// </summary>
    public class HarnessTests
    {
        [Fact]
        public void HarnessWritesBothExportsAndTheFourReportsUnderTheRolloutName()
        {
            // A fresh random folder per run keeps earlier results from satisfying the Single
            // lookup below.
            string desktop = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // Points the desktop at the temporary folder so the harness writes nothing to the real
            // desktop.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
            var host = new Host();
            // Source and target differ in firmware (5.1 against 5.2) and in p1120 (10 against 20),
            // so each export can be told apart.
            ConfigBase source = host.ReadDevice(Lines(s_ControlUnit, "5.1", "param p1120 System.Single 10 10"));
            ConfigBase target = host.ReadDevice(Lines(s_ControlUnit, "5.2", "param p1120 System.Single 20 10"));
            var sourceExport = new ExportedDevice(source.Device.Parameters);
            sourceExport.Export();
            foreach (string side in new[] { "Before", "After" })
            {
                // The same source export goes into both Before and After under
                // XML_Roll1/Control_Unit; the harness starts from these files.
                string folder = Directory.CreateDirectory(Path.Combine(desktop, "HochrustenProjects", "Hochruesten_Starter_projects", side, "XML_Roll1", "Control_Unit")).FullName;
                sourceExport.ExportedParameters.Save(Path.Combine(folder, "ISymbol.xml"));
            }

            var plugin = new OfflineUpgradeTestPlugin(true);
            plugin.Init(source);
            plugin.WriteExportedDevice(sourceExport);
            // The target's unfiltered parameters become the "After" side of the comparison.
            plugin.ExportResults(new EddVariantAccess().GetAllParametersNonFilteredCollector(target));

            // The exact name "Roll1" does not match the XML_Roll1 seed folders, so Single demands
            // exactly one result folder.
            string result = Directory.GetDirectories(desktop, "Roll1", SearchOption.AllDirectories).Single();
            Assert.Contains("Value=\"10\"", File.ReadAllText(Path.Combine(result, "Before", "ISymbol.xml")));
            Assert.Contains("Value=\"20\"", File.ReadAllText(Path.Combine(result, "After", "ISymbol.xml")));
            // Four reports; the two that compare the new device's export show its p1120.
            string[] reports = Directory.GetFiles(result, "*.txt").Select(File.ReadAllText).ToArray();
            Assert.Equal(4, reports.Length);
            Assert.Equal(2, reports.Count(report => report.Contains("Name:p1120, Value:20")));
        }
    }
}
