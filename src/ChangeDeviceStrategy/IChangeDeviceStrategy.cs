/*
 * Strategy created from the source config; Execute acts on source and target and reports through
 * the feedback service.
 */
using Siemens.MC.Drives.Edd.Common;
using Siemens.Simatic.HwConfiguration.Basics.Basics;

namespace Siemens.MC.Drives.Edd.ChangeDevice.ChangeDeviceStrategy
{
	internal interface IChangeDeviceStrategy
	{
		void Execute(IConfigBase sourceConfigBase, IConfigBase targetConfigBase, ChangeDeviceFeedbackService feedbackService);
	}
}
