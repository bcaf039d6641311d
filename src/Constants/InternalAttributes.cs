/*
 * Attribute names on config objects; the post-exchange step checks DPVersionRunning and copies
 * UniqueSlaveId.
 */
namespace Siemens.MC.Drives.Edd.ChangeDevice.Constants
{
	static class InternalAttributes
	{
		public const string s_InterfaceOperatingMode = "InterfaceOperatingMode";
		public const string s_UniqueSlaveId = "UniqueSlaveId";
		public const string s_DPVersionRunning = "DPVersionRunning";
	}
}
