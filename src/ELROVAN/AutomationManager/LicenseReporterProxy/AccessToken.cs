using System;

namespace ELROVAN.AutomationManager.LicenseReporterProxy {
    /// <summary>
    /// OAuth2 access token obtained with the client credentials.
    /// </summary>
    internal class AccessToken {
        public AccessToken(string token, string tokenType, int expiresIn) {
            Token = token;
            TokenType = string.IsNullOrEmpty(tokenType) ? "Bearer" : tokenType;
            ExpiryDateTime = DateTime.Now.AddSeconds(expiresIn);
        }

        public string Token { get; private set; }

        public string TokenType { get; private set; }

        /// <summary>
        /// Local time after which the token has to be renewed.
        /// </summary>
        public DateTime ExpiryDateTime { get; private set; }
    }
}
