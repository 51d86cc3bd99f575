/*
 * Callback taking a single integer push-communication statistic.
 */
namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public delegate void PushCommunicationStatisticsHandler(int value);
}
