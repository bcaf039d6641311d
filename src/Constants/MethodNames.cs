/*
 * Name under which the exchange availability check is registered and unregistered.
 */
namespace Siemens.MC.Drives.Edd.ChangeDevice.Constants
{
	static class MethodNames
	{
		internal const string s_CheckExchangeAvailable = "CheckExchangeAvailable";
	}
}
