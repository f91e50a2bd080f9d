/*
 * Runs xUnit tests of WebServerLinkGenerator's base-URI lookup. Each test writes ConfigurationPath
 * and ConfigurationCmdPath into one registry key, then adds a summary.json in a fresh temporary
 * directory, a shell script as the command, or both. It then checks which URI, if any, the
 * generator returns. The static constructor points Mono's registry at a throwaway location before
 * any test runs. Parallel runs are off because every test shares that key, and Dispose deletes the
 * key and the directory so each test starts empty.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NationalInstruments.Web.ServerConfiguration.Utilities.Tests
{
    public sealed class WebServerLinkGeneratorTests : IDisposable
    {
        private const string RegistryKeyName = @"Software\National Instruments\Web Server\CurrentVersion";
        /// <summary>
        /// The two URIs differ, so each assertion shows whether the summary file or the command
        /// supplied the answer.
        /// </summary>
        private const string SummaryUri = "http://localhost:9090/";
        private const string CommandUri = "http://localhost:9191/";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random directory.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        static WebServerLinkGeneratorTests()
        {
            // The tests keep their registry values in a Mono registry of their own, never the machine's.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
        }

        public WebServerLinkGeneratorTests()
        {
            Directory.CreateDirectory(_directory);
        }

        public void Dispose()
        {
            // Passing false means no exception is thrown when a test never created the key.
            Registry.LocalMachine.DeleteSubKeyTree(RegistryKeyName, false);
            // The recursive delete also removes summary.json and every script the test wrote.
            Directory.Delete(_directory, true);
        }

        [Fact]
        public async Task UriComesFromSummaryFileBeforeCommand()
        {
            WriteSummary("{\"state\": \"configured\", \"server\": {\"enabled\": true}, \"uri\": \"" + SummaryUri + "\"}");
            // Both sources are valid but give different URIs, so expecting SummaryUri shows the
            // summary file is preferred.
            Register(_directory, WriteCommand("echo 'uri: " + CommandUri + "'"));

            using (var generator = new WebServerLinkGenerator())
            {
                Assert.Equal(SummaryUri, await generator.GetWebServerBaseUriAsync());
            }
        }

        [Fact]
        public async Task UriComesFromCommandWhenNoSummaryPathIsSet()
        {
            // A whitespace-only ConfigurationPath should count as unset. The script prints output
            // only when its arguments are exactly "summary status -s", so this test also checks
            // the arguments the generator passes.
            Register(" ", WriteCommand("[ \"$*\" = 'summary status -s' ] && " +
                "printf 'state: configured\\nserver:\\n  enabled: true\\nuri: " + CommandUri + "\\n'"));

            using (var generator = new WebServerLinkGenerator())
            {
                Assert.Equal(CommandUri, await generator.GetWebServerBaseUriAsync());
            }
        }

        [Fact]
        public async Task UriIsNullWhenItCannotBeDetermined()
        {
            // With TimeSpan.Zero as the first argument, each call is expected to look again, so
            // every registry change below is seen straight away.
            using (var generator = new WebServerLinkGenerator(TimeSpan.Zero))
            {
                Assert.Null(await generator.GetWebServerBaseUriAsync());

                Register("", "");
                Assert.Null(await generator.GetWebServerBaseUriAsync());

                // The directory exists but holds no summary.json, and the command is empty.
                Register(_directory, "");
                Assert.Null(await generator.GetWebServerBaseUriAsync());
            }
        }

        [Fact]
        public async Task UriIsCachedUntilStaleAndKeptWhileRefreshIsSlow()
        {
            WriteSummary("{\"uri\": \"" + SummaryUri + "\"}");
            Register(_directory, "");

            using (var generator = new WebServerLinkGenerator(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1)))
            {
                Assert.Equal(SummaryUri, await generator.GetWebServerBaseUriAsync());
                WriteSummary("{\"uri\": \"" + CommandUri + "\"}");
                // The summary has changed, but the cached URI is still expected within the first
                // second.
                Assert.Equal(SummaryUri, await generator.GetWebServerBaseUriAsync());
                await Task.Delay(1100);
                // After 1.1 s, which is past the 1 s limit, the new summary value is expected.
                Assert.Equal(CommandUri, await generator.GetWebServerBaseUriAsync());

                Register("", WriteCommand("sleep 2; echo 'uri: " + SummaryUri + "'"));
                await Task.Delay(1100);
                // The command sleeps 2 s, so this call is expected to return the old value instead
                // of waiting for the refresh.
                Assert.Equal(CommandUri, await generator.GetWebServerBaseUriAsync());
                await Task.Delay(2000);
                Assert.Equal(SummaryUri, await generator.GetWebServerBaseUriAsync());
            }
        }

        [Fact]
        public async Task CallEndsWhenCancelledAndFailsAfterDispose()
        {
            Register("", WriteCommand("sleep 1; echo 'uri: " + CommandUri + "'"));
            // This generator is not in a using block because disposing it is part of the test.
            var generator = new WebServerLinkGenerator(TimeSpan.Zero, TimeSpan.FromSeconds(10));

            using (var cancellation = new CancellationTokenSource(100))
            {
                // The token fires at 100 ms, before the script's 1 s sleep ends. ThrowsAnyAsync
                // also accepts derived types such as TaskCanceledException.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => generator.GetWebServerBaseUriAsync(cancellation.Token));
            }

            generator.Dispose();
            await Assert.ThrowsAsync<ObjectDisposedException>(() => generator.GetWebServerBaseUriAsync());
        }

        [Fact]
        public async Task UnreadableSummaryGivesNullUntilItIsMended()
        {
            Register(Path.Combine(_directory, "missing"), "");

            using (var generator = new WebServerLinkGenerator(TimeSpan.Zero))
            {
                await AssertNullOnEveryCall(generator);

                Register(_directory, "");
                // The JSON is cut short, so the summary cannot be parsed.
                WriteSummary("{\"state\": ");
                await AssertNullOnEveryCall(generator);

                WriteSummary("{\"uri\": \"" + SummaryUri + "\"}");
                Assert.Equal(SummaryUri, await generator.GetWebServerBaseUriAsync());
            }
        }

        [Fact]
        public async Task FailingCommandGivesNullUntilItIsMended()
        {
            Register("", Path.Combine(_directory, "missing"));

            using (var generator = new WebServerLinkGenerator(TimeSpan.Zero))
            {
                await AssertNullOnEveryCall(generator);

                // An unclosed flow sequence makes the command's output unparseable.
                Register("", WriteCommand("echo 'state: [unclosed'"));
                await AssertNullOnEveryCall(generator);

                Register("", WriteCommand("echo 'uri: " + CommandUri + "'"));
                Assert.Equal(CommandUri, await generator.GetWebServerBaseUriAsync());
            }
        }

        private static async Task AssertNullOnEveryCall(WebServerLinkGenerator generator)
        {
            // Three calls check that a failure neither turns into an exception nor sticks on later
            // calls.
            for (var call = 0; call < 3; call++)
            {
                Assert.Null(await generator.GetWebServerBaseUriAsync());
            }
        }

        private static void Register(string configurationPath, string configurationCmdPath)
        {
            // CreateSubKey opens the key if it already exists, so calling Register again
            // overwrites both values.
            using (var key = Registry.LocalMachine.CreateSubKey(RegistryKeyName))
            {
                key.SetValue("ConfigurationPath", configurationPath);
                key.SetValue("ConfigurationCmdPath", configurationCmdPath);
            }
        }

        private void WriteSummary(string json)
        {
            File.WriteAllText(Path.Combine(_directory, "summary.json"), json);
        }

        private string WriteCommand(string script)
        {
            // A random name per script lets each Register call point at a new file.
            var path = Path.Combine(_directory, Path.GetRandomFileName());
            File.WriteAllText(path, "#!/bin/sh\n" + script + "\n");
            // Waiting for chmod makes sure the script is executable before any test runs it.
            using (var chmod = Process.Start("chmod", "+x " + path))
            {
                chmod.WaitForExit();
            }
            return path;
        }
    }
}
