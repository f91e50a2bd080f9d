/*
 * Plain data holder with two flags: whether enabled and whether running.
 */
namespace NationalInstruments.Web.ServerConfiguration.Utilities.Yaml
{
    internal class WebServer
    {
        public bool Enabled { get; set; }
        public bool Running { get; set; }
    }
}
