/*
 * Picks a summary reader from registry settings in order of preference: the summary-file reader
 * when a configuration path is set, then the command-line reader when a command path is set, and
 * otherwise the null reader. If a registry read raises IOException, InvalidOperationException or
 * Win32Exception, that choice is skipped instead of failing.
 */
using System;
using System.ComponentModel;
using System.IO;
using NationalInstruments.Web.ServerConfiguration.SharedModels;

namespace NationalInstruments.Web.ServerConfiguration.Utilities.ConfigurationSummary
{
    internal static class ConfigurationSummaryReaderFactory
    {
        public static IConfigurationSummaryReader CreateReader(SharedModels.GlobalServerConfiguration configuration)
        {
            try
            {
                var jsonConfigPath = configuration.ReadConfigurationPath();
                if (!String.IsNullOrWhiteSpace(jsonConfigPath))
                    return new JsonConfigurationSummaryReader(jsonConfigPath);
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException || e is Win32Exception)
            { }

            try
            {
                var cliConfigPath = configuration.ReadConfigurationCmdPath();
                if (!String.IsNullOrWhiteSpace(cliConfigPath))
                    return new CommandLineConfigurationSummaryReader(cliConfigPath);
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException || e is Win32Exception)
            { }

            return new NullConfigurationSummaryReader();
        }
    }
}
