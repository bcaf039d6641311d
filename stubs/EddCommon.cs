// Stand-in for the drive utilities library beside the add-in (not the real one): add-in loading,
// device information, feedback messages, rule file reading and parameter checks, each computed
// from its input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Xsl;
using Siemens.Automation.Basics.Xml;
using Siemens.Automation.CommonServices;
using Siemens.Automation.DomainServices;
using Siemens.MC.Drives.Edd.EddAccess;
using Siemens.Simatic.HwConfiguration.Basics.Acf;
using Siemens.Simatic.HwConfiguration.Basics.Basics.Actions;
using Siemens.Simatic.HwConfiguration.Basics.Basics;
using Siemens.Simatic.HwConfiguration.Basics.Meta;

namespace Siemens.MC.Drives.Edd.Common
{
    /// <summary>
    /// The factory of an add-in assembly; the add-in overrides CreateFactory.
    /// </summary>
    public abstract class AcfFactoryBase
    {
        protected abstract AcfFactoryBase CreateFactory();

        /// <summary>
        /// The host's call: finds the add-in's factory, asks it through CreateFactory for the
        /// factory to use and creates each [Acf] class of that factory's assembly, with its
        /// attribute as IAcfInfo.
        /// </summary>
        public static IList<AcfSingletonBase> CreateAcfs(Assembly addIn)
        {
            Type factoryType = addIn.GetTypes().First(t => t.IsSubclassOf(typeof(AcfFactoryBase)) && !t.IsAbstract);
            AcfFactoryBase factory = ((AcfFactoryBase)Activator.CreateInstance(factoryType, true)).CreateFactory();
            var acfs = new List<AcfSingletonBase>();
            foreach (Type type in factory.GetType().Assembly.GetTypes())
            {
                var info = (AcfAttribute)Attribute.GetCustomAttribute(type, typeof(AcfAttribute));
                if (info != null)
                {
                    acfs.Add((AcfSingletonBase)Activator.CreateInstance(type, info));
                }
            }
            return acfs;
        }
    }

    /// <summary>
    /// What the device's type, name and state tell.
    /// </summary>
    public static class DeviceInfo
    {
        /// <summary>
        /// An order number (MLFB), e.g. 6XX1234-5AB01-0AA0.
        /// </summary>
        public const string s_MlfbRegex = @"^\d[A-Z]{2}\d{4}-\d[A-Z]{2}\d{2}-\d[A-Z]{2}\d$";

        /// <summary>
        /// Two order numbers name the same device when they differ in the last character at most:
        /// that character gives the product version, not the device.
        /// </summary>
        public static bool IsSameMLFB(string mlfb1, string mlfb2)
        {
            return mlfb1.Length == mlfb2.Length && string.CompareOrdinal(mlfb1, 0, mlfb2, 0, mlfb1.Length - 1) == 0;
        }

        /// <summary>
        /// A compact device (control unit and power module in one) has a "Compact" segment in its
        /// type name, e.g. Drives\Compact\6XX1234-5AB01-0AA0.
        /// </summary>
        public static bool IsCompactDevice(string typeName)
        {
            return typeName.Split('\\').Contains("Compact");
        }

        public static bool IsCompactDevice(IConfigBase configBase)
        {
            return IsCompactDevice(configBase.ConfigObjectType.Name);
        }

        public static bool IsDeviceOnline(IConfigObject configObject)
        {
            return ((ConfigBase)configObject.ConfigObject).IsOnline;
        }

        public static string GetFirmware(IConfigBase configBase)
        {
            configBase.ConfigObjectType.GetTypeAttributeAsString("FwVersion", out string firmware);
            return firmware;
        }

        /// <summary>
        /// The power module of a compact device is identified by the type's order number.
        /// </summary>
        public static bool IsSamePmCompactDevice(IConfigObjectTypeInfo typeInfo1, IConfigObjectTypeInfo typeInfo2)
        {
            typeInfo1.GetTypeAttributeAsString("OrderNumber", out string orderNumber1);
            typeInfo2.GetTypeAttributeAsString("OrderNumber", out string orderNumber2);
            return orderNumber1 == orderNumber2;
        }

        public static string GetDeviceName(IConfigBase configBase)
        {
            return ((ConfigBase)configBase.ConfigObject).Name;
        }

        public static string GetDeviceProjectName(IConfigBase configBase)
        {
            return ((ConfigBase)configBase.ConfigObject).ProjectName;
        }

        public static ICommandProcessor GetCommandProcessor(IConfigBase configBase)
        {
            return ((ConfigBase)configBase.ConfigObject).Device;
        }
    }

    /// <summary>
    /// Results sort Default first and NotLogPerMessage last.
    /// </summary>
    public enum MessageOrder
    {
        Default,
        Warning,
        ActionFailed,
        IBNFirst,
        NotLogPerMessage
    }

