namespace GalvoMex.ExtensionMethods
{
    /// <summary>
    /// The ways a boolean value is written as a string (see StringExtensionMethods.ToBoolString / ToBool).
    /// </summary>
    public enum BooleanStringRepresentation
    {
        /// <summary>"Yes" / "No" (the default).</summary>
        YesNo,

        /// <summary>"True" / "False".</summary>
        TrueFalse,

        /// <summary>"Y" / "N".</summary>
        YN,

        /// <summary>"1" / "0".</summary>
        OneZero,

        /// <summary>"On" / "Off".</summary>
        OnOff,

        /// <summary>"Enabled" / "Disabled".</summary>
        EnabledDisabled
    }
}
