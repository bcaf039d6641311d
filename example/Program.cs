// Example host: does the host's part for the add-in, no more. It builds the two devices from their
// files, loads the add-in through its factory, runs the device exchange as the host does and
// prints what came of it.
//   mono bin/ExampleHost.exe <source device file> <target device file>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Siemens.Automation.DomainServices;
using Siemens.Automation.DomainServices.ConnectionService.Private;
using Siemens.MC.Drives.Edd.Common;
using Siemens.MC.Drives.Edd.EddAccess;
using Siemens.Simatic.HwConfiguration.Basics.Acf;
using Siemens.Simatic.HwConfiguration.Basics.Basics;
using Siemens.Simatic.HwConfiguration.Basics.Basics.Actions;
using Siemens.Simatic.HwConfiguration.Basics.Meta;

namespace ExampleHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ExampleHost <source device file> <target device file>");
                return 2;
            }
            var host = new Host();
            ConfigBase source = host.ReadDevice(File.ReadAllLines(args[0]));
            ConfigBase target = host.ReadDevice(File.ReadAllLines(args[1]));
            bool allowed = host.CheckExchange(source, target);
            Console.WriteLine("exchange allowed: " + allowed);
            if (allowed)
            {
                ExchangeActionData data = host.Exchange(source, target);
                data.FeedbackContext.Log.ToList().ForEach(line => Console.WriteLine("exchange init: " + line));
                host.WorkingContext.Log.ToList().ForEach(line => Console.WriteLine("after exchange: " + line));
                Console.WriteLine("post-exchange return code: " + data.ReturnCode);
                target.Device.Parameters.ForEach(PrintParameter);
                Console.WriteLine("mdd methods run: " + string.Join(", ", target.Device.MddMethodsRun));
                Console.WriteLine("UniqueSlaveId: " + target.AttributeAccess.GetAnyAttribute<string>("UniqueSlaveId", null, "(none)"));
                Console.WriteLine("connection path: " + (host.Connections.GetTargetConnectionPath(target) ?? "(none)"));
            }
            host.AddIn.PrepareRemove(host.Manager);
            return 0;
        }

        static void PrintParameter(IParameter parameter)
        {
            if (parameter.ChildItemCount > 0)
            {
                parameter.ChildList.ToList().ForEach(PrintParameter);
                return;
            }
            var bicoInput = parameter as EddItemBicoInput;
            Console.WriteLine(parameter.ParameterNumber + " = " + Convert.ToString(parameter.ReadValue(), CultureInfo.InvariantCulture)
                + (bicoInput == null ? string.Empty : " (BICO input from " + bicoInput.OutputReferenceItem.ParameterNumber + ")"));
        }
    }

    /// <summary>
    /// The host: its working context with the connection service, the hardware configuration the
    /// add-in is loaded into, and the add-in, loaded through its factory and initialized.
    /// </summary>
    class Host
    {
        internal OnlineConfiguration Connections { get; } = new OnlineConfiguration();
        internal WorkingContext WorkingContext { get; } = new WorkingContext();
        internal ConfigBase Project { get; } = new ConfigBase(new ConfigObjectTypeInfo("Project"));
        internal AcfManager Manager { get; }
        internal AcfSingletonBase AddIn { get; }

        internal Host()
        {
            WorkingContext.Services["Siemens.Automation.DomainServices.ConnectionService"] = Connections;
            HwcnBasicsFacade.WorkingContext = WorkingContext;
            Manager = new AcfManager(Project);
            AddIn = AcfFactoryBase.CreateAcfs(Assembly.Load("Siemens.MC.Drives.Edd.ChangeDevice")).Single();
            AddIn.InitAcf(Manager);
        }

        /// <summary>
        /// Asks the add-in whether the source device may be changed to the target's type.
        /// </summary>
        internal bool CheckExchange(ConfigBase source, ConfigBase target)
        {
            var check = new MethodData(source);
            check.Arguments["ExchangeConfigObjectTypes"] = new List<IConfigObjectTypeInfo> { target.ConfigObjectType };
            Project.BaseActions.CallMulticastMethod("CheckExchangeAvailable", check);
            return true.Equals(check.ReturnValue);
        }

        /// <summary>
        /// Raises exchange init for a check-only pass and a real one, puts the target in the
        /// source's place and runs the post-exchange step.
        /// </summary>
        internal ExchangeActionData Exchange(ConfigBase source, ConfigBase target)
        {
            var item = new ExchangeItem { Target = source, ConfigObjectType = target.ConfigObjectType };
            var data = new ExchangeActionData
            {
                CurrentObject = source,
                Roles = ActionObjectRoles.Self,
                Item = item,
                FeedbackContext = new FeedbackContext("Hwcn.ChangeDeviceType")
            };
            Project.BaseActions.RaiseExchangeInit(new ActionInitEventArgs(data, new ActionManager(true)));
            var exchange = new ActionManager(false);
            Project.BaseActions.RaiseExchangeInit(new ActionInitEventArgs(data, exchange));
            item.Source = source;
            item.Target = target;
            data.CurrentObject = target;
            exchange.RunStep((int)StepNos.EXCHANGE_POST_EXCHANGE, data);
            return data;
        }

        /// <summary>
        /// Reads a device file: one item a line, "#" starts a comment.
        ///   type &lt;type name&gt;            FwVersion &lt;v&gt;      OrderNumber &lt;mlfb&gt;
        ///   project &lt;name&gt;    name &lt;name&gt;    online | offline    path &lt;connection path&gt;
        ///   attribute &lt;name&gt; [&lt;value&gt;]
        ///   param &lt;number&gt; &lt;.NET type&gt; &lt;value&gt; &lt;default&gt; [&lt;min&gt; &lt;max&gt;]   (pNNN[i]: element i of array pNNN)
        ///   bico &lt;number&gt; &lt;number of the parameter it is connected to&gt;
        ///   mdd &lt;name of an MDD method the device offers&gt;
        /// </summary>
        internal ConfigBase ReadDevice(IEnumerable<string> lines)
        {
            ConfigObjectTypeInfo type = null;
            ConfigBase device = null;
            foreach (string line in lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                string[] fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                switch (fields[0])
                {
                    case "type":
                        type = new ConfigObjectTypeInfo(fields[1]);
                        device = new ConfigBase(type);
                        break;
                    case "FwVersion":
                    case "OrderNumber":
                        type.Attributes[fields[0]] = fields[1];
                        break;
                    case "project":
                        device.ProjectName = fields[1];
                        break;
                    case "name":
                        device.Name = fields[1];
                        break;
                    case "online":
                    case "offline":
                        device.IsOnline = fields[0] == "online";
                        break;
                    case "path":
                        Connections.SetTargetConnectionPath(device, fields[1]);
                        break;
                    case "attribute":
                        device.AttributeAccess.AddAnyAttribute(fields[1], null, fields.Length > 2 ? fields[2] : string.Empty, false, true);
                        break;
                    case "param":
                        AddParameter(device.Device.Parameters, fields);
                        break;
                    case "bico":
                        var connectedTo = (EddItemBase)device.Device.Parameters.Single(p => p.ParameterNumber == fields[2]);
                        device.Device.Parameters.Add(new EddItemBicoInput(fields[1], connectedTo));
                        break;
                    case "mdd":
                        device.Device.MddMethods.Add(fields[1]);
                        break;
                    default:
                        throw new FormatException("unknown line: " + line);
                }
            }
            return device;
        }

        static void AddParameter(List<IParameter> parameters, string[] fields)
        {
            Type valueType = Type.GetType(fields[2], true);
            var parameter = new EddItemBase(fields[1], valueType,
                Convert.ChangeType(fields[3], valueType, CultureInfo.InvariantCulture),
                Convert.ChangeType(fields[4], valueType, CultureInfo.InvariantCulture));
            if (fields.Length > 6)
            {
                parameter.Minimum = double.Parse(fields[5], CultureInfo.InvariantCulture);
                parameter.Maximum = double.Parse(fields[6], CultureInfo.InvariantCulture);
            }
            int index = fields[1].IndexOf('[');
            if (index < 0)
            {
                parameters.Add(parameter);
                return;
            }
            string arrayNumber = fields[1].Substring(0, index);
            IParameter array = parameters.SingleOrDefault(p => p.ParameterNumber == arrayNumber);
            if (array == null)
            {
                array = new EddItemBase(arrayNumber, valueType, null, null);
                parameters.Add(array);
            }
            array.ChildList.Add(parameter);
        }
    }
}
