/*
 * Prints the web server's base URI from WebServerLinkGenerator, or a notice when the lookup
 * returns null, and disposes the generator once that single lookup finishes.
 */
using System;
using System.Threading.Tasks;
using NationalInstruments.Web.ServerConfiguration.Utilities;

namespace Example
{
    internal static class Program
    {
        private static async Task Main()
        {
            using (var linkGenerator = new WebServerLinkGenerator())
            {
                var baseUri = await linkGenerator.GetWebServerBaseUriAsync().ConfigureAwait(false);
                Console.WriteLine(baseUri ?? "The web server's base URI cannot be determined.");
            }
        }
    }
}
