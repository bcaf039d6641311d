// Stand-in for the host's automation libraries (not the real ones): the types the add-in takes from
// the Siemens.Automation namespaces, holding what the host (the example program) puts in.
using System.Collections.Generic;
using System.Xml;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.Basics
{
    /// <summary>
    /// Handed to an attribute read; the stand-in reports nothing through it.
    /// </summary>
    public class AttributeAccessCode
    {
    }
}

namespace Siemens.Automation.Basics.Xml
{
    /// <summary>
    /// An XmlDocument that resolves no external resources (no DTDs, no entities from elsewhere).
    /// </summary>
    public class SecureXmlDocument : XmlDocument
    {
        public SecureXmlDocument()
        {
            XmlResolver = null;
        }
    }
}

namespace Siemens.Automation.CommonServices
{
    /// <summary>
    /// Executes the writes made for one device; the add-in only hands it on.
    /// </summary>
    public interface ICommandProcessor
    {
    }
}

namespace Siemens.Automation.DomainServices
{
    /// <summary>
    /// The host's working context: its loaded services and the feedback log the host reads.
    /// </summary>
    public interface IWorkingContext
    {
        IDlcManager DlcManager { get; }
        IList<string> Log { get; }
    }

    /// <summary>
    /// Hands out the host's services by name.
    /// </summary>
    public interface IDlcManager
    {
        /// <summary>
        /// The service registered under the name, null when there is none.
        /// </summary>
        object Load(string name);
    }

    /// <summary>
    /// The working context a host sets up: services are registered into Services.
    /// </summary>
    public class WorkingContext : IWorkingContext, IDlcManager
    {
        public Dictionary<string, object> Services { get; } = new Dictionary<string, object>();
        public IDlcManager DlcManager { get { return this; } }
        public IList<string> Log { get; } = new List<string>();

        public object Load(string name)
        {
            Services.TryGetValue(name, out object service);
            return service;
        }
    }
}

namespace Siemens.Automation.DomainServices.ConnectionService.Private
{
    /// <summary>
    /// Stores the online connection path of each object.
    /// </summary>
    public interface IOnlineConfiguration
    {
        /// <summary>
        /// A null path clears the stored path.
        /// </summary>
        void SetTargetConnectionPath(ICoreObject coreObject, string path);
    }

    /// <summary>
    /// The connection service a host registers under "Siemens.Automation.DomainServices.ConnectionService".
    /// </summary>
    public class OnlineConfiguration : IOnlineConfiguration
    {
        readonly Dictionary<ICoreObject, string> m_Paths = new Dictionary<ICoreObject, string>();

        public void SetTargetConnectionPath(ICoreObject coreObject, string path)
        {
            if (path == null)
            {
                m_Paths.Remove(coreObject);
            }
            else
            {
                m_Paths[coreObject] = path;
            }
        }

        /// <summary>
        /// The stored path, null when there is none.
        /// </summary>
        public string GetTargetConnectionPath(ICoreObject coreObject)
        {
            m_Paths.TryGetValue(coreObject, out string path);
            return path;
        }
    }
}

namespace Siemens.Automation.ObjectFrame
{
    /// <summary>
    /// The persistent object behind a configuration object.
    /// </summary>
    public interface ICoreObject
    {
    }
}
