using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using System;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Evaluators;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Tasks;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    public class Example
    {
        public static TaskEcosystem Doe()
        {
            TaskEcosystem taskEcosystem = new TaskEcosystem();

            Runbook runbook = new Runbook();

            //module 1 and therefor all tasks and project 1 and the shared parameter 'name'...
            Module module = new Module {Name = "installation"};
            module.AddTask(new Task{Name = "install-microsoft-office-step-one"}, null, null);
            module.AddTask(new Task { Name = "remember-the-milk" }, null, null);
            ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters.Parameter nameParam = new ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters.Parameter("name");
            module.AddParameter(nameParam);

            Project project = new Project {Name = "office installation"};
            project.AddModule(module, Guid.NewGuid(), null);

            //module 2 and therefor all tasks of project 2....
            Module module2 = new Module {Name = "installation"};
            module2.AddTask(new Task { Name = "install-microsoft-office-step-one" }, null, null);
            module2.AddTask(new Task { Name = "remember-the-milk" }, null, null);
            module2.AddParameter(new ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters.Parameter("name"));

            //run book needs a new job, a master job this time. two choices because two kinds of jobs..
            RunbookJob runbookJob = new RunbookJob(Guid.NewGuid(), "office installation job");
            runbookJob.AddModule(module2, Guid.NewGuid());
            runbook.AddJob(runbookJob, null);

            //run book needs a new job, a project this time. two choices because two kinds of jobs..
            RunbookJob runbookJob2 = new RunbookJob(Guid.NewGuid(), "office installation project job");
            runbookJob2.AddProject(project, Guid.NewGuid());
            runbook.AddJob(runbookJob2, null);

            //book share a parameter among all the things..
            ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters.LinkedParameter lp = new LinkedParameter("name");
            lp.AddLink(nameParam, LinkType.Read);
            runbook.AddParameter(lp);

            taskEcosystem.AddMember(runbook, ResolveOption.None);

            return taskEcosystem;
        }
    }
}
