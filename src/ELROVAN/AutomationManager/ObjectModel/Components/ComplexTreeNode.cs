/*
 * An internal class with no members beyond an empty parameterless constructor.
 */
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Identification;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
	internal class ComplexTreeNode
	{
		public ComplexTreeNode()
		{
		}
	}
}
