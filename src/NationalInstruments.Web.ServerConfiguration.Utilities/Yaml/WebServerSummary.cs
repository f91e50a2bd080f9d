/*
 * Data holder grouping a state string, a URI and a WebServer flags object.
 */
namespace NationalInstruments.Web.ServerConfiguration.Utilities.Yaml
{
    internal class WebServerSummary
    {
        public string State { get; set; }
        public WebServer Server { get; set; }
        public string Uri { get; set; }
    }
}
