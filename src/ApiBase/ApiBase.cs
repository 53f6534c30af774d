using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using NorroRa.Entities.Ftl;

namespace NorroRa.ApiBase
{
    /// <summary>
    /// A failed call to the NorroRa API.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Settings shared by the API calls.
    /// </summary>
    public static class Api
    {
        public static bool ShowDebugMessages { get; set; }
    }

    /// <summary>
    /// A stream authorization: the user id and the stream key.
    /// </summary>
    public class AccessToken
    {
        public string userId { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// Certificate checks of the API requests: a request whose server certificate fails validation
    /// is offered to <see cref="VerifyCertErrorHandler2"/>, which decides whether it is reported; a
    /// reported one is shown through <see cref="ShowCertErrorHandler2"/> and fails the request.
    /// </summary>
    public class OAuthBase
    {
        public delegate bool VerifyCertErrorDelegate(string url, HttpWebRequest request, out bool usesFailoverAuth);

        public static event VerifyCertErrorDelegate VerifyCertErrorHandler2;

        /// <summary>Raised with the message, the title and the icon name of a reported certificate error.</summary>
        public static event Action<string, string, string> ShowCertErrorHandler2;

        static OAuthBase()
        {
            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
        }

        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            HttpWebRequest request = sender as HttpWebRequest;
            string url = request == null ? null : request.RequestUri.ToString();
            bool usesFailoverAuth;
            VerifyCertErrorDelegate verify = VerifyCertErrorHandler2;
            if (verify != null && !verify(url, request, out usesFailoverAuth))
            {
                return true;
            }

            Action<string, string, string> show = ShowCertErrorHandler2;
            if (show != null)
            {
                show(string.Format("The server certificate of {0} is not valid ({1}).", url, sslPolicyErrors), "Certificate error", "warning");
            }
            return false;
        }
    }

    /// <summary>
    /// Reads the error of an API answer.
    /// </summary>
    public static class ResponseHelper
    {
        /// <summary>
        /// The answer's error message, or <paramref name="defaultMessage"/> when it has none.
        /// </summary>
        public static string GetErrorMessageOrDefault(Response response, string defaultMessage)
        {
            return response == null || string.IsNullOrEmpty(response.error) ? defaultMessage : response.error;
        }
    }
}
