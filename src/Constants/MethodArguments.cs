/*
 * Argument key where the exchange check stores its exchangeable type list.
 */
namespace Siemens.MC.Drives.Edd.ChangeDevice.Constants
{
	static class MethodArguments
	{
		internal const string s_ExchangeConfigObjectTypes = "ExchangeConfigObjectTypes";
	}
}
