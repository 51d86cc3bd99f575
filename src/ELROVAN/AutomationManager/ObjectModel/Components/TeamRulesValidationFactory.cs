/*
 * Picks the team rule check for an operand type: IP and MAC address operands get their own
 * validators, and every other type, including Generic and the OS kinds, gets
 * TeamRulesValidationOther. Each call builds a new instance, so success and fail counters are
 * never shared between callers.
 */
using ELROVAN.AutomationManager.AgentUserConsole.Entities;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.DataAccess.ServerPreference;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Entities.Rules;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Expressions;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using GalvoMex;
using GalvoMex.DataAccess;
using GalvoMex.Encryption;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
	internal static class TeamRulesValidationFactory
	{
		internal static TeamRulesValidation CreateTeamRulesValidator(ExpressionOperandType type)
		{
			switch (type)
			{
			case ExpressionOperandType.IP:
				return new TeamRulesValidationIp(type);

			case ExpressionOperandType.MacAddress:
				return new TeamRulesValidationMacAddress(type);

			default:
				return new TeamRulesValidationOther(type);
			}
		}
	}
}
