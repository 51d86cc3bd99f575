/*
 * Expression kinds that test a subject against an operating system key, the first dispatcher, a
 * bit version or a computer function. Each IsValid reads its data from the agent's full entity
 * when the subject is a FullAgent. For any other subject, the bit version and computer function
 * kinds fall back to the local machine, while the OS and first dispatcher kinds return false. Only
 * the CompareOperator names are handled, and any other operator gives false. OS keys become
 * version enums through static helpers that trim and upper-case the key before comparing it with
 * the MagicStrings names.
 */
using System;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Common.OperatingSystem;
using ELROVAN.AutomationManager.ObjectModel.Components;
using GalvoMex;
using System.Xml;
using System.Collections.Generic;
namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
	public class OSMacExpression : Expression
	{
		public OSMacExpression(object owner, XmlNode expressionNode) : base(owner, expressionNode)
		{
		}

		public override bool IsValid(object subject)
		{
			var match = false;
			MacOSVersionType ver_expr = OSManager.GetMacOSVersion(Value);

			if (subject is FullAgent fagent)
			{
				var os = OSKey2OSVersions(fagent.FullEntity.ExtendedInfo.OS);

				// Only a key mapped to a version above zero is compared. Otherwise DoesntMatch
				// succeeds and Matches fails, so an agent with an unrecognised key counts as not
				// matching.
				if (os > 0)
				{
					switch ($"{Operator}")
					{
						case CompareOperator.EQUALS:
							// AnyVersion in the expression makes Matches true and DoesntMatch
							// false for every recognised agent version.
							match = os == ver_expr || ver_expr == MacOSVersionType.AnyVersion;
							break;

						case CompareOperator.NOTEQUALS:
							match = os != ver_expr && ver_expr != MacOSVersionType.AnyVersion;
							break;
					}
				}
				else if (Operator.Equals($"{CompareOperator.NOTEQUALS}"))
				{
					match = true;
				}
			}

			return match;
		}

		internal static MacOSVersionType OSKey2OSVersions(string key)
		{
			// A null key throws here, and any key other than the two names maps to UNKNOWN.
			var k = key.Trim().ToUpper();

			switch (k)
			{
				case MagicStrings.MAC_OS:
					return MacOSVersionType.Darwin;
				case MagicStrings.ANY_OS:
					return MacOSVersionType.AnyVersion;
			}
			return MacOSVersionType.UNKNOWN;
		}

	}

	
	#region ExpressionEvaluatorSubclasses

	internal class FirstDispatcherAccessExpression : Expression
	{
		public FirstDispatcherAccessExpression(object owner, XmlNode expressionNode) : base(owner, expressionNode) { }

		public override bool IsValid(object subject)
		{
			var match = false;
			if (subject is FullAgent fagent)
			{
				var clientName = fagent.FullEntity.ExtendedInfo.FullyQualifiedDomainName;
				// An agent without a fully qualified domain name gives false for every operator.
				if (clientName == null) return match;
				string comparisonValue;
				string value;

				if (subject is FullAgent fa)
				{
					// Each case trims and upper-cases both sides, so ' hub01 ' equals 'HUB01'. A
					// null first dispatcher or a null value gives false, even for DoesntMatch and
					// ILike2.
					switch (Operator)
					{
						case CompareOperator.EQUALS:
							comparisonValue = fa.FullEntity.FirstDispatcher;

							if (comparisonValue == null) return false; // no value, no match
							comparisonValue = comparisonValue.Trim().ToUpperInvariant();
							value = Value;
							if (value == null) return false; // no value, no match
							value = value.Trim().ToUpperInvariant();
							match = comparisonValue.Equals(value);
							break;
						case CompareOperator.NOTEQUALS:
							comparisonValue = fa.FullEntity.FirstDispatcher;

							if (comparisonValue == null) return false; // no value, no match
							comparisonValue = comparisonValue.Trim().ToUpperInvariant();
							value = Value;
							if (value == null) return false; // no value, no match
							value = value.Trim().ToUpperInvariant();
							match = !comparisonValue.Equals(value);
							break;
						case CompareOperator.LIKE:
							comparisonValue = fa.FullEntity.FirstDispatcher;

							if (comparisonValue == null) return false; // no value, no match
							comparisonValue = comparisonValue.Trim().ToUpperInvariant();
							value = Value;
							if (value == null) return false; // no value, no match
							value = value.Trim().ToUpperInvariant();
							// Both strings are already upper case here, so the Like test does not
							// depend on case.
							match = StringLike.Like(comparisonValue, value, StringLike.CompareMethod.Text);
							break;
						case CompareOperator.NOTLIKE:
							comparisonValue = fa.FullEntity.FirstDispatcher;

							if (comparisonValue == null) return false; // no value, no match
							comparisonValue = comparisonValue.Trim().ToUpperInvariant();
							value = Value;
							if (value == null) return false; // no value, no match
							value = value.Trim().ToUpperInvariant();
							match = !StringLike.Like(comparisonValue, value, StringLike.CompareMethod.Text);
							break;
					}
				}
			}

			return match;
		}
	}

	public class OSLinuxExpression : Expression
	{
		public OSLinuxExpression(object owner, XmlNode expressionNode) : base(owner, expressionNode) { }

		public override bool IsValid(object subject)
		{
			var match = false;
			var expression_os = OSManager.GetLinuxOSVersion(Value);
			
			if (subject is FullAgent fagent)
			{
				// supported turns true when any listed version equals the expression's version, or
				// when the expression is AnyVersion. The final switch lets it override match.
				var supported = false;
				var os = OSKey2OSVersions(fagent.FullEntity.ExtendedInfo.OS);

				if (os.Count > 0)
				{
					foreach (var supported_os in os)
					{
						switch ($"{Operator}")
						{
							case CompareOperator.EQUALS:
								if (supported_os == expression_os || expression_os == LinuxOSVersionType.AnyVersion)
								{
									supported = true;
								}
								break;

							case CompareOperator.NOTEQUALS:
								if (supported_os == expression_os || expression_os == LinuxOSVersionType.AnyVersion)
								{
									supported = true;
								}
								else
								{
									// match turns true as soon as any listed version differs, but
									// the final switch sets it back to false if some version was
									// supported.
									match = true;
								}
								break;
						}
					}
				}
				else
				{
					// maybe OS-Key is wrong or configured MarkerAccess OS does not exist in target environment
					if (Operator.Equals($"{CompareOperator.NOTEQUALS}"))
					{
						match = true;
					}
					else
					{
						match = false;
					}
				}

				// Example with DoesntMatch and a key listing SuSE and Ubuntu: against RedHat both
				// differ, so match is true, supported is false and the result is true. Against
				// Ubuntu, supported becomes true and the result is false. With Matches the result
				// is true only when supported, and an empty list gives false.
				switch ($"{Operator}")
				{
					case CompareOperator.EQUALS:
						if (supported)
						{
							match = true;
						}
						break;

					case CompareOperator.NOTEQUALS:
						if (supported)
						{
							match = false;
						}
						break;
				}
			}

			return match;
		}

		internal static List<LinuxOSVersionType> OSKey2OSVersions(string value)
		{
			var os_versions = new List<LinuxOSVersionType>();
			if (String.IsNullOrEmpty(value))
				return os_versions;

			// Unrecognised names are dropped, so a null, empty or all-unknown key gives an empty
			// list and sends IsValid to its else branch.
			var os_key = value.Split(new[] { ';' });
			for (var x = 0; x < os_key.Length; x++)
			{
				var k = os_key[x].Trim().ToUpper();

				switch (k)
				{
					case MagicStrings.LINUX_SUSE:
						os_versions.Add(LinuxOSVersionType.LinuxSuSe);
						break;
					case MagicStrings.LINUX_REDHAT:
						os_versions.Add(LinuxOSVersionType.LinuxRedHat);
						break;
					case MagicStrings.LINUX_AIX:
						os_versions.Add(LinuxOSVersionType.AIX);
						break;
					case MagicStrings.LINUX_UBUNTU:
						os_versions.Add(LinuxOSVersionType.LinuxUbuntu);
						break;

					case MagicStrings.LINUX_SUN_OS:
						os_versions.Add(LinuxOSVersionType.SunOS);
						break;
					
					case MagicStrings.ANY_OS:
						os_versions.Add(LinuxOSVersionType.AnyVersion);
						break;
				}
			}

			return os_versions;
		}

	}

	public class BitVersionExpression : Expression
	{
		public BitVersionExpression(object owner, XmlNode expressionNode) : base(owner, expressionNode) { }

		public override bool IsValid(object subject)
		{
			var match = false;
			int bitver;

			var fagent = subject as FullAgent;

			// Without an agent, the machine running the check counts: 64 on a 64-bit OS, otherwise
			// 32.
			if (fagent != null)
				bitver = fagent.FullEntity.ExtendedInfo.BitVersion;
			else
				bitver = Environment.Is64BitOperatingSystem ? 64 : 32;

			// int.Parse throws when Value is null or not an integer, and IsValid does not catch
			// the exception.
			var value = int.Parse(Value);

			switch ($"{Operator}")
			{
				case CompareOperator.EQUALS:
					match = value.Equals(bitver);
					break;

				case CompareOperator.NOTEQUALS:
					match = !value.Equals(bitver);
					break;
			}
			return match;
		}
	}

	public class ComputerFunctionExpression : Expression
	{
		public ComputerFunctionExpression(object owner, XmlNode expressionNode) : base(owner, expressionNode) { }

		public override bool IsValid(object subject)
		{
			var match = false;
			var fagent = subject as FullAgent;
			// sysinfo holds flag bits, taken from the agent or, without one, from the local
			// machine.
			var sysinfo = fagent != null
				? fagent.FullEntity.SystemInfo.Info
				: OSManager.GetMachineInfo();
			// An unknown function name throws ArgumentOutOfRangeException here, before the
			// operator is looked at.
			var systemFunction = (uint)ComputerFunctionToEnum(Value);

			switch ($"{Operator}")
			{
				case CompareOperator.EQUALS:
					// Matches needs every bit of the flag set: with sysinfo 0x6 and a flag of 0x2,
					// 0x6 & 0x2 is 0x2, so the result is true. A flag of 0x1 gives 0 and false.
					var is_equal = (sysinfo & systemFunction).Equals(systemFunction);

					match = is_equal;

					break;

				case CompareOperator.NOTEQUALS:
					var is_not_equal = !(sysinfo & systemFunction).Equals(systemFunction);

					match = is_not_equal;

					break;
			}

			return match;
		}

		private static SVType ComputerFunctionToEnum(string function)
		{
			// The name is matched by its hash alone, not by string comparison. Since the hash uses
			// the exact characters, the lookup is case-sensitive.
			var hashcode = ComputeStringHash(function);

			switch (hashcode)
			{
				case 18818719:
					return SVType.SQLServer;
				case 289114559:
					return SVType.DomainCtrl;
				case 3004294119:
					return SVType.DomainBakctrl;
				case 696962731:
					return SVType.TimeSource;
				case 1645077215:
					return SVType.AFP;
				case 3787834003:
					return SVType.Novell;
				case 1606639348:
					return SVType.DomainMember;
				case 2165172943:
					return SVType.PrintQServer;
				case 4002548848:
					return SVType.DialinServer;
				case 349078081:
					return SVType.XenixServer;
				case 1838059361:
					return SVType.ServerMFPN;
				case 74391172:
					return SVType.BackupBrowser;
				case 4084677609:
					return SVType.MasterBrowser;
				case 985531362:
					return SVType.DomainMaster;
				case 636840496:
					return SVType.TerminalServer;

				default:
					throw new ArgumentOutOfRangeException(MagicStrings.INVALID_COMPUTER_FUNCTION_NAME_FOUND);
			}
		}

		/// <summary>
		/// 32-bit FNV-1a: start from the offset basis and, for each UTF-16 char, XOR it in and
		/// multiply by the FNV prime, wrapping modulo 2^32. Null gives 0 and an empty string gives
		/// the offset basis. Neither value appears among the cases, so both throw in
		/// ComputerFunctionToEnum.
		/// </summary>
		private static uint ComputeStringHash(string text)
		{
			uint hash = 0;
			if (text != null)
			{
				hash = 2166136261u;
				for (var x = 0; x < text.Length; x++)
				{
					hash = (text[x] ^ hash) * 16777619u;
				}
			}
			return hash;
		}
	}

	#endregion ExpressionEvaluatorSubclasses
}
