/*
 * Turns a VariableType into a concrete variable that wraps the given XML node, choosing TextValue,
 * PasswordValue or CredentialsValue as the value type. The overload taking a parent builds a
 * Variable tied to another variable, and the one taking a category builds a ToplevelVariable.
 * Variables chooses between them by whether the node carries a CategoryGUID.
 */
using System.Xml;

namespace ELROVAN.AutomationManager.ObjectModel.Variables
{
    internal static class VariableFactory
    {
        public static IVariable Create(VariableType type, XmlNode node, IVariable parent)
        {
            IVariable result;

            switch (type)
            {
                case VariableType.Text:
                    result = new Variable<TextValue>(node, parent);
                    break;
                case VariableType.PassWord:
                    result = new Variable<PasswordValue>(node, parent);
                    break;
                case VariableType.Credentials:
                    result = new Variable<CredentialsValue>(node, parent);
                    break;

                // Any other VariableType value falls back to a text variable, so this switch
                // always assigns a result.
                default:
                    result = new Variable<TextValue>(node, parent);
                    break;
            }

            return result;
        }

        public static IVariable Create(VariableType type, XmlNode node, VariableCategory category)
        {
            IVariable result = null;

            switch (type)
            {
                case VariableType.Text:
                    result = new ToplevelVariable<TextValue>(node, category);
                    break;
                case VariableType.PassWord:
                    result = new ToplevelVariable<PasswordValue>(node, category);
                    break;
                case VariableType.Credentials:
                    result = new ToplevelVariable<CredentialsValue>(node, category);
                    break;

                // The same fallback as the parent overload applies here: unlisted types become
                // text variables.
                default:
                    result = new ToplevelVariable<TextValue>(node, category);
                    break;
            }

            return result;
        }
    }
}
