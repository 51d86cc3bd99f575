/*
 * Evaluates a condition against a task-system parameter. Operand names the parameter, Value holds
 * the expected value and Operator chooses the comparison. The parameter is found by name in the
 * parent container of the owning condition. If it is not yet resolved, it is resolved for the read
 * and unresolved again afterwards, so its state is left as found. Both values are lowercased
 * before comparison. Password parameters are the exception: their stored and expected values are
 * decrypted and keep their case.
 */
namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
	using System;
	using System.Linq;
	using System.Xml;
	using Common.Security;
	using Common.Security.Encrypto;
	using GalvoMex;

	using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
	using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;

	[Serializable()]
	public class ParameterExpression : Expression
	{
		public ParameterExpression(object owner, XmlNode expressionNode) : base(owner, expressionNode) { }

		public override bool IsValid(object subject)
		{
			bool isValid = false;

			Condition condition = Owner as Condition;
			if (condition != null)
			{
				string parameterName = this.Operand;
				// The name match ignores case through ToUpper and takes the first hit. If no
				// parameter matches, the result stays false.
				IParameter parameter = condition.Owner.Parent.Parameters.ToList<IParameter>().Find(p => p.Name.ToUpper().Equals(parameterName.ToUpper()));
				if (parameter != null)
				{
					bool resolved = true;

					// resolved records whether this method did the resolving, so that only that
					// case is undone below.
					if (!parameter.IsResolved)
					{
						resolved = false;
						parameter.Resolve();
					}

					string parameterValue = string.Empty;
					// A null Value1 compares as an empty string.
					if (parameter.Values.Value1 != null)
					{
						parameterValue = parameter.Values.Value1.ToLower();
					}

					string expressionValue = this.Value.ToLower();

					// Attempt to decrypt the parameter value if required
					if (parameter.ParameterType == Enums.ParameterType.Password)
					{
						OldCryptoKeys legacyKeys = new OldCryptoKeys(19700219, "$%^&(^-+=/; *", false, true, false, CryptoManager.LegacyCryptoTypes.NormalAndEx);
						// The legacy keys and the AES key from EncryptionKeyProvider are passed
						// together to each Decrypt call.
						Aes256Key aesKey = new Aes256Key(Singleton<EncryptionKeyProvider>.Instance.BinaryCryptoKey);

						if (parameter.Values.Value1Encrypted)
						{
							System.Security.SecureString ss;
							if (new CryptoManager().Decrypt(parameter.Values.Value1, new object[] { legacyKeys, aesKey }, out ss))
							{
								parameterValue = ss.ToNormalString();
							}
						}
						else if (parameter.Values.Value1 != null)
						{
							parameterValue = parameter.Values.Value1;
						}

						System.Security.SecureString ss2;
						if (new CryptoManager().Decrypt(this.Value, new object[] { legacyKeys, aesKey }, out ss2))
						{
							expressionValue = ss2.ToNormalString();
						}
					}

					// Collapse resolution back
					if (!resolved)
					{
						// Unresolving is safe at this point because the values needed are already
						// copied into locals.
						parameter.Unresolve();
					}

					// Value comparision
					int compareResult = parameterValue.CompareTo(expressionValue);

					switch (this.Operator)
					{
						case "Matches":
							if (parameter.ParameterType != Enums.ParameterType.OptionListMultiSelect)
							{
								isValid = compareResult == 0;
							}
							else
							{
								// Both sides are wrapped in brackets, so a match must sit between
								// '[' and ']'. For example, "a][b" becomes "[a][b]", which
								// contains "[b]", while "ab" becomes "[ab]", which does not.
								isValid = string.Format("[{0}]", parameterValue).Contains(string.Format("[{0}]", expressionValue));
							}
							break;

						case "DoesntMatch":
							// For multi-select option lists, every operator except Matches leaves
							// isValid false.
							if (parameter.ParameterType != Enums.ParameterType.OptionListMultiSelect)
							{
								isValid = compareResult != 0;
							}
							break;

						case "GreaterOrEqualThan":
							if (parameter.ParameterType != Enums.ParameterType.OptionListMultiSelect)
							{
								isValid = compareResult >= 0;
							}
							break;

						case "LessThan":
							if (parameter.ParameterType != Enums.ParameterType.OptionListMultiSelect)
							{
								isValid = compareResult < 0;
							}
							break;

						case "GreaterThan":
							if (parameter.ParameterType != Enums.ParameterType.OptionListMultiSelect)
							{
								isValid = compareResult > 0;
							}
							break;

						case "LessOrEqualThan":
							if (parameter.ParameterType != Enums.ParameterType.OptionListMultiSelect)
							{
								isValid = compareResult <= 0;
							}
							break;

						case "ILike":
							if (parameter.ParameterType != Enums.ParameterType.OptionListMultiSelect)
							{
								// ILike tests the parameter value against the expected value as a
								// StringLike pattern, and ILike2 is its negation. An Operator not
								// listed here leaves the result false.
								isValid = StringLike.Like(parameterValue, expressionValue);
							}
							break;

						case "ILike2":
							if (parameter.ParameterType != Enums.ParameterType.OptionListMultiSelect)
							{
								isValid = !StringLike.Like(parameterValue, expressionValue);
							}
							break;
					}
				}
			}
			return isValid;
		}
	}
}
