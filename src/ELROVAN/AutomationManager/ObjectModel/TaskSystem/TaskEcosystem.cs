/*
 * Keeps a list of top-level task containers and offers lazy, depth-first walks over them that
 * yield every nested container, member, module, parameter, linked parameter and task. AddMember
 * stores a container, can replace special functions in its parameter defaults with their results,
 * and then links and resolves the parameters of the whole ecosystem. Disconnect undoes this in
 * reverse order. ProcessInputParameters copies job input values onto the parameters that need
 * them, matching on type, container key, job and name. The walks use yield, so each enumeration
 * walks the tree again and sees members added since.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Tasks;
using ELROVAN.AutomationManager.Common;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    public class TaskEcosystem
    {
        /// <summary>
        /// Statistical overview on the Task system.
        /// </summary>
        private readonly TaskEcosystemStats _stats;
        public TaskEcosystemStats Stats
        {
            get { return _stats; }
        }

        /// <summary>
        /// Holds only top-level containers, which AddMember appends; nested containers are reached
        /// through the recursive walks.
        /// </summary>
        private readonly List<ITaskSystemContainer> _members;
        public IEnumerable<ITaskSystemContainer> Members
        {
            get { return _members; }
        }

        /// <summary>
        /// Filters the mixed stream from AllMembersRecursive, which holds containers and leaves,
        /// down to Module instances.
        /// </summary>
        public IEnumerable<Module> AllModulesRecursive
        {
            get
            {
                foreach (var member in AllMembersRecursive)
                {
                    if (!(member is Module)) continue;

                    yield return member as Module;
                }
            }
        }

        /// <summary>
        /// Pre-order walk: each top-level member comes first, followed by all containers nested
        /// under it.
        /// </summary>
        public IEnumerable<ITaskSystemContainer> AllContainersRecursive
        {
            get
            {
                foreach (var member in Members)
                {
                    foreach (var container in IterateContainers(member))
                    {
                        yield return container;
                    }
                }
            }
        }

        public IEnumerable<ITaskSystemMember> AllMembersRecursive
        {
            get
            {
                foreach (var member in Members)
                {
                    foreach (var leafMember in IterateMembers(member))
                    {
                        yield return leafMember;
                    }
                }
            }
        }

        /// <summary>
        /// Yields the container itself, then each plain member directly, and recurses into members
        /// that are containers. For a container A whose members are x and a container B holding y,
        /// the order is A, x, B, y.
        /// </summary>
        private static IEnumerable<ITaskSystemMember> IterateMembers(ITaskSystemContainer element)
        {
            yield return element;

            foreach (var member in element.Members)
            {
                if (member is ITaskSystemContainer container)
                {
                    foreach (var leafMember in IterateMembers(container))
                        yield return leafMember;
                }
                else
                {
                    yield return member;
                }
            }
        }

        /// <summary>
        /// Same pre-order walk as IterateMembers, but non-container members are skipped. For the A,
        /// x, B, y example it yields only A and B.
        /// </summary>
        private static IEnumerable<ITaskSystemContainer> IterateContainers(ITaskSystemContainer container)
        {
            yield return container;

            foreach (var member in container.Members)
            {
                if (!(member is ITaskSystemContainer)) continue;

                foreach (var cont in IterateContainers(member as ITaskSystemContainer))
                {
                    yield return cont;
                }
            }
        }

        /// <summary>
        /// Gets all parameters in the Ecosystem, recursively.
        /// </summary>
        public IEnumerable<IParameter> AllParametersRecursive
        {
            // Only parameters held by containers are collected, from every nesting level; members
            // that are not containers add none.
            get
            {
                foreach (var container in AllContainersRecursive)
                {
                    foreach (var parameter in container.Parameters)
                    {
                        yield return parameter;
                    }
                }
            }
        }
        /// <summary>
        /// Gets all linked parameters in the Ecosystem, recursively..
        /// </summary>
        public IEnumerable<ILinkedParameter> AllLinkedParametersRecursive
        {
            get
            {
                foreach (var parameter in AllParametersRecursive)
                {
                    if (!(parameter is ILinkedParameter)) continue;

                    yield return parameter as ILinkedParameter;
                }
            }
        }

        /// <summary>
        /// Tasks come only from modules found anywhere in the tree, listed in walk order.
        /// </summary>
        public IEnumerable<Task> AllTasks
        {
            get
            {
                foreach (var module in AllModulesRecursive)
                {
                    foreach (var task in module.Tasks)
                    {
                        yield return task;
                    }
                }
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public TaskEcosystem()
        {
            // Create statistics lookup table.
            _stats = new TaskEcosystemStats(this);

            // Create list of members.
            _members = new List<ITaskSystemContainer>();
        }

        /// <summary>
        /// Adds a container to the ecosystem and links and resolves the parameters.
        /// </summary>
        /// <param name="member">The container to add.</param>
        /// <param name="resolveOption">Whether the special functions in the parameter values of the member are replaced by their results.</param>
        public void AddMember(ITaskSystemContainer member, ResolveOption resolveOption = ResolveOption.None)
        {
            // Rejecting null here keeps _members free of null entries, which the recursive walks
            // would otherwise dereference.
            if (member == null) throw new ArgumentNullException(nameof(member));

            _members.Add(member);

            // Only this option parses special functions, and only in the new member's own
            // Parameters; parameters of containers nested under it are not parsed.
            if (resolveOption == ResolveOption.MemberOnly_ParseSpecialFunctions)
                ParseSpecialFunctionsForMember(member);

            // Links and resolution are redone across every member, including ones added earlier,
            // and links are applied to all parameters before any parameter is resolved.
            ApplyLinkedParameters();
            ResolveParameters();
        }

        /// <summary>
        /// Implodes all special functions in the values of all parameters.
        /// </summary>
        /// <param name="member">A ITaskSystemContainer whose parameter values will no longer contain special functions, but the result of those special functions.</param>
        private void ParseSpecialFunctionsForMember(ITaskSystemContainer member)
        {
            foreach (var parameter in member.Parameters)
            {
                ParseSpecialFunctionsForParameter(parameter);
            }
        }
        /// <summary>
        /// Implodes all special functions in the values of one parameter.
        /// </summary>
        /// <param name="p">A ILinkedParameter whose parameter value will no longer contain special functions, but the result of those special functions.</param>
        private void ParseSpecialFunctionsForParameter(IParameter p)
        {
            var defaults = p.DefaultValues;

            // Each of the three default values is replaced by its parsed result, and
            // Value1Encrypted is assigned the value read through defaults.
            p.DefaultValues.Value1           = Functions.ParseSpecialFunctions(defaults.Value1);
            p.DefaultValues.Value2           = Functions.ParseSpecialFunctions(defaults.Value2);
            p.DefaultValues.Value3           = Functions.ParseSpecialFunctions(defaults.Value3);
            p.DefaultValues.Value1Encrypted  = defaults.Value1Encrypted;
        }

        /// <summary>
        /// Cleans up the ecosystem.
        /// </summary>
        public void Disconnect()
        {
            // Unresolve and unlink all Parameters.
            UnapplyLinkedParameters();
            // Reverses AddMember's order, removing links before unresolving. _members is left as
            // it is.
            UnresolveParameters();
        }

        /// <summary>
        /// Every linked parameter is attached to every parameter in the ecosystem, itself included,
        /// before its links are applied. This costs L × P Attach calls: 3 linked parameters among
        /// 20 total give 60 calls, and the tree is walked again for each linked parameter.
        /// </summary>
        public void ApplyLinkedParameters()
        {
            foreach (var linkedP in AllLinkedParametersRecursive)
            {
                foreach (var p in AllParametersRecursive)
                {
                    linkedP.Attach(p);
                }

                // Create links where appropriate.
                linkedP.ApplyLinks();
            }
        }

        /// <summary>
        /// The same full attach pass runs before UnapplyLinks, so each linked parameter can see
        /// every parameter it may have linked to.
        /// </summary>
        public void UnapplyLinkedParameters()
        {
            foreach (var linkedP in AllLinkedParametersRecursive)
            {
                foreach (var p in AllParametersRecursive)
                {
                    linkedP.Attach(p);
                }

                // Unapply links.
                linkedP.UnapplyLinks();
            }
        }

        /// <summary>
        /// Asks every linked parameter in the tree to drop its link for the given GUID.
        /// </summary>
        public void UnlinkSkippedModuleParameters(Guid referenceGUID)
        {
            foreach (var leafMember in AllLinkedParametersRecursive)
            {
                leafMember.RemoveLink(referenceGUID);
            }
        }

        /// <summary>
        /// Resolve all loose Parameters.
        /// </summary>
        internal void ResolveParameters()
        {
            // Linked and plain parameters alike are resolved.
            foreach (var param in AllParametersRecursive)
            {
                param.Resolve();
            }
        }

        /// <summary>
        /// Unresolve all Parameters.
        /// </summary>
        public void UnresolveParameters()
        {
            foreach (var param in AllParametersRecursive)
            {
                param.Unresolve();
            }
        }
        
        /// <summary>
        /// Verifies the usage of every parameter in all members of the ecosystem.
        /// </summary>
        public void VerifyParameters()
        {
            // Each parameter is checked against each top-level container, giving P × (top-level
            // count) calls. Nested containers are not passed in directly.
            foreach (var param in AllParametersRecursive)
            {
                foreach (var container in Members)
                {
                    var p = param;

                    container.VerifyParameterUsage(p);
                }
            }
        }

        public void PersistParameterValues()
        {
            foreach (var parameter in AllParametersRecursive)
            {
                parameter.PersistValues();
            }
        }

        /// <summary>
        /// member, containerGuid and jobGuid hold the matching key for the current job parameter.
        /// They start from the job-level input and may be overridden per job parameter.
        /// </summary>
        public void ProcessInputParameters(JobInputParameterList inputParameters)
        {
            var member = default(string);

            var containerGuid = default(Guid);
            var jobGuid = default(Guid);

            // The method returns early on a null input list or when Stats reports no tasks.
            if (inputParameters == null) return;
            if (Stats.NumberOfTasks <= 0) return;

            // This runs before the emptiness checks, so its side effect of setting NoInput still
            // happens when inputParameters is empty. The result is a lazy query that is evaluated
            // again by Count() and by each loop below.
            var modelParameters = GetInputParameters();

            if (inputParameters.Count <= 0) return;

            if (modelParameters.Count() <= 0) return;

            // Every parameter that needs input starts flagged as having none; only a matching job
            // value below clears the flag.
            foreach (Parameter modelParam in modelParameters)
            {
                modelParam.NoInput = true;
            }

            foreach (var jobInputParameter in inputParameters)
            {
                member = jobInputParameter.Type.ToLower();
                containerGuid = jobInputParameter.TaskContainerGuid;
                jobGuid = jobInputParameter.JobGuid;

                if (jobInputParameter.JobParameters == null) continue;

                foreach (var jobParameter in jobInputParameter.JobParameters)
                {
                    // The job name is trimmed and upper-cased, while the model name below is only
                    // upper-cased, so the match ignores case on both sides.
                    var jobParameterName    = jobParameter.Name.Trim().ToUpper();

                    // Resetting to the job-level type and container GUID keeps an override from
                    // the previous job parameter from carrying over.
                    member = jobInputParameter.Type.ToLower();
                    containerGuid = jobInputParameter.TaskContainerGuid;

                    foreach (Parameter modelParam in modelParameters)
                    {
                        // A per-parameter container GUID replaces the job-level one only when it
                        // converts to a GUID and passes IsValid.
                        if ((jobParameter.TaskContainerGuid.ToGuidOrNull().HasValue) && (jobParameter.TaskContainerGuid.ToGuidOrNull().IsValid()))
                            containerGuid = jobParameter.TaskContainerGuid.ToGuid();

                        // A non-empty per-parameter container type replaces the job-level type and
                        // is lower-cased for the comparison.
                        if (!string.IsNullOrEmpty(jobParameter.TaskContainerType))
                            member = jobParameter.TaskContainerType.ToLower();

                        var modelParameterName      = modelParam.Name.ToUpper();
                        // The model parameter's identity comes from its container's Parent: type
                        // (lower-cased), key and job GUID.
                        var modelParameterBelongsTo = modelParam.Container.Parent.Type.ToLower();
                        var modelParameterKey       = modelParam.Container.Parent.Key;
                        var modelJobGuid            = modelParam.Container.Parent.JobGuid;

                        // All four must match. For example, a job parameter " speed " with type
                        // "Module" matches a model parameter "Speed" whose parent type is
                        // "module", provided the container key and job GUID are also equal.
                        if (
                            (!member.Equals(modelParameterBelongsTo)) ||
                            (!containerGuid.Equals(modelParameterKey)) ||
                            (!jobGuid.Equals(modelJobGuid)) ||
                            (!jobParameterName.Equals(modelParameterName))
                            )
                        {
                            continue;
                        }

                        var v1 = jobParameter.Value1;
                        var v2 = jobParameter.Value2;
                        var v3 = jobParameter.Value3;
                        var v4 = jobParameter.Value1Encrypted;

                        // Values are replaced by a new ParameterValues built from the job
                        // parameter, and the NoInput flag is cleared. The break stops at the first
                        // match, so each job parameter fills at most one model parameter; a later
                        // matching job parameter overwrites it.
                        modelParam.Values = new ParameterValues(v1, v2, v3, v4);
                        modelParam.NoInput = false;
                        break;
                    }
                }
            }
        }

        public IEnumerable<IParameter> GetInputParameters()
        {
            // Picks Parameter instances that either need no schedule-job input or need it but are
            // linked; these are flagged NoInput.
            var parameters = AllParametersRecursive.Where(p =>
            {
                var parameter = p as Parameter;
                if (parameter == null) return false;

                if (p.NeedsInput(ParameterAction.InputValueScheduleJob))
                {
                    return p.IsLinked();
                }

                return true;
            });

            parameters.ForEach(p => (p as Parameter).NoInput = true);

            // Returns a separate lazy query of parameters that need schedule-job input and are not
            // linked. This set does not overlap with the ones flagged above, and it is evaluated
            // again on each enumeration.
            return AllParametersRecursive.Where(p => p.NeedsInput(ParameterAction.InputValueScheduleJob) && !p.IsLinked());
        }
    }
}
