/*
 * Picks the change-device strategy from the source configuration: compact devices get the
 * compact-drive strategy, and every other device gets the firmware upgrade strategy.
 */
using Siemens.MC.Drives.Edd.Common;
using Siemens.Simatic.HwConfiguration.Basics.Basics;

namespace Siemens.MC.Drives.Edd.ChangeDevice.ChangeDeviceStrategy
{
    static class ChangeDeviceStrategyFactory
    {
        public static IChangeDeviceStrategy CreateChangeDeviceStrategy(IConfigBase sourceConfigBase)
        {
            if (DeviceInfo.IsCompactDevice(sourceConfigBase))
            {
                return new CompactDriveChangeDeviceStrategy();
            }

            return new FirmwareUpgradeStrategy();
        }
    }
}
