using System.Windows.Forms;
using ELROVAN.OperatingSystem.Utils;

namespace GalvoMex
{
    public static class WinForms7Extensions
    {
        /// <summary>
        /// Call this overload of SetWindowAppId when you are targeting form
        /// </summary>
        public static void SetWindowAppId(this Form form, string appId)
        {
            OSUtils.SetWindowAppId(form.Handle, appId);
        }
    }
}
