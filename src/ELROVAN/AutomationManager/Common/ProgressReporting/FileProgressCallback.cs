/*
 * Progress callback for file work; the returned bool goes back to whoever raised it.
 */
namespace ELROVAN.AutomationManager.Common.ProgressReporting
{
    public delegate bool FileProgressCallback(object sender, FileProgress rp);
}
