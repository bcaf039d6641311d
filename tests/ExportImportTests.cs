/*
 * Checks parameter export and import on devices read through the example Host. Export turns a 5.1
 * control unit with extra lines into an ExportedDevice, and the tests check which parameters reach
 * its XML, how their values are written and how ExportParamComposite reads them back. Other tests
 * run an XSL rule whose file is missing and push refused values through a full exchange. The last
 * two check ExportParam equality and the text report Compare writes for two exports.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using ExampleHost;
using Siemens.MC.Drives.Edd.EddAccess;
using Siemens.Simatic.HwConfiguration.Basics.Basics;
using Siemens.Simatic.HwConfiguration.Basics.Basics.Actions;
using Xunit;
using static Siemens.MC.Drives.Edd.ChangeDevice.Tests.Devices;

namespace Siemens.MC.Drives.Edd.ChangeDevice.Tests
{
    /// <summary>
    /// The export, the import's outcomes, the exported parameters read back and their comparison.
    /// </summary>
    public class ExportImportTests
    {
        static ExportedDevice Export(params string[] lines)
        {
            // Each call uses a fresh Host, and every device also carries p108[0] from Lines.
            var export = new ExportedDevice(new Host().ReadDevice(Lines(s_ControlUnit, "5.1", lines)).Device.Parameters);
            export.Export();
            return export;
        }

        [Fact]
        public void ExportHoldsTheWritableParametersWithArraysUnderMembers()
        {
            // r722 is left out of the expected names while p840, wired to it by the bico line, is
            // kept. An array's name comes before its members.
            ExportedDevice export = Export("param p108[1] System.UInt32 7 0", "param r722 System.UInt32 5 0", "bico p840 r722", "param p1 System.String 2.0 0");
            Assert.Equal(new[] { "p108", "p108[0]", "p108[1]", "p840", "p1" }, export.ExportedParameterNames);
            XmlDocument document = export.ExportedParameters;
            // p108[0] from Lines and p108[1] from this call are the two members.
            Assert.Equal(2, document.SelectNodes("ISymbol/Default_Symbols/Symbol[@Name='p108']/Members/Symbol").Count);
            // A BICO input takes its connected parameter's value; a trailing ".0" is dropped.
            Assert.Equal("5", document.SelectSingleNode("//Symbol[@Name='p840']/Value/@Value").Value);
            Assert.Equal("2", document.SelectSingleNode("//Symbol[@Name='p1']/Value/@Value").Value);

            // Reads the XML back into one ExportParam per top-level name, with each array's
            // members under Childs keyed by their full names.
            Dictionary<string, ExportParam> parameters = new ExportParamComposite().Composite(document);
            Assert.True(parameters["p108"].IsCompound());
            Assert.Equal("7", parameters["p108"].Childs["p108[1]"].Value);
            Assert.Equal("System.UInt32", parameters["p840"].TypeName);
            Assert.False(parameters["p840"].IsCompound());
        }

        [Fact]
        public void AnXslRuleWithoutItsFileFails()
        {
            var rule = new DeviceUpgradeRules.UpgradeRule { Lang = DeviceUpgradeRules.Language.xsl, Type = DeviceUpgradeRules.Type.ISymbol, Name = "xsl\\missing.xsl" };
            // The missing file surfaces as FileNotFoundException from the rule run instead of
            // being skipped.
            Assert.Throws<FileNotFoundException>(() => Export().ExecuteXsltRulesOnExportedData(new[] { rule }, "5.2"));
        }

        [Fact]
        public void AnInvalidValueIsImportedAsTheDefaultWithAWarning()
        {
            var host = new Host();
            // The source's 2000 cannot be set here, so p1120 is expected to end at 10, the target
            // line's second number, and not at 2000 or 5.
            ConfigBase target = host.ReadDevice(Lines(s_ControlUnit, "5.2", "param p1120 System.Single 5 10 0 1000"));
            ExchangeActionData data = host.Exchange(host.ReadDevice(Lines(s_ControlUnit, "5.1", "param p1120 System.Single 2000 10")), target);
            Assert.Equal(10f, target.Device.Parameters[1].ReadValue());
            // The warning names the refused value and the parameter, and the summary switches to
            // the with-warnings message.
            Assert.Equal(new[] { "IDS_UPGRADE_COMPLETE_WITH_WARNS warning Roll1, Drive_1, V5.1, V5.2", "IDS_IM_WAR_SET_PARAM ActionNotAllowed 2000, p1120", "IDS_MSG_PLEASEDOWNLOAD success" },
                host.WorkingContext.Log);
            // One refused value is enough to make the whole exchange ActionNotAllowed.
            Assert.Equal(ActionReturnCode.ActionNotAllowed, data.ReturnCode);
        }

        [Fact]
        public void AnInvalidConfigurationWordStopsTheUpgrade()
        {
            var host = new Host();
            ConfigBase target = host.ReadDevice(Lines(s_ControlUnit, "5.2"));
            ((EddItemBase)target.Device.Parameters[0].ChildList[0]).Maximum = 1000;
            // The cap set just above is on p108[0], which already holds 74565 from Lines.
            ExchangeActionData data = host.Exchange(host.ReadDevice(Lines(s_ControlUnit, "5.1")), target);
            // Only the not-complete message is logged, without the device name and with no
            // download prompt after it.
            Assert.Equal(new[] { "IDS_UPGRADE_NOT_COMPLETE error Roll1, V5.1, V5.2" }, host.WorkingContext.Log);
            Assert.Equal(ActionReturnCode.error, data.ReturnCode);
        }

        [Fact]
        public void ExportParamsCompareByNameAndValueAndDeeplyByTypeToo()
        {
            var five = new ExportParam("p1", "DDC_VARIABLE", "Single", "5", "System.Single");
            var fiveAsInt = new ExportParam("p1", "DDC_VARIABLE", "Int32", "5", "System.Int32");
            // Equals compares name and value text only, so the Single and Int32 fives match, while
            // isDeepEqual also compares the type.
            Assert.True(five.Equals(fiveAsInt));
            Assert.False(five.isDeepEqual(fiveAsInt));
            // Values are compared as text, so 5 and 5.0 differ.
            Assert.False(five.Equals(new ExportParam("p1", "DDC_VARIABLE", "Single", "5.0", "System.Single")));

            var array = new ExportParam("p2", "DDC_ARRAY", "Single");
            array.Childs.Add("p2[0]", five);
            var arrayOfFivePointZero = new ExportParam("p2", "DDC_ARRAY", "Single");
            arrayOfFivePointZero.Childs.Add("p2[0]", new ExportParam("p1", "DDC_VARIABLE", "Single", "5.0", "System.Single"));
            // The arrays compare equal although their children hold 5 and 5.0, so compound Equals
            // does not go by child values.
            Assert.True(array.Equals(arrayOfFivePointZero));
        }

        [Fact]
        public void CompareReportsOneSidedNamesClassTypePairsAndValueDifferences()
        {
            // A fresh random folder keeps reports from earlier runs out of the way.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            new Compare().Execute(Export("param p108[1] System.UInt32 7 0", "param p1 System.Single 1 0", "param p2 System.Int32 2 0").ExportedParameters,
                Export("param p108[1] System.UInt32 8 0", "param p1 System.Single 3 0", "param p3 System.Int32 2 0").ExportedParameters, folder, "a", "b");
            // The report is named a_b.txt after the two labels. Lines starting with # are dropped
            // and indents trimmed before comparing.
            string[] report = File.ReadAllLines(Path.Combine(folder, "a_b.txt")).Where(line => !line.StartsWith("#")).Select(line => line.Trim()).ToArray();
            // p108 is listed whole, p108[0] included, though only p108[1] differs. Pairs are
            // listed per file, simple and compound apart.
            Assert.Equal(new[]
            {
                "Parameters which are only in", "File: a", "Parameter Name: p2",
                "Parameters which are only in", "File: b", "Parameter Name: p3",
                "SYMBOLCLASS, TYPESPEC pairs for SIMPLE parameters", "File: a", "Parameter SymbolClass:DDC_VARIABLE, TypeSpec:Single", "Parameter SymbolClass:DDC_VARIABLE, TypeSpec:Int32",
                "Parameter SymbolClass:DDC_VARIABLE, TypeSpec:UInt32",
                "SYMBOLCLASS, TYPESPEC pairs for COMPOUND parameters", "File: a", "Parameter SymbolClass:DDC_ARRAY, TypeSpec:UInt32",
                "SYMBOLCLASS, TYPESPEC pairs for SIMPLE parameters", "File: b", "Parameter SymbolClass:DDC_VARIABLE, TypeSpec:Single", "Parameter SymbolClass:DDC_VARIABLE, TypeSpec:Int32",
                "Parameter SymbolClass:DDC_VARIABLE, TypeSpec:UInt32",
                "SYMBOLCLASS, TYPESPEC pairs for COMPOUND parameters", "File: b", "Parameter SymbolClass:DDC_ARRAY, TypeSpec:UInt32",
                "PARAMETER DIFFERENCES",
                "Parameter values", "File: a", "Name:p1, Value:1, TypeName:System.Single, SymbolClass:DDC_VARIABLE, TypeSpec:Single, ChildCount:0",
                "Compound parameter:p108", "Name:p108[0], Value:74565, TypeName:System.UInt32, SymbolClass:DDC_VARIABLE, TypeSpec:UInt32, ChildCount:0",
                "Name:p108[1], Value:7, TypeName:System.UInt32, SymbolClass:DDC_VARIABLE, TypeSpec:UInt32, ChildCount:0", "",
                "Parameter values", "File: b", "Name:p1, Value:3, TypeName:System.Single, SymbolClass:DDC_VARIABLE, TypeSpec:Single, ChildCount:0",
                "Compound parameter:p108", "Name:p108[0], Value:74565, TypeName:System.UInt32, SymbolClass:DDC_VARIABLE, TypeSpec:UInt32, ChildCount:0",
                "Name:p108[1], Value:8, TypeName:System.UInt32, SymbolClass:DDC_VARIABLE, TypeSpec:UInt32, ChildCount:0", ""
            }, report);
        }
    }
}
