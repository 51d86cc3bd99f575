/*
 * Builds a runbook, job and module hierarchy from XML strings, adds it to a TaskEcosystem and
 * checks what the ecosystem derives from it: counts, linked and referenced parameter values, usage
 * flags, persisted values, scheduling input, values loaded from a master-job row, and the XML the
 * builders write back. The static helpers compose that XML: Param writes one parameter, Task
 * writes one task, JobTasks writes a job's module with three parameters and two tasks, and
 * LoadRunbook wraps that job in a runbook. ModuleId, JobId and RunbookId tie the links, job
 * containers and asserts of every test to the same objects.
 */
using System;
using System.Linq;
using System.Xml;
using ELROVAN.AutomationManager.Entities.Repository;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.ObjectModel
{
    public class TaskSystemTests
    {
        /// <summary>
        /// The three Guids are made once, when the class is first used, so the XML from separate
        /// helper calls and the expected values in the asserts agree within a run.
        /// </summary>
        internal static readonly Guid ModuleId = Guid.NewGuid(), JobId = Guid.NewGuid(), RunbookId = Guid.NewGuid();

        /// <summary>
        /// The value goes into Value1, Value2 and Value3 stay empty, and Type is always 0. links is
        /// placed inside Value1 after the value (LoadRunbook passes a ValuePath there), and extra
        /// goes after DefaultValues (JobTasks passes an InputTiming there).
        /// </summary>
        internal static string Param(string name, string value, string extra = "", string links = "") =>
            $"<Parameter><Name>{name}</Name><Type>0</Type><DefaultValues><Value1><Value>{value}</Value>{links}</Value1>" +
            $"<Value2><Value/></Value2><Value3><Value/></Value3></DefaultValues>{extra}</Parameter>";

        /// <summary>
        /// attributes is pasted straight after "&lt;Task", so it must start with a space; inner
        /// goes before the Property element and body after it, and each call writes a new task
        /// Guid.
        /// </summary>
        internal static string Task(string type, string body = "", string attributes = "", string inner = "") =>
            $"<Task{attributes}>{inner}<Property><Enabled>true</Enabled><Type>{type}</Type><Guid>{Guid.NewGuid()}</Guid></Property>{body}</Task>";

        // The tasks of a job as the XmlBuilder writes them: the first task carries the module and its parameters.
        internal static string JobTasks() =>
            "<Tasks>" +
            Task("SetVariable", attributes: " FirstTask=\"true\" Module=\"true\"", inner:
                $"<Module><Guid>{ModuleId}</Guid><Name>Install</Name><Description>d</Description></Module>" +
                "<Parameters>" + Param("app", "office") + Param("path", "C:\\{{app}}") + Param("unused", "x",
                    "<InputTiming><ScheduleJob>false</ScheduleJob></InputTiming>") + "</Parameters><LimitInvoke>true</LimitInvoke>") +
            Task("RunCommand", "<Command>setup.exe /dir {{path}}</Command>") +
            "</Tasks>";

        // A runbook (repository XML) with a runbook parameter linked for reading and writing to the module parameter "app".
        internal static Runbook LoadRunbook()
        {
            // ReferenceElement is ModuleId and ReferenceName is "app", which points the runbook
            // parameter "product" at the module parameter "app" that JobTasks writes.
            var link = $"<ValuePath><Link ReferenceElement=\"{ModuleId}\" ReferenceContainer=\"module\" LinkType=\"3\"><ReferenceName>app</ReferenceName></Link></ValuePath>";
            var properties = XmlOperations.CreateDocument(
                "<runbook><rbparameters>" + Param("product", "visio", links: link) + "</rbparameters><jobs>" +
                $"<job><guid>{JobId}</guid><JobInstanceGuid>{JobId}</JobInstanceGuid><Who type=\"modules\"><Name>first</Name></Who>" +
                JobTasks() + "</job></jobs></runbook>", XmlEncodingType.UTF_16);

            // The cast gives the null a type, so the overload taking a client and RunbookData is
            // chosen; the test stops here if TryCreate returns false.
            Assert.True(Runbook.TryCreate((ELROVAN.DataAccess.DbClient.IDbClient)null, new RunbookData { Guid = RunbookId, Name = "Office", Properties = properties }, out Runbook runbook));
            return runbook;
        }

        [Fact]
        public void RunbookFromXmlLinksResolvesVerifiesAndPersistsParameters()
        {
            var runbook = LoadRunbook();
            var ecosystem = new TaskEcosystem();
            ecosystem.AddMember(runbook);

            // The four parameters are product on the runbook plus app, path and unused on the
            // module; only product carries a link, and the two tasks are SetVariable and
            // RunCommand.
            Assert.Equal(new[] { 1, 1, 1, 2, 4, 1 }, new[] { ecosystem.Stats.NumberOfRunbooks, ecosystem.Stats.NumberOfJobs,
                ecosystem.Stats.NumberOfModules, ecosystem.Stats.NumberOfTasks, ecosystem.Stats.NumberOfParameters, ecosystem.Stats.NumberOfLinkedParameters });
            var module = ecosystem.AllModulesRecursive.Single();
            // LimitInvoke comes from the LimitInvoke element that JobTasks puts into the first
            // task.
            Assert.Equal(new object[] { ModuleId, "Install", true }, new object[] { module.Key, module.Name, module.LimitInvoke });
            Assert.Equal(JobId, module.JobGuid);

            // "app" reads the runbook parameter; "path" resolves its {{app}} reference.
            var parameters = module.Parameters.ToDictionary(p => p.Name);
            // The XML default of app is "office", so "visio" here can only come from the linked
            // runbook parameter.
            Assert.Equal("visio", parameters["app"].Values.Value1);
            // path's default "C:\{{app}}" takes app's linked value, so the chain from product to
            // app to path gives "C:\visio".
            Assert.Equal("C:\\visio", parameters["path"].Values.Value1);

            ecosystem.VerifyParameters();
            // The only references in the XML are {{path}} in the RunCommand and {{app}} in path's
            // default; unused appears in neither.
            Assert.True(parameters["path"].IsUsed);
            Assert.True(parameters["app"].IsUsed);
            Assert.False(parameters["unused"].IsUsed);

            ecosystem.PersistParameterValues();
            // After persisting, the parameter's own XML holds the resolved text in place of the
            // "C:\{{app}}" template.
            Assert.Equal("C:\\visio", parameters["path"].Xml.SelectSingleNode("DefaultValues/Value1/Value").InnerText);

            // Writing the linked module parameter writes through to the runbook parameter.
            parameters["app"].Values = new ParameterValues("project");
            Assert.Equal("project", runbook.Parameters.Single().Values.Value1);
        }

        // References resolve through chains and regardless of case; a reference to itself gives the parameter's name,
        // an unknown one stays as it is.
        [Theory]
        [InlineData("x{{b}}", "x3")]
        [InlineData("{{B}}/{{c}}", "3/3")]
        [InlineData("{{a}}", "a")]
        [InlineData("{{zzz}}", "{{zzz}}")]
        public void ParameterReferencesResolve(string value, string resolved)
        {
            // A Module made without XML takes its parameters one by one, in the order a, b, c, so
            // Parameters[0] below is always a.
            var module = new Module();
            foreach (var xml in new[] { Param("a", value), Param("b", "{{c}}"), Param("c", "3") })
                module.AddParameter(XmlOperations.CreateDocument(xml, XmlEncodingType.UTF_16).DocumentElement);
            // The values are read only after the module joins an ecosystem. In the first case a is
            // "x{{b}}", b is "{{c}}" and c is "3", so a becomes "x3".
            new TaskEcosystem().AddMember(module);

            Assert.Equal(resolved, module.Parameters[0].Values.Value1);
        }

        // The values entered for a job when it is scheduled go to the job's module parameters.
        [Fact]
        public void JobInputValuesGoToTheModuleParameters()
        {
            // The job tasks are loaded here without a runbook around them, and the one module they
            // define is taken from the returned collection.
            var module = Module.LoadModulesFromTasks(XmlOperations.CreateDocument(JobTasks(), XmlEncodingType.UTF_16)).Values.Single();
            var ecosystem = new TaskEcosystem();
            ecosystem.AddMember(module);
            // The input is addressed to this module by the type "module", its Key and its JobGuid.
            var input = new JobInputParameter { Type = "module", TaskContainerGuid = module.Key, JobGuid = module.JobGuid };
            // This entry names a runbook container by RunbookId, and no runbook is in this
            // ecosystem; the asserts below check only app and path.
            input.JobParameters.Add(new JobParameter { Name = "product", Value1 = "x", TaskContainerGuid = RunbookId.ToString(), TaskContainerType = "runbook" });
            input.JobParameters.Add(new JobParameter { Name = "app", Value1 = "word" });
            input.JobParameters.Add(new JobParameter { Name = "path", Value1 = "D:\\word" });

            ecosystem.ProcessInputParameters(new JobInputParameterList { input });

            var parameters = module.Parameters.Cast<Parameter>().ToDictionary(p => p.Name);
            // path gets its own input "D:\word" rather than a value built from app, since that
            // input holds no reference.
            Assert.Equal("word D:\\word", parameters["app"].Values.Value1 + " " + parameters["path"].Values.Value1);
            Assert.False(parameters["app"].NoInput);
            Assert.False(parameters["path"].NoInput);
        }

        // A runbook loaded from its master job: the values of a job container, the third too, reach the module's parameter.
        [Fact]
        public void RunbookFromItsMasterJobTakesTheValuesOfItsJobContainers()
        {
            Guid masterJob = Guid.NewGuid();
            // The job element around JobTasks also carries a jobcontainer for module ModuleId in
            // job JobId, giving "app" the values word, 2 and 3, which differ from the defaults
            // Param writes.
            string tasks = $"<Tasks><job><guid>{JobId}</guid><JobInstanceGuid>{JobId}</JobInstanceGuid><Who type=\"modules\"><Name>first</Name></Who>" + JobTasks() +
                $"<jobcontainer type=\"module\" guid=\"{ModuleId}\" jobguid=\"{JobId}\"><name>app</name><type>0</type><value1>word</value1><value2>2</value2><value3>3</value3></jobcontainer></job></Tasks>";
            using (var db = new TestDatabase())
            {
                // The Tasks column is filled through CONVERT ... USING utf16le, and the statement
                // ends in ";\n" because RunScript splits statements only at a ';' that ends a
                // line.
                db.RunScript("INSERT INTO tblMasterJob (Guid, Status, Name, Module_Guid, Module_Name, ScheduleDateTime, IsRunBook, Tasks) VALUES " +
                             $"('{masterJob}', 1, 'Office', '{RunbookId}', 'Office', '20240101120000', 1, CONVERT('{tasks}' USING utf16le));\n");
                ComponentsTests.WithClient(client =>
                {
                    Assert.True(MasterJobSchema.TryLoad(client, masterJob, out MasterJobSchema schema));
                    // Result is used as a bool by Assert.True, with its Error as the failure
                    // message.
                    Result result = Runbook.TryCreate(client, schema, out Runbook runbook);
                    Assert.True(result, result.Error);
                    var ecosystem = new TaskEcosystem();
                    ecosystem.AddMember(runbook);
                    var app = ecosystem.AllModulesRecursive.Single().Parameters.Single(p => p.Name == "app");
                    Assert.Equal(new[] { "word", "2", "3" }, new[] { app.Values.Value1, app.Values.Value2, app.Values.Value3 });
                    return 0;
                });
            }
        }

        [Fact]
        public void XmlBuildersWriteTasksJobsAndParameters()
        {
            var runbook = LoadRunbook();
            var ecosystem = new TaskEcosystem();
            ecosystem.AddMember(runbook);

            // The flat tasks of the ecosystem load back as a runbook job with its module.
            var tasks = XmlBuilder.CreateTasks(ecosystem);
            // CreateTasks flattens the ecosystem into one task list; loading that list back must
            // yield the same job key and module.
            var job = RunbookJob.LoadFromTasks(tasks.DocumentElement);
            var module = job.Modules.Single();
            Assert.Equal(JobId, job.Key);
            // The order is the one JobTasks writes the parameters in.
            Assert.Equal(new[] { "app", "path", "unused" }, module.Parameters.Select(p => p.Name));
            Assert.Equal(2, module.Tasks.Count);

            var jobs = XmlBuilder.CreateJobs(runbook);
            // In this document the owner type is an attribute of each Parameter element, read as
            // "Type:Name".
            var owners = jobs.DocumentElement.SelectNodes("ParameterTaskGroup/Parameters/Parameter").Cast<XmlNode>()
                .Select(p => XmlOperations.GetAttributeValue(p, "Type") + ":" + XmlOperations.GetNodeValue(p, "Name"));
            Assert.Equal(new[] { "runbook:product", "module:app", "module:path", "module:unused" }, owners);

            // Scheduling asks for the parameters that are not linked to another and not set to be left out.
            var inputs = XmlBuilder.CreateInputParameters(ecosystem, false);
            Assert.True(XmlOperations.GetBoolAttributeValue(inputs.DocumentElement, "HasParameters", false));
            // Here the owner type sits on the ParameterTaskGroup two levels above each Parameter,
            // unlike in the jobs document above.
            var asked = inputs.DocumentElement.SelectNodes("ParameterTaskGroup/Parameters/Parameter").Cast<XmlNode>()
                .Select(p => XmlOperations.GetAttributeValue(p.ParentNode.ParentNode, "Type") + ":" + XmlOperations.GetNodeValue(p, "Name") + "=" + XmlOperations.GetNodeValue(p, "Value"));
            // path is offered with its resolved value, not its template.
            Assert.Equal(new[] { "runbook:product=visio", "module:path=C:\\visio" }, asked);

            var outputs = XmlBuilder.CreateOutputParameters(runbook, false);
            // The output document lists the runbook parameter product as its first Parameter.
            Assert.Equal("product", outputs.DocumentElement.SelectSingleNode("Parameter/Name").InnerText);
        }
    }
}
