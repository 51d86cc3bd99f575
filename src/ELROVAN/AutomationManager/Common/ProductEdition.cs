/*
 * Gates features by the global edition held in one static field, and only the PoSh edition
 * restricts anything. In PoSh mode tasks pass a whitelist, settings and job invokers are checked
 * against blacklists, and public-access login is required against a fixed username and stored
 * password hash. Other editions allow every task, setting and invoker and reject every
 * public-access login. The edition is set from outside through CurrentEdition, and each check
 * reads it anew on every call.
 */
using ELROVAN.AutomationManager.Common.Security;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using System;
using System.Security;
using System.Linq;

namespace ELROVAN.AutomationManager.Common
{
    /// <summary>
    /// Centralizes all knowledge/control of ELROVAN Marketplace editions within the AMSuite.
    /// MUST not evaluate any features based on license status, but rather on global edition. 
    /// The license object(s) will set the current edition according to the license status.
    /// </summary>
    public static class ProductEdition
    {        
        /// <summary>
        /// Whitelist: in PoSh mode only these task types are supported, unlike the setting and
        /// invoker arrays below, which list what is rejected.
        /// </summary>
        private static readonly string[] _supportedTasksPoSh = { Localization.ScriptingShellTaskType };
        private static readonly string[] _unsupportedSettingsPoSh = { Localization.RunSettingsSaveCredentialsInReport, Localization.LogToFileParentDir, Localization.RunSettingsSubDir };
        private static readonly JobInvokerType[] _unsupportedInvokersPoSh = { JobInvokerType.InvokeELROVANOrchestra, JobInvokerType.InvokeELROVANPowerFuse };
        private const string INVOKER_ERROR_MSG_PoSH = "Invoke by ELROVAN ONE Workspace and/or ELROVAN ONE Identity Director not supported for PoSh Automation";
        private const string POSH_USERNAME = "elrovan";
        private const string POSH_DEFAULTPASSWORD = @"<POSH_DEFAULT_PASSWORD_HASH>";

        private static ProductMode _curEdition = ProductMode.Full;
        public static ProductMode CurrentEdition
        {
            get { return _curEdition; }
            set
            {
                if (_curEdition != value)
                {
                    // Handlers run before the field is updated, so reading CurrentEdition inside
                    // them still returns the old edition; the event args carry both values, and
                    // the sender is null.
                    if (OnChanged != null)
                        OnChanged(null, new ProductEditionChangedEventArgs { OldEdition = _curEdition, NewEdition = value });

                    _curEdition = value;
                }
            }
        }

        public static event EventHandler<ProductEditionChangedEventArgs> OnChanged;

        /// <summary>
        /// To avoid unboxing of Enum being requested from thread other than UI
        /// </summary>
        public static bool EditionChanged(ProductMode callerEdition)
        {
            // Lets a caller compare its cached edition without reading the enum property.
            return _curEdition != callerEdition;
        }

        public static bool TaskListIsLimited()
        {
            return (_curEdition == ProductMode.PoSh);
        }

        public static bool TaskIsSupported(string taskType)
        {
            if (_curEdition == ProductMode.PoSh)
                return Array.IndexOf(_supportedTasksPoSh, taskType) >= 0;

            return true;
        }

        public static bool SettingIsSupported(string settingType)
        {
            if (_curEdition == ProductMode.PoSh)
                return Array.IndexOf(_unsupportedSettingsPoSh, settingType) < 0;

            return true;
        }

        public static bool InvokerIsSupported(JobInvokerType jobInvoker)
        {
            string tmp = String.Empty;
            // Same check, discarding the explanatory message.
            return InvokerIsSupported(jobInvoker, out tmp);
        }

        public static bool InvokerIsSupported(JobInvokerType jobInvoker, out string notSupportedMsg)
        {
            bool result = true;
            notSupportedMsg = String.Empty;
            if (_curEdition == ProductMode.PoSh)
                result = Array.IndexOf(_unsupportedInvokersPoSh, jobInvoker) < 0;

            // The message is set only on rejection and stays empty otherwise.
            if (!result)
                notSupportedMsg = INVOKER_ERROR_MSG_PoSH;

            return result;
        }

        public static bool EditionRequiresPublicAccessLogin()
        {
            bool result = false;

            if (_curEdition == ProductMode.PoSh)
                result = true;

            return result;
        }

        public static bool IsValidPublicAccessUser(string user)
        {
            bool result = false;
            // Matching ignores case; in any other edition this returns false.
            if (_curEdition == ProductMode.PoSh)
                result = user.Equals(POSH_USERNAME, StringComparison.InvariantCultureIgnoreCase);

            return result;
        }

        public static bool IsValidPublicAccessPassword(SecureString password)
        {
            bool result = false;
            if (_curEdition == ProductMode.PoSh)            
                result = ELROVANHash.CheckHash(password.ToNormalString(), POSH_DEFAULTPASSWORD);

            return result;
        }
    }
}
