namespace ELROVAN.AutomationManager.ObjectModel.Scheduling
{
    /// <summary>Names of the kinds of "what" of a job.</summary>
    public static class WhatTypes
    {
        public const string RUNBOOK = "Runbook";
        public const string PROJECT = "Project";
        public const string MODULE = "Module";
    }
}
