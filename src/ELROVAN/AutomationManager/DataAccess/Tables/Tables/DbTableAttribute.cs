/*
 * Attribute that ties a table class to its database table name, for example tblAgents; a class can
 * carry at most one.
 */
using GalvoMex.Reflection;
using System;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    class DbTableAttribute : ELROVANAttribute
    {
        public string TableName { get; private set; }

        public DbTableAttribute(string tableName)
        {
            TableName = tableName;
        }
    }
}
