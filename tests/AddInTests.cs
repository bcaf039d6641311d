/*
 * Drives the add-in through the example Host the way the host program would. Each test builds a
 * fresh Host and reads devices from the lines built by Devices.Lines. It then calls the check
 * multicast method, raises exchange init or runs a whole exchange, and asserts on return codes,
 * feedback logs, attributes and parameter values. RunInit raises exchange init with a chosen role
 * and check-only flag and then runs the post-exchange step itself, so each half can be seen apart.
 * One test starts the built ExampleHost.exe as a separate Mono process and compares its printed
 * output line by line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ExampleHost;
using Siemens.MC.Drives.Edd.ChangeDevice.Acf;
using Siemens.MC.Drives.Edd.ChangeDevice.ChangeDeviceStrategy;
using Siemens.MC.Drives.Edd.Common;
using Siemens.Simatic.HwConfiguration.Basics.Basics;
using Siemens.Simatic.HwConfiguration.Basics.Basics.Actions;
using Siemens.Simatic.HwConfiguration.Basics.Meta;
using Xunit;
using static Siemens.MC.Drives.Edd.ChangeDevice.Tests.Devices;

namespace Siemens.MC.Drives.Edd.ChangeDevice.Tests
{
    /// <summary>
    /// The add-in as the host loads and drives it (the example's Host).
    /// </summary>
    public class AddInTests
    {
        /// <summary>
        /// Raises a real or check-only exchange init for the device in the role, with no exchange
        /// item, and runs the post-exchange step: Error when the add-in registered it.
        /// </summary>
        static ActionReturnCode RunInit(Host host, IConfigObject device, bool isCheckOnly, ActionObjectRoles roles, string context = null)
        {
            // No Item is set, so only the current object and the roles describe the exchange.
            var data = new ExchangeActionData { CurrentObject = device, Roles = roles, FeedbackContext = new FeedbackContext(context) };
            var manager = new ActionManager(isCheckOnly);
            // The add-in sees this only through the project's ExchangeInit event, and it gets this
            // manager, which the next line asks to run the post-exchange step.
            host.Project.BaseActions.RaiseExchangeInit(new ActionInitEventArgs(data, manager));
            // When nothing is registered for this step, the tests expect the return code to read
            // success; an unhooked or check-only run shows that way.
            manager.RunStep((int)StepNos.EXCHANGE_POST_EXCHANGE, data);
            return data.ReturnCode;
        }

        [Fact]
        public void AddInIsLoadedThroughItsFactoryAndPrepareRemoveUnhooksIt()
        {
            var host = new Host();
            Assert.IsType<AcfMcDrivesEddChangeDevice>(host.AddIn);
            ConfigBase device = host.ReadDevice(Lines(s_ControlUnit, "5.1"));
            Assert.True(host.CheckExchange(device, device));
            // A real run in role Self gives Error, which shows that the add-in hooked ExchangeInit
            // and left a post-exchange step.
            Assert.Equal(ActionReturnCode.Error, RunInit(host, device, false, ActionObjectRoles.Self));

            // After PrepareRemove both hooks are gone: the check turns false and the init falls
            // back to success.
            host.AddIn.PrepareRemove(host.Manager);
            Assert.False(host.CheckExchange(device, device));
            Assert.Equal(ActionReturnCode.success, RunInit(host, device, false, ActionObjectRoles.Self));

            // The check was registered with priority 4000: only that registration removes it.
            host = new Host();
            // A new delegate for the same static method equals the registered one, and Tuple
            // equality compares each item, so this Remove matches. Any other priority would leave
            // the check in place.
            host.Project.BaseActions.UnregisterMulticastMethod("CheckExchangeAvailable", 4000, AcfMcDrivesEddChangeDevice.BaseActionsCheckExchangeAvailable);
            Assert.False(host.CheckExchange(device, device));
        }

        [Fact]
        public void OnlineDeviceIsRefusedWithNoTypeOffered()
        {
            var host = new Host();
            ConfigBase online = host.ReadDevice(Lines(s_ControlUnit, "5.1", "online"));
            // The method is called directly so the test can see the type list the add-in empties
            // and the boxed false it leaves in ReturnValue.
            var check = new MethodData(online);
            check.Arguments["ExchangeConfigObjectTypes"] = new List<IConfigObjectTypeInfo> { online.ConfigObjectType };
            host.Project.BaseActions.CallMulticastMethod("CheckExchangeAvailable", check);
            Assert.Equal(false, check.ReturnValue);
            Assert.Empty((List<IConfigObjectTypeInfo>)check.Arguments["ExchangeConfigObjectTypes"]);
            // With the offline device first and the online one second the check passes, so the
            // refusal follows the first argument's online state.
            Assert.True(host.CheckExchange(host.ReadDevice(Lines(s_ControlUnit, "5.1", "offline")), online));
        }

        /// <summary>
        /// The first row changes the control unit's order number and moves it to 5.2, and a
        /// firmware warning is expected. The second changes the compact's order number on the same
        /// firmware, and a power module warning is expected. The third changes nothing, and nothing
        /// is logged.
        /// </summary>
        [Theory]
        [InlineData(s_ControlUnit, "5.1", "Drives\\ControlUnit\\6XX1234-5AB01-0AA1", "5.2", "IDS_WARN_FW_CHANGE_READ_PARAMS_RESET UnexpectedResult")]
        [InlineData(s_Compact, "5.1", "Drives\\Compact\\6XX2000-1AB01-0AA1", "5.1", "IDS_WARN_PM_CHANGE_PARAMS_FOLGE UnexpectedResult")]
        [InlineData(s_Compact, "5.1", s_Compact, "5.1", null)]
        public void ExchangeInitWarnsOfFirmwareAndPowerModuleChanges(string sourceType, string sourceFirmware, string targetType, string targetFirmware, string warning)
        {
            var host = new Host();
            ExchangeActionData data = host.Exchange(host.ReadDevice(Lines(sourceType, sourceFirmware)), host.ReadDevice(Lines(targetType, targetFirmware)));
            Assert.Equal(warning == null ? new string[0] : new[] { warning }, data.FeedbackContext.Log);
        }

        [Fact]
        public void ExchangeInitWarnsOnlyForDeviceTypeChangesAndRegistersOnlyRealRunsOfItself()
        {
            var host = new Host();
            ConfigBase device = host.ReadDevice(Lines(s_ControlUnit, "5.1"));
            // The item targets the device itself with its own type, under a firmware-change
            // context, so there is no device type change to warn of.
            var data = new ExchangeActionData
            {
                CurrentObject = device,
                Roles = ActionObjectRoles.Self,
                Item = new ExchangeItem { Target = device, ConfigObjectType = new ConfigObjectTypeInfo(s_ControlUnit) },
                FeedbackContext = new FeedbackContext("Hwcn.ChangeFirmware")
            };
            host.Project.BaseActions.RaiseExchangeInit(new ActionInitEventArgs(data, new ActionManager(true)));
            Assert.Empty(data.FeedbackContext.Log);

            // Neither a check-only run nor a real run in role None leaves a step that turns the
            // result into Error.
            Assert.Equal(ActionReturnCode.success, RunInit(host, device, true, ActionObjectRoles.Self));
            Assert.Equal(ActionReturnCode.success, RunInit(host, device, false, ActionObjectRoles.None));
        }

        /// <summary>
        /// A target with DPVersionRunning takes the source's 4711. One already holding 9 keeps 9.
        /// One without DPVersionRunning gets nothing, so the default "(none)" is read.
        /// </summary>
        [Theory]
        [InlineData("attribute DPVersionRunning", "4711")]
        [InlineData("attribute DPVersionRunning,attribute UniqueSlaveId 9", "9")]
        [InlineData("attribute Other", "(none)")]
        public void PostExchangeCarriesTheSlaveIdOverAndClearsTheConnectionPath(string targetAttributes, string slaveId)
        {
            var host = new Host();
            ConfigBase source = host.ReadDevice(Lines(s_ControlUnit, "5.1", "attribute UniqueSlaveId 4711"));
            ConfigBase target = host.ReadDevice(Lines(s_ControlUnit, "5.2", targetAttributes.Split(',')));
            // The path is set first so that the exchange can be seen to remove it.
            host.Connections.SetTargetConnectionPath(target, "PN/IE_1/Drive_1");
            ExchangeActionData data = host.Exchange(source, target);
            Assert.Equal(slaveId, target.AttributeAccess.GetAnyAttribute("UniqueSlaveId", null, "(none)"));
            Assert.Null(host.Connections.GetTargetConnectionPath(target));
            Assert.Equal(ActionReturnCode.success, data.ReturnCode);
            Assert.Equal(new[] { "IDS_UPGRADE_COMPLETE success Roll1, Drive_1, V5.1, V5.2", "IDS_MSG_PLEASEDOWNLOAD success" }, host.WorkingContext.Log);
        }

        /// <summary>
        /// 4293993301 is 0xFFF00000 + 0x12355 and 4293918725 is 0xFFF00000 + 5, matching the two
        /// derivations in the comment below.
        /// </summary>
        [Theory]
        [InlineData("source.txt", "4293993301")]
        [InlineData("source-top-bit.txt", "4293918725")]
        public void FirmwareUpgradeAppliesTheRulesFromData(string source, string p108)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up to the folder holding ChangeDevice.slnx. If there is none, GetDirectoryName
            // reaches null and Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "ChangeDevice.slnx")))
            {
                root = Path.GetDirectoryName(root);
            }
            var start = new ProcessStartInfo("mono", string.Format("\"{0}/bin/ExampleHost.exe\" \"{0}/tests/data/{1}\" \"{0}/tests/data/target.txt\"", root, source))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // Lets Mono map Windows-style paths, with backslashes and any letter case, onto the
            // file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            string output;
            using (Process example = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // output pipe.
                output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
            }
            // p108[0]: 0xFFF from the target, the low 20 bits of the source's word + 16 from its
            // IConfig rule (0xABC12345 gives 0x12355; 0x7FFFFFF5 + 16 passes int.MaxValue, 0x00005).
            Assert.Equal(string.Join(Environment.NewLine,
                "exchange allowed: True",
                "exchange init: IDS_WARN_FW_CHANGE_READ_PARAMS_RESET UnexpectedResult",
                "after exchange: IDS_UPGRADE_COMPLETE success Roll1, Drive_1, V5.1, V5.2",
                "after exchange: IDS_MSG_PLEASEDOWNLOAD success",
                "post-exchange return code: success",
                "p108[0] = " + p108,
                "p1120 = 20",
                "p1300 = 0",
                "r20 = 0",
                "mdd methods run: AfterUpgrade",
                "UniqueSlaveId: (none)",
                "connection path: (none)", ""), output);
        }

        [Fact]
        public void CompactDriveKeepsItsPowerModuleCode()
        {
            // Lines puts the p108 array first, so in each device p201 is Parameters[1] and p1120
            // is Parameters[2].
            string[] source = { "param p201 System.UInt16 100 0", "param p1120 System.Single 50 10" };
            string[] target = { "param p201 System.UInt16 200 0", "param p1120 System.Single 10 10" };
            var host = new Host();
            ConfigBase device = host.ReadDevice(Lines(s_Compact, "5.1", target));
            host.Exchange(host.ReadDevice(Lines(s_Compact, "5.1", source)), device);
            Assert.Equal(new[] { "IDS_COMPACT_DEVICE_PMCHANGEONLY_COMPLETE success Roll1", "IDS_MSG_IBN success" }, host.WorkingContext.Log);
            // With the same type and firmware only the power module changes, and the target keeps
            // its own p1120 of 10.
            Assert.Equal(10f, device.Device.Parameters[2].ReadValue());

            host = new Host();
            // Another order number on 5.2 makes this an upgrade with a power module change, which
            // adds the download prompt.
            device = host.ReadDevice(Lines("Drives\\Compact\\6XX2000-1AB01-0AA1", "5.2", target));
            host.Exchange(host.ReadDevice(Lines(s_Compact, "5.1", source)), device);
            Assert.Equal(new[] { "IDS_COMPACT_DEVICE_UPGRADE_PMCHANGE_COMPLETE success Roll1, Drive_1, V5.1, V5.2", "IDS_MSG_PLEASEDOWNLOAD success", "IDS_MSG_IBN success" }, host.WorkingContext.Log);
            // The target's p201 of 200 stays, while p1120 takes the source's 50.
            Assert.Equal((ushort)200, device.Device.Parameters[1].ReadValue());
            Assert.Equal(50f, device.Device.Parameters[2].ReadValue());

            // Without a p201 to restore, the upgrade's messages are dropped and the exchange fails.
            var feedback = new ChangeDeviceFeedbackService(host.WorkingContext);
            host.WorkingContext.Log.Clear();
            // The source has a p201 but this target has none.
            Assert.Throws<InvalidOperationException>(() => new CompactDriveChangeDeviceStrategy().Execute(
                host.ReadDevice(Lines(s_Compact, "5.1", source)), host.ReadDevice(Lines(s_Compact, "5.2")), feedback));
            feedback.LogResult();
            Assert.Empty(host.WorkingContext.Log);
        }
    }
}
