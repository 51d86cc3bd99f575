/*
 * Kinds of input a parameter accepts, numbered zero to six.
 */
namespace ELROVAN.AutomationManager.Enums
{
    public enum ParameterType
    {
        Text = 0,
        OptionListSingleSelect = 1,
        Credentials = 2,
        OptionListMultiSelect = 3,
        TextMultiline = 4,
        Password = 5,
        File = 6,
    }
}
