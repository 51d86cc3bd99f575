/*
 * Change handlers for the Web API setting: one for its enabled state, one delivering SSL flag,
 * port and base address together in a single call.
 */
using Newtonsoft.Json;

using ELROVAN.AutomationManager.Common.Security.Encrypto;
using ELROVAN.AutomationManager.DataAccess;
using ELROVAN.AutomationManager.DataAccess.Tables;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.ObjectModel;

namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public delegate void WebApiStateChangedEventHandler(object sender, EnabledDisabledType newValue);
    public delegate void WebApiUseSSLOrPortOrBaseAddressChangedEventHandler(object sender, EnabledDisabledType newUseSSL, int newPort, string newBaseAddress);
}
