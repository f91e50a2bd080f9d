// Stand-in for the web server installer's registration, a host program that can't be had here. It replaces the key
// that the installer writes with the values it is given as Name=Value (ConfigurationPath, ConfigurationCmdPath), in
// the registry of this machine's Mono, kept under MONO_REGISTRY_PATH.
using Microsoft.Win32;

internal static class RegisterWebServer
{
    private const string RegistryKeyName = @"Software\National Instruments\Web Server\CurrentVersion";

    private static void Main(string[] args)
    {
        Registry.LocalMachine.DeleteSubKeyTree(RegistryKeyName, false);
        using (var key = Registry.LocalMachine.CreateSubKey(RegistryKeyName))
        {
            foreach (var setting in args)
            {
                var nameAndValue = setting.Split(new[] { '=' }, 2);
                key.SetValue(nameAndValue[0], nameAndValue[1]);
            }
        }
    }
}
