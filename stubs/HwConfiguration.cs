// Stand-in for the host's hardware configuration framework (not the real one): configuration
// objects, base actions and the working context. It holds what the host (the example program)
// puts in and calls back what the add-in registered.
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.DomainServices;
using Siemens.Automation.ObjectFrame;
using Siemens.MC.Drives.Edd.EddAccess;
using Siemens.Simatic.HwConfiguration.Basics.Basics.Actions;
using Siemens.Simatic.HwConfiguration.Basics.Meta;

namespace Siemens.Simatic.HwConfiguration.Basics.Basics
{
    /// <summary>
    /// An object of the hardware configuration.
    /// </summary>
    public interface IConfigObject
    {
        IConfigObject ConfigObject { get; }
        IConfigObjectTypeInfo ConfigObjectType { get; }
        AttributeAccess AttributeAccess { get; }
        BaseActions BaseActions { get; }
    }

    /// <summary>
    /// A configuration object together with its core object.
    /// </summary>
    public interface IConfigBase : IConfigObject
    {
        ICoreObject CoreObject { get; }
    }

    /// <summary>
    /// A device in the project: its type, name, online state, attributes and its parameters.
    /// </summary>
    public class ConfigBase : IConfigBase, ICoreObject
    {
        public ConfigBase(IConfigObjectTypeInfo configObjectType)
        {
            ConfigObjectType = configObjectType;
            AttributeAccess = new AttributeAccess(this);
        }

        public IConfigObject ConfigObject { get { return this; } }
        public IConfigObjectTypeInfo ConfigObjectType { get; }
        public AttributeAccess AttributeAccess { get; }
        public BaseActions BaseActions { get; } = new BaseActions();
        public ICoreObject CoreObject { get { return this; } }
        public string ProjectName { get; set; }
        public string Name { get; set; }
        public bool IsOnline { get; set; }
        public EddDevice Device { get; } = new EddDevice();

        /// <summary>
        /// The host's text for the object: "Device: &lt;project&gt;/&lt;name&gt;".
        /// </summary>
        public override string ToString()
        {
            return "Device: " + ProjectName + "/" + Name;
        }
    }

    /// <summary>
    /// The attributes stored on a configuration object.
    /// </summary>
    public class AttributeAccess
    {
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public AttributeAccess(IConfigObject configObject)
        {
            ConfigObject = configObject;
        }

        public IConfigObject ConfigObject { get; }
        public ICollection<string> Attributes { get { return m_Values.Keys; } }

        public T GetAnyAttribute<T>(string name, AttributeAccessCode accessCode, T defaultValue)
        {
            return m_Values.TryGetValue(name, out object value) ? (T)value : defaultValue;
        }

        /// <summary>
        /// An existing attribute keeps its value unless overwrite is set.
        /// </summary>
        public void AddAnyAttribute<T>(string name, object attributeType, T value, bool isTransient, bool overwrite)
        {
            if (overwrite || !m_Values.ContainsKey(name))
            {
                m_Values[name] = value;
            }
        }
    }

    public delegate void MulticastMethodHandler(IMethodData methodData);

    /// <summary>
    /// The actions of a configuration object: named multicast methods and the exchange init event.
    /// </summary>
    public class BaseActions
    {
        readonly List<Tuple<string, int, MulticastMethodHandler>> m_Methods = new List<Tuple<string, int, MulticastMethodHandler>>();

        public event EventHandler<ActionInitEventArgs> ExchangeInit;

        public void RegisterMulticastMethod(string name, int priority, MulticastMethodHandler handler)
        {
            m_Methods.Add(Tuple.Create(name, priority, handler));
        }

        /// <summary>
        /// Removes the registration with the same name, priority and handler only.
        /// </summary>
        public void UnregisterMulticastMethod(string name, int priority, MulticastMethodHandler handler)
        {
            m_Methods.Remove(Tuple.Create(name, priority, handler));
        }

        /// <summary>
        /// The host's call: runs every handler registered under the name, highest priority first.
        /// </summary>
        public void CallMulticastMethod(string name, IMethodData methodData)
        {
            foreach (var method in m_Methods.Where(m => m.Item1 == name).OrderByDescending(m => m.Item2).ToList())
            {
                method.Item3(methodData);
            }
        }

        /// <summary>
        /// The host's call: raises ExchangeInit.
        /// </summary>
        public void RaiseExchangeInit(ActionInitEventArgs eventArgs)
        {
            ExchangeInit?.Invoke(this, eventArgs);
        }
    }

    /// <summary>
    /// The object, arguments and result of one multicast method call.
    /// </summary>
    public interface IMethodData
    {
        IConfigObject ConfigObject { get; }
        IDictionary<string, object> Arguments { get; }
        object ReturnValue { get; set; }
    }

    public class MethodData : IMethodData
    {
        public MethodData(IConfigObject configObject)
        {
            ConfigObject = configObject;
        }

        public IConfigObject ConfigObject { get; }
        public IDictionary<string, object> Arguments { get; } = new Dictionary<string, object>();
        public object ReturnValue { get; set; }
    }

    /// <summary>
    /// Where the add-in finds the host's working context; the host sets it.
    /// </summary>
    public static class HwcnBasicsFacade
    {
        public static IWorkingContext WorkingContext { get; set; }
    }

    /// <summary>
    /// The host's version type; the add-in only names it through an alias.
    /// </summary>
    public class Version
    {
    }
}

namespace Siemens.Simatic.HwConfiguration.Basics.Meta
{
    /// <summary>
    /// A device type: its name (a backslash path ending in the order number) and its attributes.
    /// </summary>
    public interface IConfigObjectTypeInfo
    {
        string Name { get; }

        /// <summary>
        /// False, and a null value, when the type has no such attribute.
        /// </summary>
        bool GetTypeAttributeAsString(string name, out string value);
    }

    public class ConfigObjectTypeInfo : IConfigObjectTypeInfo
    {
        public ConfigObjectTypeInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

        public bool GetTypeAttributeAsString(string name, out string value)
        {
            return Attributes.TryGetValue(name, out value);
        }
    }
}
