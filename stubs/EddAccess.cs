// Stand-in for the drive library that reaches a device's parameters (not the real one): the
// parameters are held in memory, and every read and write works on them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Siemens.Automation.CommonServices;
using Siemens.MC.Drives.Edd.Common;
using Siemens.Simatic.HwConfiguration.Basics.Basics;

namespace Siemens.MC.Drives.Edd.EddAccess
{
    /// <summary>
    /// The kind of a parameter; ExportParam reads the names back from the export.
    /// </summary>
    public enum EDDL_CLASSID
    {
        DDC_VARIABLE,
        DDC_ARRAY,
        DDC_FUNCTION_INPUT,
        EDD_COMPONENT_CLASSID_BICO_INPUT
    }

    public interface IParameter
    {
        string ParameterNumber { get; }
        IList<IParameter> ChildList { get; }
        int ChildItemCount { get; }
        object DefaultValue { get; }
        object ReadValue();
    }

    public interface IEddVariant
    {
        string Name { get; }
        EDDL_CLASSID ObjectClass { get; }
        string ObjectType { get; }
        string Type { get; }
        /// <summary>
        /// What the last ReadValue read.
        /// </summary>
        object CachedValue { get; }
        int ChildItemCount { get; }
        IList<IParameter> ChildList { get; }
        object ReadValue();
    }

    /// <summary>
    /// A device parameter: its value type, value, default and optional limits. An array holds its
    /// elements in ChildList and reads as its first element.
    /// </summary>
    public class EddItemBase : IParameter, IEddVariant
    {
        public EddItemBase(string parameterNumber, System.Type valueType, object value, object defaultValue)
        {
            ParameterNumber = parameterNumber;
            ValueType = valueType;
            Value = value;
            DefaultValue = defaultValue;
        }

        public string ParameterNumber { get; }
        public string Name { get { return ParameterNumber; } }
        public System.Type ValueType { get; }
        public object Value { get; set; }
        public object DefaultValue { get; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public IList<IParameter> ChildList { get; internal set; } = new List<IParameter>();
        public int ChildItemCount { get { return ChildList == null ? 0 : ChildList.Count; } }
        public object CachedValue { get; private set; }
        public string ObjectType { get { return GetType().Name; } }

        /// <summary>
        /// The data type, e.g. "UInt32".
        /// </summary>
        public string Type { get { return ValueType.Name; } }

        public virtual EDDL_CLASSID ObjectClass
        {
            get { return ChildItemCount > 0 ? EDDL_CLASSID.DDC_ARRAY : EDDL_CLASSID.DDC_VARIABLE; }
        }

        public object ReadValue()
        {
            CachedValue = ChildItemCount > 0 ? ChildList[0].ReadValue() : Value;
            return CachedValue;
        }
    }

    /// <summary>
    /// A BICO input, connected to the parameter in OutputReferenceItem.
    /// </summary>
    public class EddItemBicoInput : EddItemBase
    {
        public EddItemBicoInput(string parameterNumber, EddItemBase outputReferenceItem)
            : base(parameterNumber, outputReferenceItem.ValueType, null, outputReferenceItem.DefaultValue)
        {
            OutputReferenceItem = outputReferenceItem;
        }

        public EddItemBase OutputReferenceItem { get; }

        public override EDDL_CLASSID ObjectClass
        {
            get { return EDDL_CLASSID.EDD_COMPONENT_CLASSID_BICO_INPUT; }
        }
    }

    /// <summary>
    /// One device's parameters and MDD methods; its writes go through it.
    /// </summary>
    public class EddDevice : ICommandProcessor
    {
        public List<IParameter> Parameters { get; } = new List<IParameter>();
        public List<string> MddMethods { get; } = new List<string>();
        public List<string> MddMethodsRun { get; } = new List<string>();

        /// <summary>
        /// Follow-up parametrization: whether a write may change dependent parameters.
        /// </summary>
        public bool Folgeparametrierung { get; set; } = true;
    }

    /// <summary>
    /// Reaches the parameters of a configuration object's device.
    /// </summary>
    public class EddVariantAccess
    {
        static EddDevice GetDevice(IConfigObject configObject)
        {
            return ((ConfigBase)configObject.ConfigObject).Device;
        }

        /// <summary>
        /// An item whose ChildList holds all top-level parameters, null without a device.
        /// </summary>
        public IEddVariant GetAllParametersNonFilteredCollector(IConfigObject configObject)
        {
            return new EddItemBase(string.Empty, typeof(object), null, null) { ChildList = GetDevice(configObject)?.Parameters };
        }

        /// <summary>
        /// An item whose ChildList holds the read-only top-level parameters.
        /// </summary>
        public IEddVariant GetAllParametersToDefaultCollector(IConfigObject configObject)
        {
            return new EddItemBase(string.Empty, typeof(object), null, null) { ChildList = GetDevice(configObject)?.Parameters.Where(ParameterInfo.IsReadonlyParameter).ToList() };
        }

        public void SetFolgeparametrierung(IConfigObject configObject, bool enabled)
        {
            GetDevice(configObject).Folgeparametrierung = enabled;
        }

        /// <summary>
        /// Runs the device's MDD method of that name; false when the device has none.
        /// </summary>
        public bool RunMddMethod(IConfigObject configObject, string name, ref object result)
        {
            EddDevice device = GetDevice(configObject);
            if (!device.MddMethods.Contains(name))
            {
                return false;
            }
            device.MddMethodsRun.Add(name);
            return true;
        }

        /// <summary>
        /// The power module code number p201, null when the device has none.
        /// </summary>
        public object GetPowerModuleCodenumber(IConfigObject configObject)
        {
            return GetPowerModuleCodeParameter(configObject)?.ReadValue();
        }

        /// <summary>
        /// False when the device has no p201 or the value is not valid for it.
        /// </summary>
        public bool SetPowerModuleCodeNumber(IConfigObject configObject, object value)
        {
            IParameter p201 = GetPowerModuleCodeParameter(configObject);
            return p201 != null && ParameterInfo.IsValidValue(p201, value) && SetAttributeValue(p201, value, GetDevice(configObject));
        }

        static IParameter GetPowerModuleCodeParameter(IConfigObject configObject)
        {
            return GetDevice(configObject).Parameters.SingleOrDefault(p => p.ParameterNumber == "p201");
        }

        /// <summary>
        /// Writes the value, converted to the parameter's type; false when it does not convert.
        /// </summary>
        public static bool SetAttributeValue(IParameter parameter, object value, ICommandProcessor commandProcessor)
        {
            var item = parameter as EddItemBase;
            try
            {
                item.Value = Convert.ChangeType(value, item.ValueType, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the default into the parameter, or into each element of an array; false when any
        /// write fails.
        /// </summary>
        public static bool SetComplexParameterToDefaultValue(IParameter parameter, ICommandProcessor commandProcessor)
        {
            if (parameter.ChildItemCount == 0)
            {
                return SetAttributeValue(parameter, parameter.DefaultValue, commandProcessor);
            }
            return parameter.ChildList.Aggregate(true, (isSet, child) => SetComplexParameterToDefaultValue(child, commandProcessor) && isSet);
        }
    }
}
