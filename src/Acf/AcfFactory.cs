/*
 * Overrides the base factory's creation hook so that it yields a new AcfFactory on each call.
 */
using Siemens.MC.Drives.Edd.Common;

namespace Siemens.MC.Drives.Edd.ChangeDevice.Acf
{
    class AcfFactory : AcfFactoryBase
    {
        protected override AcfFactoryBase CreateFactory()
        {
            return new AcfFactory();
        }
    }
}
