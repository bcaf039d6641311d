/*
 * Takes part in the hardware configuration's device-exchange action. InitAcf registers a multicast
 * availability check and an ExchangeInit handler, and PrepareRemove removes both again. When an
 * exchange starts, the handler compares firmware version and order number between the target's
 * type and the exchange item's type and logs warnings. For a real exchange of the object itself,
 * it also schedules a post-exchange step. That step may copy the unique slave id, runs a strategy
 * picked from the source config, clears the target's connection path and returns the feedback
 * service's error level as the action's return code.
 */
using System;
using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.Automation.DomainServices;
using Siemens.Automation.DomainServices.ConnectionService.Private;
using Siemens.Automation.ObjectFrame;
using Siemens.MC.Drives.Edd.ChangeDevice.Constants;
using Siemens.MC.Drives.Edd.Common;
using Siemens.Simatic.HwConfiguration.Basics.Acf;
using Siemens.Simatic.HwConfiguration.Basics.Basics;
using Siemens.Simatic.HwConfiguration.Basics.Basics.Actions;
using Siemens.Simatic.HwConfiguration.Basics.Meta;

namespace Siemens.MC.Drives.Edd.ChangeDevice.Acf
{
    [AcfAttribute("AcfMcDrivesEddChangeDevice", 0x0e, 0, 0, 0)]
    class AcfMcDrivesEddChangeDevice : AcfSingletonBase
    {
        public AcfMcDrivesEddChangeDevice(IAcfInfo acfInfo) : base(acfInfo) { }

        /// <summary>
        /// A null manager returns without registering anything, so neither the check nor the
        /// handler will ever run.
        /// </summary>
        public override void InitAcf(IAcfManager mgr)
        {
            if (null == mgr) { return; }
            var actions = mgr.ConfigObject.BaseActions;
            actions.RegisterMulticastMethod(MethodNames.s_CheckExchangeAvailable, 4000, BaseActionsCheckExchangeAvailable);
            actions.ExchangeInit += OnExchangeInit;
        }
        /// <summary>
        /// Mirrors InitAcf with the same name, number and method, so both registrations made there
        /// are undone; -= works because delegates built from the same instance method on the same
        /// object compare equal.
        /// </summary>
        public override void PrepareRemove(IAcfManager acfManager)
        {
            if (null == acfManager) { return; }
            var actions = acfManager.ConfigObject.BaseActions;
            actions.UnregisterMulticastMethod(MethodNames.s_CheckExchangeAvailable, 4000, BaseActionsCheckExchangeAvailable);
            actions.ExchangeInit -= OnExchangeInit;
        }
        private void OnExchangeInit(object sender, ActionInitEventArgs eventArgs)
        {
            var exchangeActionData = eventArgs.ActionData as IExchangeActionData;
            IActionDataExchangeItem actionDataExchangeItem = (IActionDataExchangeItem)exchangeActionData.GetFirstItem(exchangeActionData.CurrentObject, exchangeActionData.GetRoles(exchangeActionData.CurrentObject));
            // Warnings are only built for the "Hwcn.ChangeDeviceType" feedback context, and Equals
            // is case-sensitive; the null test on Name comes first so Equals is never called on
            // null.
            if ((null != actionDataExchangeItem) && (exchangeActionData.FeedbackContext.Name != null) && exchangeActionData.FeedbackContext.Name.Equals("Hwcn.ChangeDeviceType"))
            {
                ChangeDeviceFeedbackService changeDeviceFeedbackService = new ChangeDeviceFeedbackService(exchangeActionData.FeedbackContext);

                IConfigObjectTypeInfo targetTypeInfo = actionDataExchangeItem.Target.ConfigObjectType;
                IConfigObjectTypeInfo sourceTypeInfo = actionDataExchangeItem.ConfigObjectType;

                // Target is taken as the old device and the exchange item's own type as the new
                // one; string != compares contents, so "4.7" against "5.1" adds the firmware
                // warning but equal strings add nothing.
                targetTypeInfo.GetTypeAttributeAsString("FwVersion", out string actFwVersionOldDevice);
                sourceTypeInfo.GetTypeAttributeAsString("FwVersion", out string actFwVersionNewDevice);
                targetTypeInfo.GetTypeAttributeAsString("OrderNumber", out string orderNumberOldDevice);
                sourceTypeInfo.GetTypeAttributeAsString("OrderNumber", out string orderNumberNewDevice);

                // The service collects messages between Clear and LogResult; LogResult writes out
                // whatever both checks added.
                changeDeviceFeedbackService.Clear();

                if (actFwVersionOldDevice != actFwVersionNewDevice)
                {
                    changeDeviceFeedbackService.AddMessage("IDS_WARN_FW_CHANGE_READ_PARAMS_RESET",
                        ActionReturnCode.UnexpectedResult,
                        MessageOrder.NotLogPerMessage);
                }

                // The order-number warning only applies when the target type name is a compact
                // device; otherwise the order numbers are not compared at all.
                if (DeviceInfo.IsCompactDevice(targetTypeInfo.Name) && orderNumberOldDevice != orderNumberNewDevice)
                {
                    changeDeviceFeedbackService.AddMessage("IDS_WARN_PM_CHANGE_PARAMS_FOLGE",
                        ActionReturnCode.UnexpectedResult,
                        MessageOrder.NotLogPerMessage);
                }

                changeDeviceFeedbackService.LogResult();
            }

            // Runs whether or not the warning branch did, so the post-exchange step is scheduled
            // even outside the change-device-type context.
            ActionObjectRoles roles = exchangeActionData.GetRoles(exchangeActionData.CurrentObject);
            // Check-only runs never schedule the step, and only the item whose role equals exactly
            // Self does, so the step is registered once per exchanged object and not for related
            // objects.
            if (!eventArgs.ActionManager.IsCheckOnly && roles.Equals(ActionObjectRoles.Self))
            {
                eventArgs.ActionManager.RegisterForStep((int)StepNos.EXCHANGE_POST_EXCHANGE, ExchangePostExchange);
            }
        }

