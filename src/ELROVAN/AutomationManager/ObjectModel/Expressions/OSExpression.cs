/*
 * Evaluates an operating-system condition. Value holds an OS key and a service pack number
 * separated by '#', and Operator chooses the comparison. IsValid compares these with the OS
 * reported by a FullAgent subject, or with OSManager.GetOSVersionInfo() for any other subject,
 * null included. A service pack of -1 or less turns off the pack check in some operators.
 * OSVersionType.AnyVersion works as a wildcard for the version.
 */
namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
	using System;
	using System.Xml;
	using Components;
	using Common.OperatingSystem;

	[Serializable()]
	public partial class OSExpression : Expression
	{
		public OSExpression(object owner, XmlNode expressionNode) : base(owner, expressionNode)
		{

		}
		
		public override bool IsValid(object subject)
		{
			bool isValid = false;

			OSVersionInfo currentOSVersion = new OSVersionInfo();

			// Value must look like "key#n"; "key#2" gives ovServicePack 2. A Value without '#'
			// throws IndexOutOfRangeException on [1], and a non-numeric pack throws
			// FormatException.
			OSVersionType ovOS = OSManager.GetOSVersion(this.Value.Split('#')[0]);
			int ovServicePack = int.Parse(Value.Split('#')[1]);

			FullAgent fa = subject as FullAgent;
			if (fa != null)
			{
				currentOSVersion.Version = OSKey2OSVersion(fa.FullEntity.ExtendedInfo.OS);
				currentOSVersion.ServicePack = fa.FullEntity.ExtendedInfo.ServicePack;
				currentOSVersion.BitVersion = fa.FullEntity.ExtendedInfo.BitVersion;

				// When the agent's OS key converts to version 0 and its OS type is Unix, no
				// version comparison is made, so only DoesntMatch succeeds.
				if ((currentOSVersion.Version == 0) && (OSManager.IsUnixAgent(fa.FullEntity.ExtendedInfo.OSType)))
				{
					switch (this.Operator)
					{
						case "DoesntMatch":
							{
								return true;
							}
						default:
							{
								return false;
							}
					}
				}
			}
			else
			{
				currentOSVersion = OSManager.GetOSVersionInfo();
			}
			switch (this.Operator)
			{
				case "Matches":

					// The ordering operators below compare the enum's underlying numbers, so they
					// depend on OSVersionType being declared in version order.
					if (currentOSVersion.Version == ovOS || ovOS == OSVersionType.AnyVersion)
					{
						if ((ovServicePack > -1))
						{
							if (currentOSVersion.ServicePack == ovServicePack)
							{
								isValid = true;
							}
						}
						else
						{
							isValid = true;
						}
					}

					break;
				case "DoesntMatch":

					// With AnyVersion, DoesntMatch is always false. With the same version and a
					// pack of -1, it is also false, because nothing is left to differ.
					if (ovOS != OSVersionType.AnyVersion)
					{
						if (currentOSVersion.Version == ovOS)
						{
							if (ovServicePack > -1)
							{
								if (currentOSVersion.ServicePack != ovServicePack)
								{
									isValid = true;
								}
							}
						}
						else
						{
							isValid = true;
						}
					}

					break;
				case "GreaterThan":

					// A strictly higher version passes whatever its pack. At an equal version, or
					// with AnyVersion, the pack must be strictly higher; for example, expected
					// pack 1 with current pack 2 gives true. A pack of -1 gives false.
					if (currentOSVersion.Version > ovOS && ovOS != OSVersionType.AnyVersion)
					{
						isValid = true;
					}
					else if ((currentOSVersion.Version == ovOS || ovOS == OSVersionType.AnyVersion) && ovServicePack > -1)
					{
						isValid = currentOSVersion.ServicePack > ovServicePack;
					}

					break;
				case "GreaterOrEqualThan":

					if (currentOSVersion.Version > ovOS && ovOS != OSVersionType.AnyVersion)
					{
						isValid = true;
					}
					else if (currentOSVersion.Version == ovOS || ovOS == OSVersionType.AnyVersion)
					{
						// A pack of -1 or less accepts any pack at an equal version, so "key#-1"
						// with GreaterOrEqualThan means version >= key.
						isValid = ovServicePack <= -1 || currentOSVersion.ServicePack >= ovServicePack;
					}

					break;
				case "LessThan":

					if (currentOSVersion.Version < ovOS && ovOS != OSVersionType.AnyVersion)
					{
						isValid = true;
					}
					else if (currentOSVersion.Version == ovOS || ovOS == OSVersionType.AnyVersion)
					{
						// Unlike LessOrEqualThan, a pack of -1 at an equal version yields false,
						// because nothing can be strictly lower.
						isValid = ovServicePack > -1 && currentOSVersion.ServicePack < ovServicePack;
					}

					break;
				case "LessOrEqualThan":

					if (currentOSVersion.Version < ovOS && ovOS != OSVersionType.AnyVersion)
					{
						isValid = true;
					}
					else if (currentOSVersion.Version == ovOS || ovOS == OSVersionType.AnyVersion)
					{
						isValid = ovServicePack <= -1 || currentOSVersion.ServicePack <= ovServicePack;
					}

					break;
				// An unrecognised Operator never matches.
				default:
					isValid = false;
					break;
			}

			return isValid;
		}
	}
}
