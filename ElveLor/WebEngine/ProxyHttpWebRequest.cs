/*
 * Builds HttpWebRequest objects preset with a timeout, the SELRENEXRequest user agent, a "version"
 * header holding the executing assembly's version, and a proxy chosen from the current user
 * settings. The public overloads first install a process-wide server certificate validation
 * callback on ServicePointManager and then hand off to the private builder, so every request
 * created through them shares that callback.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Tracing;
using ElveLor.Settings;

namespace ElveLor.WebEngine
{
    public static class ProxyHttpWebRequest
    {
        private static HttpWebRequest CreateHttpWebRequest(string url, int timeout)
        {
            // The url must use an HTTP or HTTPS scheme; otherwise the cast gives null and setting
            // Timeout below throws NullReferenceException.
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            // Timeout is in milliseconds.
            request.Timeout = timeout;
            request.UserAgent = SELRENEXRequest.USER_AGENT;
            request.Headers["version"] = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Trace.Information("Create HttpRequest for: {0}", url);

            // NoProxy and any unlisted value clear the proxy so the request goes direct;
            // SystemSetting keeps the default proxy and gives it the logged-on user's credentials;
            // Manual builds a proxy from the saved server and port.
            switch (UserSettings.CurrentSettingInfo.Proxy)
            {
                case SettingInfo.ProxyType.NoProxy:
                default:
                    request.Proxy = null;
                    break;

                case SettingInfo.ProxyType.SystemSetting:
                    if (request.Proxy != null)
                        request.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    break;

                case SettingInfo.ProxyType.Manual:
                    string proxy_server_ip_address = UserSettings.CurrentSettingInfo.Server;
                    int proxy_server_port = UserSettings.CurrentSettingInfo.Port;
                    string proxy_username = UserSettings.CurrentSettingInfo.ProxyUserName;
                    string proxy_password = UserSettings.CurrentSettingInfo.ProxyPassword;
                    // With an empty server name the request keeps the default proxy it was created
                    // with.
                    if (!string.IsNullOrEmpty(proxy_server_ip_address))
                    {
                        WebProxy proxy = new WebProxy(proxy_server_ip_address, proxy_server_port);
                        // Credentials are attached only when a user name is set; the password may
                        // be empty.
                        if (!string.IsNullOrEmpty(proxy_username))
                        {
                            proxy.Credentials = new NetworkCredential(proxy_username, proxy_password);
                            request.UseDefaultCredentials = true;
                        }
                        request.Proxy = proxy;
                    }
                    break;
            }

            return request;
        }

        public static HttpWebRequest CreateHttpWebRequest(Uri requestUri)
        {
            // Assigning this replaces any callback set elsewhere in the process, and certificates
            // are accepted only when there are no SSL policy errors.
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
            // 60000 ms gives a 60-second default timeout.
            return CreateHttpWebRequest(requestUri.AbsoluteUri, 60000);
        }


        public static HttpWebRequest CreateHttpWebRequest(Uri requestUri, int timeout)
        {
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
            return CreateHttpWebRequest(requestUri.AbsoluteUri, timeout);
        }

        private static bool ValidateServerCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
