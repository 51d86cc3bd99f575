/*
 * A named list type for DispatcherListEntity items that adds nothing to List.
 */
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.Entities.Components
{
  public class DispatcherList : List<DispatcherListEntity>
  {
  }
}
