using GalvoMex;

namespace ELROVAN.AutomationManager.Common
{
    /// <summary>
    /// Strings shared by the client side helpers; use through <see cref="Singleton{T}.Instance"/>.
    /// </summary>
    public class InternalClientStrings : Singleton<InternalClientStrings>
    {
        /// <summary>
        /// The separator <see cref="System.BitConverter.ToString(byte[])"/> puts between bytes.
        /// </summary>
        public readonly string dashchar = "-";

        private InternalClientStrings()
        {
        }
    }
}
