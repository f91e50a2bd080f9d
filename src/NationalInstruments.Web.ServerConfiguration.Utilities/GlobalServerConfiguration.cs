using System;
using Microsoft.Win32;

namespace NationalInstruments.Web.ServerConfiguration.Utilities
{
    /// <summary>
    /// A convenience class to wrap the details of the <see cref="RegistryKey"/> configuration location and settings used
    /// by the various web server tools.
    /// </summary>
    internal sealed class GlobalServerConfiguration : IDisposable
    {
        private const string RegistryKeyName = @"Software\National Instruments\Web Server\CurrentVersion";
        private const string ConfigurationAppName = "ConfigurationCmdPath";
        private RegistryKey _key;

        /// <summary>
        /// Reads the Web Server ConfigurationCmd path.
        /// </summary>
        public string ReadConfigurationAppPath()
        {
            return ReadSetting(ConfigurationAppName);
        }

        /// <summary>
        /// Loads the main registry key where all the settings are stored and reads a string setting.
        /// </summary>
        /// <param name="name">The name of the registry setting.</param>
        /// <returns>
        /// The <see cref="string"/> representation of the registry setting <paramref name="name"/>.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Thrown if the registry key or setting could not be opened or retrieved
        /// </exception>
        private string ReadSetting(string name)
        {
            // The key is opened once and reused by later reads until Dispose.
            if(_key == null)
            {
                // The 64-bit view is used so a 32-bit process reads the same location as a 64-bit
                // one instead of the redirected one.
                using (var rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    _key = rootKey.OpenSubKey(RegistryKeyName);

                    // A missing key leaves _key null, so the next read tries to open it again.
                    if (_key == null)
                    {
                        throw new InvalidOperationException("Unable to retrieve registry key.");
                    }
                }
            }

            // Only plain String values are accepted; other kinds, including ExpandString, are
            // rejected rather than converted.
            if (_key.GetValueKind(name) == RegistryValueKind.String)
            {
                return (string)_key.GetValue(name);
            }

            throw new InvalidOperationException("Registry value is unexpected type.");
        }

        /// <summary>
        /// Dispose of the current registry key.
        /// </summary>
        public void Dispose()
        {
            _key?.Dispose();
            // Clearing the field lets a later read reopen the key.
            _key = null;
        }
    }
}
