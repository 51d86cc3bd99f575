/*
 * Helpers for SQL text and Windows Installer lookups. ConcatToSql turns GUIDs into a quoted,
 * comma-separated list for SQL text. MsiHelper finds an installed product code from an upgrade
 * code by reading the Installer's packed-GUID registry keys. It also reads a single Property value
 * from an .msi file through the late-bound Windows Installer automation object, releasing each COM
 * object it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using GalvoMex;

namespace ELROVAN.AutomationManager.DataAccess
{

   static class HelperMethods
   {       
      /// <summary>
      /// Each GUID is formatted with ToELROVANString, wrapped in single quotes and followed by a
      /// comma, so two GUIDs build 'a','b',. Shorten is then asked for one character fewer, which
      /// targets the trailing comma. With no GUIDs the requested length is -1, so that case depends
      /// on Shorten.
      /// </summary>
      public static string ConcatToSql(this IEnumerable<Guid> guids)
      {
            string concatToSql = guids.Aggregate(string.Empty, (current, guid) => current + string.Format("'{0}',", guid.ToELROVANString()));
            return concatToSql.Shorten(concatToSql.Length - 1);
      }
   }

   public static class MsiHelper
   {
      internal static readonly string MsiEncryptionKeyDbpassword = "c:\\elrovan\\wisdom.cfg.exe -decrypt -cmdline ";
      internal static readonly int MsiCryptoKeyCmdline = 29122006;
      internal static Guid MsiCryptoKeyGuid = new Guid("6f1b8b1b-4586-4b1a-808f-b1add714d482");

      /// <summary>
      /// Windows Installer stores GUIDs in packed form: the first three groups are written
      /// backwards, and each following byte has its two hex digits swapped. The upgrade code is
      /// packed this way, so 01234567 becomes 76543210 and a pair 1f becomes f1, and is used as a
      /// key name under the 64-bit HKLM view. Each value name under that key is a packed product
      /// code. The same reversal unpacks it, because the transform is its own inverse. Guid.Empty
      /// is returned when no 32-character name is found.
      /// </summary>
      public static Guid GetMSIProductCodeByUpgradeCode(Guid upgradeCode)
      {
         Guid result = Guid.Empty;
         string upgradeCodeAsParameter = upgradeCode.ToString("N");
         string upgradeCodeReversed;

         if (upgradeCodeAsParameter.Length == 32)
         {
            upgradeCodeReversed = StringReverse(upgradeCodeAsParameter.Substring(0, 8));
            upgradeCodeReversed += StringReverse(upgradeCodeAsParameter.Substring(8, 4));
            upgradeCodeReversed += StringReverse(upgradeCodeAsParameter.Substring(12, 4));
            upgradeCodeReversed += StringReverse(upgradeCodeAsParameter.Substring(16, 2));
            upgradeCodeReversed += StringReverse(upgradeCodeAsParameter.Substring(18, 2));
            upgradeCodeReversed += StringReverse(upgradeCodeAsParameter.Substring(20, 2));
            upgradeCodeReversed += StringReverse(upgradeCodeAsParameter.Substring(22, 2));
            upgradeCodeReversed += StringReverse(upgradeCodeAsParameter.Substring(24, 2));
            upgradeCodeReversed += StringReverse(upgradeCodeAsParameter.Substring(26, 2));
            upgradeCodeReversed += StringReverse(upgradeCodeAsParameter.Substring(28, 2));
            upgradeCodeReversed += StringReverse(upgradeCodeAsParameter.Substring(30, 2));

            var productCodeAsParameter = string.Format("SOFTWARE\\Classes\\Installer\\UpgradeCodes\\{0}", upgradeCodeReversed.ToUpper());
            
            foreach(var item in RegistryOperations.GetValueNames(RegistryHive.LocalMachine, RegistryView.Registry64, productCodeAsParameter))
            {
               // Only the first 32-character value name is used; names of any other length are
               // skipped.
               if (item.Length == 32)
               {
                  string productCodeReversed = StringReverse(item.Substring(0, 8));
                  productCodeReversed += StringReverse(item.Substring(8, 4));
                  productCodeReversed += StringReverse(item.Substring(12, 4));
                  productCodeReversed += StringReverse(item.Substring(16, 2));
                  productCodeReversed += StringReverse(item.Substring(18, 2));
                  productCodeReversed += StringReverse(item.Substring(20, 2));
                  productCodeReversed += StringReverse(item.Substring(22, 2));
                  productCodeReversed += StringReverse(item.Substring(24, 2));
                  productCodeReversed += StringReverse(item.Substring(26, 2));
                  productCodeReversed += StringReverse(item.Substring(28, 2));
                  productCodeReversed += StringReverse(item.Substring(30, 2));

                  result = new Guid(productCodeReversed);
                  break;
               }
            }
         }

         return result;
      }

      /// <summary>
      /// Reverses the character order; the encoding round trip returns the same text for the hex
      /// digits passed here.
      /// </summary>
      private static string StringReverse(this string toReverse)
      {
         var fromChar = toReverse.ToCharArray();
         Array.Reverse(fromChar);
         
         var fromCharReversed = fromChar;
         var fromBytes = System.Text.Encoding.Default.GetBytes(fromCharReversed);

         return System.Text.Encoding.Default.GetString(fromBytes);
      }

      /// <summary>
      /// Returns the value of one row of the .msi file's Property table. It returns an empty string
      /// when the property is missing or when any step throws.
      /// </summary>
      public static string GetMsiProperty(string msiFile, string property)
      {
         string data = string.Empty;
         object msiInstaller = null, db = null, view = null, parameters = null, record = null;
         try
         {
            // late bound: the Windows Installer automation object has no interop assembly here
            msiInstaller = Activator.CreateInstance(Type.GetTypeFromProgID("WindowsInstaller.Installer"));
            if (msiInstaller != null)
            {
               // Mode 0 opens the database read-only.
               db = ComInvoke(msiInstaller, "OpenDatabase", BindingFlags.InvokeMethod, msiFile, 0);
               var query = "SELECT `Value` FROM `Property` WHERE `Property` = ?";
               view = ComInvoke(db, "OpenView", BindingFlags.InvokeMethod, query);
               // The query's single ? marker is bound from field 1 of a one-field record, so the
               // property name is never spliced into the SQL text.
               parameters = ComInvoke(msiInstaller, "CreateRecord", BindingFlags.InvokeMethod, 1);
               ComInvoke(parameters, "StringData", BindingFlags.SetProperty, 1, property ?? string.Empty);
               ComInvoke(view, "Execute", BindingFlags.InvokeMethod, parameters);

               // Fetch yields null when no row matches, which leaves data empty.
               record = ComInvoke(view, "Fetch", BindingFlags.InvokeMethod);
               if (record != null)
               {
                  data = (string)ComInvoke(record, "StringData", BindingFlags.GetProperty, 1);
               }
            }
         }
          catch(Exception ex)
         {
            ExceptionHandler.HandleException(ex);
         }
         finally
         {
            // The view is closed before it is released. A failure while closing is handled so the
            // releases below still run.
            if (view != null)
            {
               try
               {
                  ComInvoke(view, "Close", BindingFlags.InvokeMethod);
               }
               catch (Exception ex)
               {
                  ExceptionHandler.HandleException(ex);
               }
            }
            // Objects are released in reverse order of creation; objects left null by steps that
            // never ran are skipped.
            ReleaseCom(record);
            ReleaseCom(parameters);
            ReleaseCom(view);
            ReleaseCom(db);
            ReleaseCom(msiInstaller);
         }
         return data;
      }

      private static object ComInvoke(object target, string name, BindingFlags flags, params object[] args)
      {
         // Reflection binds late to the named member, which for a COM object is dispatched at run
         // time.
         return target.GetType().InvokeMember(name, flags, null, target, args);
      }

      private static void ReleaseCom(object comObject)
      {
         // Only real COM wrappers are released; null values and managed objects are ignored.
         if (comObject != null && Marshal.IsComObject(comObject))
         {
            Marshal.ReleaseComObject(comObject);
         }
      }
   }
}
