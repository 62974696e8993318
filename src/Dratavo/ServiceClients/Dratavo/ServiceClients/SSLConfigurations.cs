/*
 * Saves the process-wide ServicePointManager settings when constructed and lets callers change
 * them, either by enabling TLS 1.0–1.2 with Expect100Continue or by adding a certificate
 * validation callback, then restore them with Reset. ServicePointManager is static, so these
 * changes affect every request in the application domain.
 */
using Dratavo.ServiceClients.Dratavo.ServiceClients;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.ServiceClients.Dratavo.ServiceClients
{
    public class SSLConfigurations
    {
        private bool _origExpect100Continue;
        private SecurityProtocolType _origSecurityProtocol;

        public SSLConfigurations()
        {
            // If reading fails, the fields keep their default values, and Reset writes those
            // defaults back.
            try
            {
                _origExpect100Continue = ServicePointManager.Expect100Continue;
                _origSecurityProtocol = ServicePointManager.SecurityProtocol;
            }
            catch { }
        }

        public void Reset()
        {
            ServicePointManager.Expect100Continue = _origExpect100Continue;
            ServicePointManager.SecurityProtocol = _origSecurityProtocol;

            if (ServicePointManager.ServerCertificateValidationCallback != null)
            {
                // Each removal undoes only one earlier TurnOnIgnoreSSLErrors call, because every
                // such call adds another copy of the handler.
                ServicePointManager.ServerCertificateValidationCallback -= CertValidationCallback;
            }
        }

        public void TurnOnExtraProtocols()
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                                   SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        public void TurnOnIgnoreSSLErrors()
        {
            ServicePointManager.ServerCertificateValidationCallback += CertValidationCallback;
        }

        private static bool CertValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // A certificate is accepted only when no SSL policy errors are reported.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
