using System.Text.RegularExpressions;

namespace ElveLor.Core
{
    /// <summary>
    /// Format rules for what users type: account names, proxy addresses and ports.
    /// </summary>
    public static class CheckInfoFormat
    {
        public static bool IsEmail(string text)
        {
            return text != null && Regex.IsMatch(text.Trim(), @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$");
        }

        /// <summary>
        /// Test accounts are named "uat_" and a name; they use the test servers.
        /// </summary>
        public static bool IsUAT(string account)
        {
            return account != null && Regex.IsMatch(account.Trim(), @"^uat_\w+$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// An IPv4 address in dotted form, each part 0 to 255.
        /// </summary>
        public static bool IsIPAdress(string text)
        {
            return text != null && Regex.IsMatch(text.Trim(), @"^((25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)\.){3}(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)$");
        }

        public static bool IsIPPort(string text)
        {
            int port;
            return int.TryParse(text, out port) && port > 0 && port <= 65535;
        }
    }
}
