// Stand-in for the host's add-in framework (not the real one): the base of an add-in, the
// attribute that marks it and the manager the host hands to it.
using System;
using Siemens.Simatic.HwConfiguration.Basics.Basics;

namespace Siemens.Simatic.HwConfiguration.Basics.Acf
{
    /// <summary>
    /// What the host knows of an add-in.
    /// </summary>
    public interface IAcfInfo
    {
    }

    /// <summary>
    /// Marks an add-in class; the attribute is the add-in's IAcfInfo.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AcfAttribute : Attribute, IAcfInfo
    {
        public AcfAttribute(string name, int type, int major, int minor, int revision)
        {
        }
    }

    /// <summary>
    /// The host's manager of an add-in: the configuration object whose actions it hooks.
    /// </summary>
    public interface IAcfManager
    {
        IConfigObject ConfigObject { get; }
    }

    public class AcfManager : IAcfManager
    {
        public AcfManager(IConfigObject configObject)
        {
            ConfigObject = configObject;
        }

        public IConfigObject ConfigObject { get; }
    }

    /// <summary>
    /// An add-in the host creates once, initializes with InitAcf and removes after PrepareRemove.
    /// </summary>
    public abstract class AcfSingletonBase
    {
        protected readonly IAcfInfo m_AcfInfo;

        protected AcfSingletonBase(IAcfInfo acfInfo)
        {
            m_AcfInfo = acfInfo;
        }

        public virtual void InitAcf(IAcfManager acfManager)
        {
        }

        public virtual void PrepareRemove(IAcfManager acfManager)
        {
        }
    }
}