        private void ExchangePostExchange(int stepNo, IActionData data)
        {
            // Stays Error when the item, its source or its target is missing, so such an exchange
            // reports failure instead of success.
            ActionReturnCode errorLevel = ActionReturnCode.Error;
            var exchangeActionData = data as IExchangeActionData;
            IActionDataExchangeItem actionDataExchangeItem = (IActionDataExchangeItem)exchangeActionData.GetFirstItem(exchangeActionData.CurrentObject, exchangeActionData.GetRoles(exchangeActionData.CurrentObject));
            if (null != actionDataExchangeItem && null != actionDataExchangeItem.Source && null != actionDataExchangeItem.Target)
            {
                IConfigBase sourceConfig = actionDataExchangeItem.Source;
                IConfigBase targetConfig = actionDataExchangeItem.Target;
                // Feedback here goes to the global working context, not to the action's feedback
                // context used in OnExchangeInit.
                var feedbackService = new ChangeDeviceFeedbackService(HwcnBasicsFacade.WorkingContext);
                // The slave id is copied from the source only when the target has DPVersionRunning
                // but no UniqueSlaveId yet; a missing source value comes back as string.Empty.
                if (targetConfig.AttributeAccess.Attributes.Contains(InternalAttributes.s_DPVersionRunning)
                    && false == targetConfig.AttributeAccess.Attributes.Contains(InternalAttributes.s_UniqueSlaveId))
                {
                    AttributeAccessCode accessCode = new AttributeAccessCode();
                    string uniqueSlaveId = sourceConfig.AttributeAccess.GetAnyAttribute(InternalAttributes.s_UniqueSlaveId, accessCode, string.Empty);
                    targetConfig.AttributeAccess.ConfigObject.AttributeAccess.AddAnyAttribute(InternalAttributes.s_UniqueSlaveId, null, uniqueSlaveId, false, true);
                }
                // The factory picks the strategy from the source config, and the strategy then
                // writes its results into the same feedback service.
                ChangeDeviceStrategy.ChangeDeviceStrategyFactory.CreateChangeDeviceStrategy(sourceConfig).Execute(sourceConfig, targetConfig, feedbackService);

                // Runs after the strategy, so the target keeps no connection path set up for the
                // replaced device.
                ResetDeviceConnectionPath(HwcnBasicsFacade.WorkingContext, targetConfig.CoreObject);

                feedbackService.LogResult();
                errorLevel = feedbackService.ErrorLevel;
            }
            data.ReturnCode = errorLevel;
        }

        /// <summary>
        /// Static multicast handler: for an online device it reports an empty list of exchangeable
        /// types and false, for an offline device true.
        /// </summary>
        internal static void BaseActionsCheckExchangeAvailable(IMethodData methoddata)
        {
            if (DeviceInfo.IsDeviceOnline(methoddata.ConfigObject))
            {
                methoddata.Arguments[MethodArguments.s_ExchangeConfigObjectTypes] = new List<IConfigObjectTypeInfo>();
                methoddata.ReturnValue = false;
            }
            else
            {
                methoddata.ReturnValue = true;
            }
        }

        /// <summary>
        /// Passing null as the path clears it; missing arguments or a connection service that does
        /// not load as IOnlineConfiguration make this a silent no-op.
        /// </summary>
        private void ResetDeviceConnectionPath(IWorkingContext workingContext, ICoreObject offlineObject)
        {
            if (null == workingContext || null == offlineObject)
            {
                return;
            }
            IOnlineConfiguration onlineConfiguration = workingContext.DlcManager.Load("Siemens.Automation.DomainServices.ConnectionService") as IOnlineConfiguration;
            if (null == onlineConfiguration)
            {
                return;
            }
            onlineConfiguration.SetTargetConnectionPath(offlineObject, null);
        }
    }
}
