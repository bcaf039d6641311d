/*
 * Tests how DeviceUpgradeRules picks transsteps out of cvscript files. Each test writes one or
 * more transtable files, asks for the rules between two firmwares, and compares them as
 * "target:order:name" strings. The tests cover the step range, the device and minimum-firmware
 * filters, falling through to a later file, and refused script kinds.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static Siemens.MC.Drives.Edd.ChangeDevice.Tests.Devices;

namespace Siemens.MC.Drives.Edd.ChangeDevice.Tests
{
    /// <summary>
    /// DeviceUpgradeRules reading cvscript files.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// A transstep from one firmware to the next with an ISymbol and an IConfig script named
        /// "&lt;from&gt;-&lt;to&gt;/&lt;type&gt;".
        /// </summary>
        static string Step(string from, string to, string lang = "xsl")
        {
            // Step("5.0", "5.1") names its scripts 5.0-5.1/ISymbol and 5.0-5.1/IConfig; only the
            // ISymbol script takes the lang argument, and IConfig is always xsl.
            return string.Format("<transstep sourcever='{0}' targetver='{1}'><script lang='{2}' type='ISymbol' name='{0}-{1}/ISymbol'/>"
                + "<script lang='xsl' type='IConfig' name='{0}-{1}/IConfig'/></transstep>", from, to, lang);
        }

        /// <summary>
        /// Writes each cvscript (device, minver and steps) into a file and reads the rules from
        /// them for the control unit type on its way from source to target firmware.
        /// </summary>
        static string[] Rules(string sourceFirmware, string targetFirmware, params string[][] scripts)
        {
            // In each script array, element 0 is the device, element 1 is minver, and the rest are
            // step fragments joined in order.
            string[] files = scripts.Select(script =>
            {
                string file = Path.GetTempFileName();
                File.WriteAllText(file, string.Format("<transtable><targetversion device='{0}' minver='{1}'><transsteps>{2}</transsteps></targetversion></transtable>",
                    script[0], script[1], string.Concat(script.Skip(2))));
                return file;
            }).ToArray();
            var rules = new DeviceUpgradeRules();
            rules.Start(files, sourceFirmware, targetFirmware, s_ControlUnit);
            // Flattens each rule so whole results compare as plain strings.
            return rules.UpgradeRules.Select(rule => rule.TargetVersion + ":" + rule.Order + ":" + rule.Name).ToArray();
        }

        [Fact]
        public void StepsFromTheSourceFirmwareUpToTheTargetAreCollectedInOrder()
        {
            // Starting at 5.0 and ending at 5.2, the 4.9→5.0 step lies before the source and
            // 5.2→5.3 lies past the target; within each step, ISymbol gets order 0 and IConfig
            // gets order 1.
            Assert.Equal(new[] { "5.1:0:5.0-5.1/ISymbol", "5.1:1:5.0-5.1/IConfig", "5.2:0:5.1-5.2/ISymbol", "5.2:1:5.1-5.2/IConfig" },
                Rules("5.0", "5.2", new[] { s_ControlUnit, "4.0", Step("4.9", "5.0"), Step("5.0", "5.1"), Step("5.1", "5.2"), Step("5.2", "5.3") }));
        }

        /// <summary>
        /// The cases are a source below minver 5.1, a Booksize device, and a control unit with
        /// another order number.
        /// </summary>
        [Theory]
        [InlineData("5.0", s_ControlUnit, "5.1")]
        [InlineData("5.1", "Drives\\Booksize\\6XX1234-5AB01-0AA0", "5.0")]
        [InlineData("5.1", "Drives\\ControlUnit\\6XX1234-5AB02-0AA0", "5.0")]
        public void NoRulesBelowTheMinimumFirmwareOrForAnotherDevice(string sourceFirmware, string device, string minimumFirmware)
        {
            Assert.Empty(Rules(sourceFirmware, "5.2", new[] { device, minimumFirmware, Step("5.1", "5.2") }));
        }

        [Fact]
        public void OrderNumbersMatchUpToTheirVersionCharacter()
        {
            // This order number differs from the control unit type at its end; the one step still
            // yields its two rules.
            Assert.Equal(2, Rules("5.1", "5.2", new[] { "Drives\\ControlUnit\\6XX1234-5AB01-0AA3", "5.0", Step("5.1", "5.2") }).Length);
        }

        [Fact]
        public void AFileWhoseStepsNeverReachTheTargetLeadsToTheNextFile()
        {
            // The first file stops at 5.1, so reading continues into the second file for 5.1→5.2;
            // the result matches the single-file case above.
            Assert.Equal(new[] { "5.1:0:5.0-5.1/ISymbol", "5.1:1:5.0-5.1/IConfig", "5.2:0:5.1-5.2/ISymbol", "5.2:1:5.1-5.2/IConfig" },
                Rules("5.0", "5.2", new[] { s_ControlUnit, "5.0", Step("5.0", "5.1") }, new[] { s_ControlUnit, "5.0", Step("5.1", "5.2") }));
        }

        [Fact]
        public void UnknownLanguageOrTypeIsRefused()
        {
            // The "js" language and the "Block" script type each raise ArgumentException.
            Assert.Throws<ArgumentException>(() => Rules("5.1", "5.2", new[] { s_ControlUnit, "5.0", Step("5.1", "5.2", "js") }));
            Assert.Throws<ArgumentException>(() => Rules("5.1", "5.2", new[] { s_ControlUnit, "5.0", Step("5.1", "5.2").Replace("IConfig", "Block") }));
        }
    }
}
