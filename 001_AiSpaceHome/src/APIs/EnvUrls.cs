/*
 * Picks the product-list URL: a string value under a fixed current-user registry key replaces the
 * built-in default when it passes a basic http/https prefix check. The registry is read again on
 * each access of ProductListUrl, so a changed value takes effect on the next read. Every failure
 * in ReadRegistry gives an empty string, and the property treats that as "use the default".
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace AiSpaceHome.APIs
{
    public sealed class EnvUrls
    {
        private const string REGISTER_ABS_PATH = @"SOFTWARE\Alririo\DormeRex\dev";
        private const string PRODUCT_LIST_URL_KEY = "app-list";
        private const string PRO_PRODUCT_LIST_URL = "https://downloads.example/supportfiles/files/support/prod/App-list.json";

        private static readonly Action<string> DebugLogger = (message) => Console.WriteLine("[EnvUrls], " + message);
        private static readonly Func<string, bool> UrlFormatVerifier = (url) =>
        {
            if (string.IsNullOrEmpty(url)) return false;
            const string regex = "^(http|https)://.";
            return Regex.IsMatch(url, regex);
        };
        public static string ProductListUrl {
            get
            {
                var urlFromRegistry = ReadRegistry(PRODUCT_LIST_URL_KEY);
                var isUrlValid = !string.IsNullOrEmpty(urlFromRegistry) && UrlFormatVerifier(urlFromRegistry);
                DebugLogger($"GetProductListUrl(), url: {urlFromRegistry} , isUrlValid: {isUrlValid}");
                // An invalid or missing registry value falls back to the hard-coded URL, so this
                // property never returns an empty string.
                return isUrlValid ? urlFromRegistry : PRO_PRODUCT_LIST_URL;
            }
        }
        

        /// <summary>
        /// Returns the named value under the current-user subkey, or an empty string when the key
        /// or value is missing, the value is not a string, or any exception is thrown.
        /// </summary>
        private static string ReadRegistry(string key)
        {
            try
            {
                var basekey = Registry.CurrentUser.OpenSubKey(REGISTER_ABS_PATH);
                if (basekey == null)
                {
                    DebugLogger($"ReadRegistry(), Registry path not found: {REGISTER_ABS_PATH}");
                    return string.Empty;
                }
                var value = basekey.GetValue(key);
                if (value == null)
                {
                    DebugLogger($"ReadRegistry(), Registry GetValue is Null!");
                    return string.Empty;
                }
                var valueKind = basekey.GetValueKind(key);
                // Only RegistryValueKind.String is accepted, so an ExpandString value holding a
                // URL is also rejected.
                if (valueKind != RegistryValueKind.String)
                {
                    DebugLogger($"ReadRegistry(), RegistryValueKind is not string, rkv: {valueKind.GetType().ToString()}");
                    return string.Empty;
                }
                var url = value.ToString();
                if (string.IsNullOrEmpty(url))
                {
                    DebugLogger($"ReadRegistry(), RegistryValue is Null or Empty, {url}");
                    return string.Empty;
                }
                DebugLogger($"ReadRegistry(), RegistryValue retrieved, val: {url}");
                return url;
            }
            catch (Exception e)
            {
                DebugLogger($"ReadRegistry(), failed, Exception: {e}");
                return string.Empty;
            }
        }
    }
}
