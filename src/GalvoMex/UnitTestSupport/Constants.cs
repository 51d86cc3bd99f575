namespace GalvoMex.UnitTestSupport
{
    /// <summary>
    /// Messages of the unit test support helpers.
    /// </summary>
    internal static class Constants
    {
        public const string strExBadTarget = "The target object must not be null.";
    }
}
