/*
 * Tests the module folder tree and the variables containers. The tree is built from flat folder
 * rows and queried for folders and parents. The variables tests create a global container, add
 * categories and typed variables, and always read results back through a new container built from
 * the Xml property. That way every check covers the stored XML rather than in-memory objects. A
 * team container is layered on the global one, and its overrides are read back the same way.
 */
using System;
using System.Linq;
using System.Xml;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Containers;
using ELROVAN.AutomationManager.ObjectModel.Variables;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.ObjectModel
{
    public class FolderAndVariablesTests
    {
        [Fact]
        public void FolderTreeFromFolderRows()
        {
            // orphan's parent is a fresh Guid that belongs to no row, so that parent never exists
            // in the tree.
            Guid root = Guid.NewGuid(), child = Guid.NewGuid(), grandChild = Guid.NewGuid(), orphan = Guid.NewGuid();
            // The rows are out of order, with the grandchild before its parents, so the tree must
            // not depend on parents being listed first.
            var tree = new ModuleFolderTree(new IFolderEntity[]
            {
                new FolderEntity(grandChild, "c", child), new FolderEntity(root, "a", Guid.Empty),
                new FolderEntity(child, "b", root), new FolderEntity(orphan, "x", Guid.NewGuid()),
            });

            // The orphan still counts among the folders; only its parent lookup fails.
            Assert.Equal(4, tree.Folders.Count());
            Assert.True(tree.TryGetFolder(grandChild, out IFolderEntity folder));
            Assert.True(tree.TryGetParentFolderId(grandChild, out Guid parent));
            Assert.Equal(child, parent);
            Assert.True(tree.TryGetParentFolder(folder, out IFolderEntity parentFolder));
            Assert.Equal("b", parentFolder.Name);
            // root's parent is Guid.Empty and orphan's parent is unknown, so both are expected to
            // report no parent id.
            Assert.False(tree.TryGetParentFolderId(root, out _));
            Assert.False(tree.TryGetParentFolderId(orphan, out _));
            Assert.False(tree.TryGetFolder(Guid.NewGuid(), out _));
        }

        /// <summary>
        /// Wraps inner XML in a Value element; every variable type below, text and password
        /// included, is given its value through a UserName child.
        /// </summary>
        private static XmlElement Value(string inner) => XmlOperations.CreateDocument("<Value>" + inner + "</Value>", XmlEncodingType.UTF_16).DocumentElement;

        // Global variables (text, password, credentials) in categories, kept as XML; a team overrides a value.
        [Fact]
        public void VariablesContainersKeepTextPasswordAndCredentials()
        {
            // A null XML argument starts an empty container; GetCategory(Guid.Empty) below returns
            // its default category, named "General" in the assertions.
            var global = new VariablesContainer(null);
            var servers = global.AddCategory("Servers");
            var host = global.AddVariable("Host", "the server", servers, VariableType.Text, Value("<UserName>srv1</UserName>")).Guid;
            var pin = global.AddVariable("Pin", "", servers, VariableType.PassWord, Value("<UserName>1234</UserName>")).Guid;
            var admin = global.AddVariable("Admin", "", global.GetCategory(Guid.Empty), VariableType.Credentials, Value("<UserName>adm</UserName><Password>secret</Password>")).Guid;

            // Read back from the XML.
            global = new VariablesContainer(global.Xml);
            // The default category comes first and the added one after it.
            Assert.Equal(new[] { "General", "Servers" }, global.GetCategories().Select(c => c.Name));
            var hostVariable = global.GetVariable(host);
            Assert.Equal(new object[] { "Host", "the server", "Servers", VariableType.Text, "srv1" },
                new object[] { hostVariable.Name, hostVariable.Description, hostVariable.Category.Name, hostVariable.Type, ((TextValue)hostVariable.Value).Text });
            // The lookup is by the lowercase name "pin" while the variable was added as "Pin", so
            // name lookup is expected to ignore case.
            Assert.Equal("1234", ((PasswordValue)global.GetVariable("pin").Value).Password);
            var credentials = (CredentialsValue)global.GetVariable(admin).Value;
            Assert.Equal("adm/secret", credentials.UserName + "/" + credentials.Password);
            // Variables come back in the order they were added to the category.
            Assert.Equal(new[] { host, pin }, global.GetVariablesByCategory(servers.Guid).Select(v => v.Guid));

            // A team container takes the global variables and overrides the value of one.
            var team = new VariablesContainer(null, global);
            // A team container is expected to refuse new variables and return null.
            Assert.Null(team.AddVariable("Other", "", servers, VariableType.Text, null));
            team.UpdateVariable(host, Value("<UserName>srv2</UserName>"));
            // After a reload from the team XML, the override shows srv2 while the global container
            // still shows srv1; IsTopLevel is false for the overridden variable.
            team = new VariablesContainer(team.Xml, global);
            var teamHost = team.GetVariable(host);
            Assert.False(teamHost.IsTopLevel);
            Assert.Equal("Host srv2 srv1", teamHost.Name + " " + ((TextValue)teamHost.Value).Text + " " + ((TextValue)global.GetVariable(host).Value).Text);
            // The team sees the three global variables; the refused "Other" is not among them.
            Assert.Equal(3, team.GetVariables().Count());

            // Removing a category moves its variables to the default category.
            Assert.True(global.RemoveCategory("Servers"));
            global = new VariablesContainer(global.Xml);
            Assert.Equal("General", global.GetVariable(host).Category.Name);
        }

        // The value of a variable is changed twice; the XML keeps the last value.
        [Fact]
        public void VariableValueIsUpdatedTwice()
        {
            var global = new VariablesContainer(null);
            var host = global.AddVariable("Host", "", global.GetCategory(Guid.Empty), VariableType.Text, Value("<UserName>srv1</UserName>")).Guid;
            // The second update must replace the first rather than add a second value, so the
            // reloaded XML yields srv3.
            global.UpdateVariable(host, Value("<UserName>srv2</UserName>"));
            global.UpdateVariable(host, Value("<UserName>srv3</UserName>"));

            global = new VariablesContainer(global.Xml);
            Assert.Equal("srv3", ((TextValue)global.GetVariable(host).Value).Text);
        }
    }
}
