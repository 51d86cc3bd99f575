using System;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;
using GalvoMex;
// ReSharper disable SuggestBaseTypeForParameter

namespace System
{
    public static class PlatformIDExtenstionMethods
    {
        public static bool IsUnix(this PlatformID platform)
        {
            switch (platform)
            {
                case PlatformID.Unix:
                case PlatformID.MacOSX:
                case (PlatformID)128:
                    return true;

                default:
                    return false;
            } // switch (platform)
        }

        public static bool IsWindows(this PlatformID platform)
        {
            return !platform.IsUnix();
        }
    } // public static class PlatformIDExtenstionMethods
} // namespace System

namespace System.Xml
{
    public static class XmlSecurityExtensionMethods
    {
        private static readonly string SIGNKEY = $"{nameof(SIGNKEY)}:<your-signing-key>";

        private static readonly string SIGNATURE_ID = $"{nameof(SIGNATURE_ID)}:c9f48118-9f57-4de7-8c9f-f6db58dd377c";

        public static bool VerifySignature(this XmlDocument xml, bool keepSignatureElement = false)
        {
            var result = false;
            try
            {
                var signatureElement = GetSignatureElement(xml);

                if (signatureElement != null)
                {
                    var signedXML = new System.Security.Cryptography.Xml.SignedXml(xml);
                    using (var hmac = new HMACSHA1())
                    {
                        hmac.Key = System.Text.Encoding.UTF8.GetBytes(SIGNKEY);

                        var referenceElement = new System.Security.Cryptography.Xml.Reference { Uri = "" };

                        signedXML.AddReference(referenceElement);

                        signedXML.LoadXml(signatureElement);

                        result = signedXML.CheckSignature(hmac);
                    } // using (var hmac = new HMACSHA1())

                    if (!keepSignatureElement)
                    {
                        xml.DocumentElement.RemoveChild(signatureElement);
                    } // if (!keepSignatureElement)    
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                ELROVANDiagnostics.TraceCritical("Error validating signature.");
            } 
            return result;
        } // public static bool VerifySignature (this XmlDocument xml, bool keepSignatureElement = false)


        public static bool Sign(this XmlDocument xml)
        {
            var result = false;
            try
            {
                if (xml.DocumentElement != null)
                {
                    var oldSignatureElement = GetSignatureElement(xml);
                    if (oldSignatureElement != null)
                    {
                        xml.DocumentElement.RemoveChild(oldSignatureElement);
                    }

                    using (var hmac = new HMACSHA1())
                    {
                        hmac.Key = System.Text.Encoding.UTF8.GetBytes(SIGNKEY);
                        
                        var referenceElement = new System.Security.Cryptography.Xml.Reference { Uri = "" };
                        var transform = new System.Security.Cryptography.Xml.XmlDsigEnvelopedSignatureTransform();
                        
                        var signedXml = new System.Security.Cryptography.Xml.SignedXml(xml);

                        signedXml.AddReference(referenceElement);

                        referenceElement.AddTransform(transform);

                        signedXml.ComputeSignature(hmac);

                        var signatureElement = signedXml.GetXml();

                        signatureElement.CreateAttribute("Id", SIGNATURE_ID);

                        xml.DocumentElement.AppendChild(xml.ImportNode(signatureElement, true));

                        result = true;
                    } // using (var hmac = new HMACSHA1())
                } // if (xml.DocumentElement != null)
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                ELROVANDiagnostics.TraceCritical("Error signing xml document.");
            }
            return result;
        } // public static bool Sign (this XmlDocument xml)

        private static XmlElement GetSignatureElement(XmlDocument xml)
        {
            return xml.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#").Cast<XmlNode>().Where(candidate => candidate.GetAttributeValue("Id").Equals(SIGNATURE_ID, StringComparison.InvariantCultureIgnoreCase)).Select(candidate => candidate as XmlElement).FirstOrDefault();
        }
    } // public static class XmlSecurityExtensionMethods {...}
}

namespace System.Windows.Forms
{
    public static class ControlExtensionMethods
    {
        public static TResult InvokeEx<TControl, TResult>(this TControl control, Func<TControl, TResult> func)
            where TControl : Control
        {
            TResult funcResult;
            var result = control.TryInvokeEx(func, out funcResult);
            if (!result)
            {
                ExceptionHandler.HandleException(((FailedResult)result).Exception);
            }
            return funcResult;
        } // public static TResult InvokeEx<TControl, TResult>(this TControl control, Func<TControl, TResult> func) where TControl : Control {...}


