using System;
using System.Collections.Generic;
using System.Linq;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
    /// <summary>
    /// Object model for <see cref="ParameterLinkInfo"/>.
    /// </summary>
    public class ParameterLinkInfoList : List<ParameterLinkInfo>
    {
        /// <summary>
        /// Returns the <see cref="ParameterLinkInfo"/> that links a parameter to another object.
        /// </summary>
        /// <param name="linkedTo">The object the parameter is linked to.</param>
        /// <param name="parameterName">The parameter name.</param>
        /// <returns></returns>
        public ParameterLinkInfo Find(Guid linkedTo, string parameterName)
        {
            return this.FirstOrDefault(pli => pli.LinkedTo.Equals(linkedTo) && pli.ParameterName.Equals(parameterName));
        }

        public ParameterLinkInfo Find(Guid linkedTo, string parameterName, LinkType linkType)
        {
            return this.FirstOrDefault(pli => pli.LinkedTo.Equals(linkedTo) && pli.ParameterName.Equals(parameterName) && pli.LinkType.Equals(linkType));
        }
    }
}
