/*
 * Performs a device change for compact drives. When the firmware versions differ, it saves the
 * target's power module code number, runs the full firmware upgrade, writes that number back, and
 * adds a commissioning message if the power module also differs. When the versions match, it only
 * reports that the power module change is complete.
 */
using Siemens.MC.Drives.Edd.Common;
using Siemens.MC.Drives.Edd.EddAccess;
using Siemens.Simatic.HwConfiguration.Basics.Basics;
using Siemens.Simatic.HwConfiguration.Basics.Basics.Actions;
using System;
using System.Diagnostics;

namespace Siemens.MC.Drives.Edd.ChangeDevice.ChangeDeviceStrategy
{
    class CompactDriveChangeDeviceStrategy : IChangeDeviceStrategy
    {
        public void Execute(IConfigBase sourceConfigBase, IConfigBase targetConfigBase, ChangeDeviceFeedbackService feedbackService)
        {
            var sourceFirmware = DeviceInfo.GetFirmware(sourceConfigBase);
            var targetFirmware = DeviceInfo.GetFirmware(targetConfigBase);
            if (sourceFirmware != targetFirmware)
            {
                var eddCache = new EddVariantAccess();
                try
                {
                    // The code number is read before the upgrade so that the target's value can be
                    // written back after the upgrade has imported parameters into the target.
                    var powerModuleCodeNumber = eddCache.GetPowerModuleCodenumber(targetConfigBase);

                    var firmwareUpgradeStrategy = new FirmwareUpgradeStrategy();
                    firmwareUpgradeStrategy.Execute(sourceConfigBase, targetConfigBase, feedbackService);

                    // If the write fails, the collected result and info messages are cleared
                    // before throwing, so no upgrade success messages stay with the exception that
                    // reaches the caller.
                    if (!eddCache.SetPowerModuleCodeNumber(targetConfigBase, powerModuleCodeNumber))
                    {
                        feedbackService.RemoveResultMessages();
                        feedbackService.RemoveInfoMessages();
                        Trace.TraceError("Could not configure power module!");
                        throw new InvalidOperationException("Could not set p201 to the required value!");
                    }

                    if (!DeviceInfo.IsSamePmCompactDevice(sourceConfigBase.ConfigObjectType, targetConfigBase.ConfigObjectType))
                        feedbackService.AddMessage("IDS_MSG_IBN", ActionReturnCode.success, MessageOrder.IBNFirst);
                }
                finally
                {
                    if (eddCache != null)
                        eddCache = null;
                }
            }
            else
            {
                // With equal firmware, no parameter transfer runs, and only the completion and
                // commissioning messages are added.
                feedbackService.AddMessage("IDS_COMPACT_DEVICE_PMCHANGEONLY_COMPLETE", ActionReturnCode.success, MessageOrder.Default, DeviceInfo.GetDeviceProjectName(targetConfigBase));
                feedbackService.AddMessage("IDS_MSG_IBN", ActionReturnCode.success, MessageOrder.IBNFirst);
            }
        }
    }
}
