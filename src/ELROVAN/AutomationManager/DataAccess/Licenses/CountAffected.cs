namespace ELROVAN.AutomationManager.DataAccess.Licenses
{
    /// <summary>
    /// Records-affected counts handed to a DataOKResult.
    /// </summary>
    public static class CountAffected
    {
        public const int Zero = 0;
        public const int One = 1;
    }
}
