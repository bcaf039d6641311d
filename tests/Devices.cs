using System.Linq;
using Xunit;

// The host's state (HwcnBasicsFacade.WorkingContext) is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Siemens.MC.Drives.Edd.ChangeDevice.Tests
{
    /// <summary>
    /// Device files for Host.ReadDevice, as lines.
    /// </summary>
    static class Devices
    {
        internal const string s_ControlUnit = "Drives\\ControlUnit\\6XX1234-5AB01-0AA0";
        internal const string s_Compact = "Drives\\Compact\\6XX2000-1AB01-0AA0";

        /// <summary>
        /// A device of the type (its order number the last segment) on the firmware, named
        /// Roll1/Drive_1, with p108[0] = 0x12345 and the lines given.
        /// </summary>
        internal static string[] Lines(string type, string firmware, params string[] lines)
        {
            return new[] { "type " + type, "FwVersion " + firmware, "OrderNumber " + type.Substring(type.LastIndexOf('\\') + 1),
                "project Roll1", "name Drive_1", "param p108[0] System.UInt32 74565 0" }.Concat(lines).ToArray();
        }
    }
}