        public static void InvokeEx<TControl>(this TControl control, Action<TControl> action)
            where TControl : Control
        {
            control.InvokeEx(c =>
            {
                action(c);
                return c;
            });
            return;
        } // public static void InvokeEx<TControl>(this TControl control, Action<TControl> action) where TControl : Control {...}


        public static void InvokeEx<TControl>(this TControl control, Action action)
            where TControl : Control
        {
            control.InvokeEx(c => action());
            return;
        } // public static void InvokeEx<TControl>(this TControl control, Action action) where TControl : Control {...}

        /// <summary>
        /// Try to run the action in UI thread.
        /// Note: There will be exception raised by system callback. 
        ///       We need to try-catch the error and saved it in the 'result' as the return value, instead of an exception throw back to the caller.
        /// </summary>
        /// <typeparam name="TControl"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="control"></param>
        /// <param name="func"></param>
        /// <param name="funcResult"> </param>
        /// <returns></returns>
        public static Result TryInvokeEx<TControl, TResult>(this TControl control, Func<TControl, TResult> func, out TResult funcResult)
            where TControl : Control
        {
            Result result = null;
            funcResult = default(TResult);
            // Execution: Will be executed directly when it is already in UI thread.
            // Construction: Started as a background/UI thread, constructed as invoking the UI thread.
            Func<TControl, TResult> wrapper = c =>
            {
                var wrapperResult = default(TResult); // force the function result as default value for the return value in case of exception. 
                try
                {
                    wrapperResult = func.Invoke(c);
                    result = Result.OKResult;
                }
                catch (Exception e)
                {
                    result = new FailedResult(e);
                }
                return wrapperResult;
            };

            try
            {
                if (control.InvokeRequired)
                {
                    funcResult = (TResult)control.Invoke(wrapper, control);
                }
                else
                {
                    funcResult = wrapper(control);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
            }
            return result;
        } // public static Result TryInvokeEx<TControl, TResult>(this TControl control, Func<TControl, TResult> func, out TResult funcResult) where TControl : Control {...}

        /// <summary>
        /// Try to run the action in UI thread.
        /// Note: There will be exception raised by system callback. 
        ///       We need to try-catch the error and saved it in the 'result' as the return value, instead of an exception throw back to the caller.
        /// </summary>
        /// <typeparam name="TControl"></typeparam>
        /// <param name="control"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public static Result TryInvokeEx<TControl>(this TControl control, Action<TControl> action)
            where TControl : Control
        {
            TControl dummyResult;
            var result = control.TryInvokeEx((TControl c) =>
            {
                action(c);
                return c;
            }, out dummyResult);
            return result;
        } // public static Result TryInvokeEx<TControl>(this TControl control, Action<TControl> action) where TControl : Control {...}


        public static Result TryInvokeEx<TControl>(this TControl control, Action action)
            where TControl : Control
        {
            var result = control.TryInvokeEx((TControl c) => action());
            return result;
        } // public static Result TryInvokeEx<TControl>(this TControl control, Action action) where TControl : Control {...}

        public static void BeginInvokeEx(this Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.BeginInvoke(action);
            }
            else
            {
                action();
            }
        } // public static void BeginInvokeEx (this Control control, Action action)

    } // public static class ControlExtensionMethods
} // namespace System.Windows.Forms
