using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using RaldeNo.Services.Background;
using Xunit;

namespace RaldeNo.Tests.Background
{
    public class UpdateServiceTests
    {
        private static string ZipWithOneFile()
        {
            using (var memory = new MemoryStream())
            {
                using (var zip = new ZipOutputStream(memory))
                {
                    zip.PutNextEntry(new ZipEntry("servico.txt"));
                    var content = Encoding.ASCII.GetBytes("nova versão");
                    zip.Write(content, 0, content.Length);
                }

                // Code page 28591 maps each byte to one char, so good.Length is the byte count
                // that the file length is checked against.
                return Encoding.GetEncoding(28591).GetString(memory.ToArray());
            }
        }

        [Fact]
        public void DownloadZipKeepsAGoodZipAndLeavesNothingForACorruptOne()
        {
            var good = ZipWithOneFile();
            var destination = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");

            using (var server = new LoopbackServer((request, body) =>
                Tuple.Create(200, request.Url.AbsolutePath == "/2.zip" ? good : good.Substring(0, good.Length - 30))))
            using (var client = new HttpClient())
            {
                UpdateService.DownloadZip(client, server.Url + "/2.zip", destination);
                Assert.Equal(good.Length, new FileInfo(destination).Length);
                File.Delete(destination);

                Assert.ThrowsAny<Exception>(() => UpdateService.DownloadZip(client, server.Url + "/3.zip", destination));
                // A failed download must leave neither the destination nor its .tmp file behind.
                Assert.False(File.Exists(destination));
                Assert.False(File.Exists(destination + ".tmp"));
            }
        }

        [Fact]
        public void UpdateDownloadsTheZipOfATrimmedVersion()
        {
            var good = ZipWithOneFile();
            // Update saves under versions, named after the version text with its trailing CR LF
            // trimmed.
            var downloaded = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "versions", "2.zip");
            var config = Path.GetTempFileName();

            using (var server = new LoopbackServer((request, body) =>
                request.Url.AbsolutePath == "/version.txt" ? Tuple.Create(200, "2\r\n") : Tuple.Create(200, good)))
            {
                // UpdateUrl comes from the program's App.config, so Update runs in a domain that reads this one.
                File.WriteAllText(config, "<configuration><appSettings><add key=\"UpdateUrl\" value=\"" + server.Url + "\" /></appSettings></configuration>");
                var domain = AppDomain.CreateDomain("update", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
                try
                {
                    // DoCallBack runs the method in the other domain, and a static method leaves
                    // no target object to carry across.
                    domain.DoCallBack(UpdateUntilTheServicesStop);
                }
                finally
                {
                    AppDomain.Unload(domain);
                    File.Delete(config);
                }
            }

            Assert.True(File.Exists(downloaded));
            File.Delete(downloaded);
        }

        // After the download, Update stops the managed services: that needs ManageProcesses.xml and
        // Windows' service manager, so it throws here.
        private static void UpdateUntilTheServicesStop()
        {
            try
            {
                // Exceptions are swallowed because only the download, done before the services are
                // stopped, is checked.
                new UpdateService(new object()).Update();
            }
            catch (Exception)
            {
            }
        }

        [Fact]
        public void ExtractRetriesIoErrorsUpToTheAttemptsAndRethrowsOthers()
        {
            var calls = 0;
            var waits = 0;
            // Two failures then a success: three calls, with a wait only between attempts, so two
            // waits.
            UpdateService.ExtractWithRetry(() => { if (++calls < 3) throw new IOException("em uso"); }, 5, () => waits++);
            Assert.Equal(3, calls);
            Assert.Equal(2, waits);

            calls = 0;
            Assert.Throws<IOException>(() => UpdateService.ExtractWithRetry(() => { calls++; throw new IOException("em uso"); }, 2, () => { }));
            Assert.Equal(2, calls);

            calls = 0;
            // Errors other than IOException are not retried.
            Assert.Throws<InvalidDataException>(() => UpdateService.ExtractWithRetry(() => { calls++; throw new InvalidDataException(); }, 5, () => { }));
            Assert.Equal(1, calls);
        }

        [Fact]
        public void ServicesAreStartedAgainWhateverHappens()
        {
            var steps = new List<string>();
            Action extract = () => steps.Add("extrai");
            Action start = () => steps.Add("inicia");

            // When stopping reports false, extraction is skipped but the services are still
            // started, and the call throws.
            Assert.Throws<InvalidOperationException>(() => UpdateService.ApplyWithServicesStopped(() => false, extract, start));
            Assert.Equal(new[] { "inicia" }, steps);

            steps.Clear();
            Assert.Throws<IOException>(() => UpdateService.ApplyWithServicesStopped(() => true, () => { throw new IOException(); }, start));
            Assert.Equal(new[] { "inicia" }, steps);

            steps.Clear();
            // Even when stopping throws, start still runs before the exception leaves.
            Assert.Throws<ApplicationException>(() => UpdateService.ApplyWithServicesStopped(() => { throw new ApplicationException(); }, extract, start));
            Assert.Equal(new[] { "inicia" }, steps);

            steps.Clear();
            UpdateService.ApplyWithServicesStopped(() => true, extract, start);
            Assert.Equal(new[] { "extrai", "inicia" }, steps);
        }
    }
}
