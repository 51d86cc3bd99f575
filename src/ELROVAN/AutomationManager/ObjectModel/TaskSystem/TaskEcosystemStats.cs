/*
 * Computes counts over a TaskEcosystem on demand, with nothing cached: each property walks the
 * ecosystem's collections again every time it is read, so its value follows the current state.
 * Runbooks, jobs, projects and modules are counted from the recursive member list, and parameter
 * kinds from the recursive parameter list. Tasks are counted separately, skipping hidden ones.
 */
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Tasks;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    public class TaskEcosystemStats
    {
        private readonly TaskEcosystem _ecosystem;

        public TaskEcosystemStats(TaskEcosystem ecosystem)
        {
            _ecosystem = ecosystem;
        }

        public int NumberOfRunbooks { get { return CountTypes<Runbook>(); } }
        public int NumberOfJobs { get { return CountTypes<RunbookJob>(); } }
        public int NumberOfProjects
        { get { return CountTypes<Project>(); } }
        public int NumberOfModules
        { get { return CountTypes<Module>(); } }
        public int NumberOfParameters
        { get { return CountParameters<IParameter>(); } }
        public int NumberOfLinkedParameters
        { get { return CountParameters<ILinkedParameter>(); } }
        public int NumberOfTasks
        {
            get
            {
                int count = 0;
                // Only tasks whose IsHidden is false are counted.
                foreach (var task in _ecosystem.AllTasks)
                {
                    if (!task.IsHidden)
                        count++;
                }
                return count;
            }
        }

        private int CountTypes<T>()
        {
            int count = 0;
            foreach (var item in _ecosystem.AllMembersRecursive)
            {
                // Checks the runtime type, so an instance of a class derived from T also counts
                // toward T.
                if (typeof(T).IsAssignableFrom(item.GetType()))
                    count++;
            }
            return count;
        }

        private int CountParameters<T>()
        {
            int count = 0;
            foreach (var item in _ecosystem.AllParametersRecursive)
            {
                // Same type test as CountTypes, so every parameter whose class implements the
                // given interface is counted.
                if (typeof(T).IsAssignableFrom(item.GetType()))
                    count++;
            }
            return count;
        }
    }
}
