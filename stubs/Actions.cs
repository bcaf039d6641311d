// Stand-in for the host's action framework (not the real one): the data of an exchange action,
// its steps and return codes. The host (the example program) fills them and runs the steps that
// the add-in registered.
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Simatic.HwConfiguration.Basics.Basics;
using Siemens.Simatic.HwConfiguration.Basics.Meta;

namespace Siemens.Simatic.HwConfiguration.Basics.Basics.Actions
{
    /// <summary>
    /// Ordered by severity: the higher the value, the worse the result.
    /// </summary>
    public enum ActionReturnCode
    {
        success = 0,
        warning = 1,
        UnexpectedResult = 2,
        ActionNotAllowed = 3,
        error = 4,
        Error = 5
    }

    public enum ActionObjectRoles
    {
        None = 0,
        Self = 1
    }

    public enum StepNos
    {
        EXCHANGE_POST_EXCHANGE = 1
    }

    public interface IActionData
    {
        ActionReturnCode ReturnCode { get; set; }
    }

    /// <summary>
    /// The data of an exchange: the object it runs for, its role, its exchange item and the
    /// feedback context.
    /// </summary>
    public interface IExchangeActionData : IActionData
    {
        IConfigObject CurrentObject { get; }
        FeedbackContext FeedbackContext { get; }
        ActionObjectRoles GetRoles(IConfigObject configObject);

        /// <summary>
        /// The exchange item of the object in those roles, null when there is none.
        /// </summary>
        object GetFirstItem(IConfigObject configObject, ActionObjectRoles roles);
    }

    /// <summary>
    /// What is exchanged: before the exchange Target is the device in the project and
    /// ConfigObjectType the new type; after it Source is the old device and Target the new one.
    /// </summary>
    public interface IActionDataExchangeItem
    {
        IConfigBase Source { get; }
        IConfigBase Target { get; }
        IConfigObjectTypeInfo ConfigObjectType { get; }
    }

    public class ExchangeItem : IActionDataExchangeItem
    {
        public IConfigBase Source { get; set; }
        public IConfigBase Target { get; set; }
        public IConfigObjectTypeInfo ConfigObjectType { get; set; }
    }

    /// <summary>
    /// One exchange with one object, in one role, with one item.
    /// </summary>
    public class ExchangeActionData : IExchangeActionData
    {
        public IConfigObject CurrentObject { get; set; }
        public ActionObjectRoles Roles { get; set; }
        public ExchangeItem Item { get; set; }
        public FeedbackContext FeedbackContext { get; set; }
        public ActionReturnCode ReturnCode { get; set; }

        public ActionObjectRoles GetRoles(IConfigObject configObject)
        {
            return configObject == CurrentObject ? Roles : ActionObjectRoles.None;
        }

        public object GetFirstItem(IConfigObject configObject, ActionObjectRoles roles)
        {
            return configObject == CurrentObject && roles == Roles ? Item : null;
        }
    }

    /// <summary>
    /// A named feedback context and the log the host reads.
    /// </summary>
    public class FeedbackContext
    {
        public FeedbackContext(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public IList<string> Log { get; } = new List<string>();
    }

    public delegate void ActionStepHandler(int stepNo, IActionData actionData);

    /// <summary>
    /// Runs one action: a check-only pass or a real one, with the handlers registered for its steps.
    /// </summary>
    public class ActionManager
    {
        readonly List<Tuple<int, ActionStepHandler>> m_Steps = new List<Tuple<int, ActionStepHandler>>();

        public ActionManager(bool isCheckOnly)
        {
            IsCheckOnly = isCheckOnly;
        }

        public bool IsCheckOnly { get; }

        public void RegisterForStep(int stepNo, ActionStepHandler handler)
        {
            m_Steps.Add(Tuple.Create(stepNo, handler));
        }

        /// <summary>
        /// The host's call: runs the handlers registered for the step, in registration order.
        /// </summary>
        public void RunStep(int stepNo, IActionData actionData)
        {
            foreach (var step in m_Steps.Where(s => s.Item1 == stepNo).ToList())
            {
                step.Item2(stepNo, actionData);
            }
        }
    }

    public class ActionInitEventArgs : EventArgs
    {
        public ActionInitEventArgs(IActionData actionData, ActionManager actionManager)
        {
            ActionData = actionData;
            ActionManager = actionManager;
        }

        public IActionData ActionData { get; }
        public ActionManager ActionManager { get; }
    }
}