    /// <summary>
    /// Collects the messages of one action and writes them into its context's log. A message is
    /// an IDS_ id with its return code and arguments; no text is made up for it.
    /// </summary>
    public class ChangeDeviceFeedbackService
    {
        class Message
        {
            public string Id;
            public ActionReturnCode Code;
            public MessageOrder Order;
            public object[] Args;
            public bool Logged;
        }

        readonly List<Message> m_Messages = new List<Message>();
        readonly IList<string> m_Log;

        public ChangeDeviceFeedbackService(FeedbackContext feedbackContext)
        {
            m_Log = feedbackContext.Log;
        }

        public ChangeDeviceFeedbackService(IWorkingContext workingContext)
        {
            m_Log = workingContext.Log;
        }

        /// <summary>
        /// The per-parameter warnings and failures collected so far.
        /// </summary>
        public IEnumerable<string> LogMessages
        {
            get { return m_Messages.Where(m => m.Order == MessageOrder.Warning || m.Order == MessageOrder.ActionFailed).Select(m => m.Id); }
        }

        /// <summary>
        /// The worst return code among the messages, success when there are none.
        /// </summary>
        public ActionReturnCode ErrorLevel
        {
            get { return m_Messages.Select(m => m.Code).DefaultIfEmpty(ActionReturnCode.success).Max(); }
        }

        public void AddMessage(string id, ActionReturnCode code, MessageOrder order, params object[] args)
        {
            m_Messages.Add(new Message { Id = id, Code = code, Order = order, Args = args });
        }

        /// <summary>
        /// Drops the messages and what the context logged before.
        /// </summary>
        public void Clear()
        {
            m_Messages.Clear();
            m_Log.Clear();
        }

        public void RemoveResultMessages()
        {
            m_Messages.RemoveAll(m => m.Order == MessageOrder.Default);
        }

        public void RemoveInfoMessages()
        {
            m_Messages.RemoveAll(m => m.Order == MessageOrder.IBNFirst);
        }

        /// <summary>
        /// Writes the messages not yet logged, ordered by MessageOrder, one line each:
        /// "id code arg1, arg2, ...".
        /// </summary>
        public void LogResult()
        {
            foreach (Message message in m_Messages.Where(m => !m.Logged).OrderBy(m => m.Order))
            {
                m_Log.Add((message.Id + " " + message.Code + " " + string.Join(", ", message.Args.Select(a => Convert.ToString(a)))).TrimEnd());
                message.Logged = true;
            }
        }
    }

    /// <summary>
    /// Reads the rule files of one folder.
    /// </summary>
    public class MetaReader
    {
        public string MetaDirPah { get; set; }

        /// <summary>
        /// The *.xml files of the folder, sorted by name.
        /// </summary>
        public string[] GetAllMetaFiles()
        {
            string[] files = Directory.GetFiles(MetaDirPah, "*.xml");
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        public SecureXmlDocument LoadXmlDocument(string file)
        {
            var document = new SecureXmlDocument();
            document.Load(Path.Combine(MetaDirPah, file));
            return document;
        }

        /// <summary>
        /// The compiled transformation, null when the file is not there. Scripts, document() and
        /// imports from elsewhere stay off.
        /// </summary>
        public XslCompiledTransform LoadXslDocument(string file)
        {
            string path = Path.Combine(MetaDirPah, file);
            if (!File.Exists(path))
            {
                return null;
            }
            var transform = new XslCompiledTransform();
            using (XmlReader reader = XmlReader.Create(path))
            {
                transform.Load(reader, XsltSettings.Default, null);
            }
            return transform;
        }
    }

    /// <summary>
    /// What a parameter's number, kind and limits tell.
    /// </summary>
    public static class ParameterInfo
    {
        /// <summary>
        /// r-parameters are read-only.
        /// </summary>
        public static bool IsReadonlyParameter(IParameter parameter)
        {
            return parameter.ParameterNumber.StartsWith("r");
        }

        /// <summary>
        /// An array is complex.
        /// </summary>
        public static bool IsComplexParameter(IParameter parameter)
        {
            return ((IEddVariant)parameter).ObjectClass == EDDL_CLASSID.DDC_ARRAY;
        }

        /// <summary>
        /// A value is valid within the parameter's own limits; a parameter without limits takes any
        /// value, one with limits only numbers.
        /// </summary>
        public static bool IsValidValue(IParameter parameter, object value)
        {
            var item = parameter as EddItemBase;
            if (item == null)
            {
                return false;
            }
            if (item.Minimum == null && item.Maximum == null)
            {
                return true;
            }
            double number;
            try
            {
                number = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException)
            {
                return false;
            }
            return (item.Minimum == null || number >= item.Minimum) && (item.Maximum == null || number <= item.Maximum);
        }
    }
}
