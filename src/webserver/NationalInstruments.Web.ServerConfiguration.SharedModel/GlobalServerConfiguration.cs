/*
 * Reads web server installation settings as string values under one key in the 64-bit view of the
 * local-machine registry. Each public Read method passes a value name to ReadSetting, which opens
 * the key on first use and keeps it in _key for later reads until Dispose. A missing key or a
 * value that is not a plain string raises InvalidOperationException, which the reader factory
 * catches to fall back.
 */
using System;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace NationalInstruments.Web.ServerConfiguration.SharedModels
{
    internal sealed class GlobalServerConfiguration : IDisposable
    {
        private const string RegistryKeyName = @"Software\National Instruments\Web Server\CurrentVersion";
        private const string DataValueName = "DataPath";
        private const string ConfigurationAppName = "ConfigurationAppPath";
        private const string ConfigurationCmdName = "ConfigurationCmdPath";
        private const string ConfigurationPath = "ConfigurationPath";
        private const string FirewallRuleValueName = "FirewallName";
        private const string LogsValueName = "LogPath";
        private const string PathValueName = "Path";
        private const string WindowsServiceValueName = "ServiceName";
        /// <summary>
        /// This field is null until the first read, and again after Dispose, so a read after
        /// disposal reopens the key.
        /// </summary>
        private RegistryKey _key;

        public string ReadConfigurationAppPath()
        {
            return ReadSetting(ConfigurationAppName);
        }

        public string ReadConfigurationCmdPath()
        {
            return ReadSetting(ConfigurationCmdName);
        }

        public string ReadDataPath()
        {
            return ReadSetting(DataValueName);
        }

        public string ReadConfigurationPath()
        {
            return ReadSetting(ConfigurationPath);
        }

        public string ReadLogPath()
        {
            return ReadSetting(LogsValueName);
        }

        public string ReadPath()
        {
            return ReadSetting(PathValueName);
        }

        public string ReadFirewallRuleName()
        {
            return ReadSetting(FirewallRuleValueName);
        }

        public string ReadWindowsServiceName()
        {
            return ReadSetting(WindowsServiceValueName);
        }

        private string ReadSetting(string name)
        {
            if (_key == null)
            {
                // The 64-bit view is requested explicitly, so a 32-bit process reads the same key
                // as a 64-bit one.
                using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    // The subkey handle is independent of the base key, so it outlives the using
                    // block that disposes the base key.
                    _key = localKey.OpenSubKey(RegistryKeyName);
                    if (_key == null)
                        throw new InvalidOperationException("There was an error retrieving the global web server registry key.");
                }
            }

            // Only the String kind is accepted. ExpandString or DWord values throw
            // InvalidOperationException, and a missing value makes GetValueKind throw IOException.
            if (_key.GetValueKind(name) == RegistryValueKind.String)
                return (string)_key.GetValue(name);

            throw new InvalidOperationException("A global web server registry value is an unexpected type.");
        }

        public void Dispose()
        {
            _key?.Dispose();
            _key = null;
        }
    }
}
