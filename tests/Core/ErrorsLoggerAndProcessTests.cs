using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RaldeNo.Services.Core;
using Xunit;

namespace RaldeNo.Tests.Core
{
    public class ErrorsLoggerAndProcessTests
    {
        private static readonly string LogsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");

        [Fact]
        public void ScopesNestBlankKeepsOuterAndDoubleDisposeDoesNotPop()
        {
            using (ErrorsLogger.BeginScope("Empresa 7"))
            {
                var inner = ErrorsLogger.BeginScope("Empresa 8");
                // A blank scope leaves the outer one current.
                using (ErrorsLogger.BeginScope("   "))
                {
                    Assert.Equal("Empresa 8", ErrorsLogger.CurrentScope);
                }

                inner.Dispose();
                // Disposing the same scope twice pops only once.
                inner.Dispose();
                Assert.Equal("Empresa 7", ErrorsLogger.CurrentScope);

                var marker = Guid.NewGuid().ToString("N");
                ErrorsLogger.Log(marker);
                var today = Path.Combine(LogsDir, DateTime.Now.ToString("yyyyMMdd") + ".jalbezo.log.txt");
                // Lines go to logs/yyyyMMdd.jalbezo.log.txt and end with the scope in brackets,
                // then the message.
                Assert.Contains(File.ReadAllLines(today), line => line.EndsWith("[Empresa 7] " + marker));
            }

            Assert.Null(ErrorsLogger.CurrentScope);
        }

        [Fact]
        public void KeepsOnlyTheFiveNewestLogFiles()
        {
            Directory.CreateDirectory(LogsDir);
            for (var day = 1; day <= 7; day++)
            {
                var file = Path.Combine(LogsDir, string.Format("200001{0:00}.jalbezo.log.txt", day));
                File.WriteAllText(file, "x");
                File.SetLastWriteTime(file, new DateTime(2000, 1, day));
            }

            // Today's log counts among the five kept, so of January 1 to 7 only the last four may
            // stay and January 3 must be gone.
            ErrorsLogger.LogError("Teste", "retenção");

            var names = Directory.GetFiles(LogsDir, "*.jalbezo.log.txt").Select(Path.GetFileName).ToList();
            Assert.Equal(5, names.Count);
            Assert.Contains("20000107.jalbezo.log.txt", names);
            Assert.DoesNotContain("20000103.jalbezo.log.txt", names);
            names.Where(n => n.StartsWith("2000")).ToList().ForEach(n => File.Delete(Path.Combine(LogsDir, n)));
        }

        [Fact]
        public void MemoryLimitFlagsOnlyProcessesAboveTheirLimit()
        {
            Directory.CreateDirectory(LogsDir);
            var self = Process.GetCurrentProcess().ProcessName;
            var xml = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ManageProcesses.xml");
            // A limit of 1 is one the running test process is above; a process that is not running
            // is never flagged.
            File.WriteAllText(xml,
                "<ArrayOfManageProcess>" +
                "<ManageProcess ProcessName=\"" + self.ToLowerInvariant() + "\" RestartWhenReaches=\"1\" />" +
                "<ManageProcess ProcessName=\"processo-inexistente\" RestartWhenReaches=\"1\" />" +
                "</ArrayOfManageProcess>");

            try
            {
                var flagged = new ProcessController().GetManageProcessesThatReachMemoryLimit().ToList();
                Assert.NotEmpty(flagged);
                Assert.All(flagged, manage => Assert.Equal(self.ToLowerInvariant(), manage.ProcessName));

                File.WriteAllText(xml, "<ArrayOfManageProcess><ManageProcess ProcessName=\"" + self + "\" RestartWhenReaches=\"0\" /></ArrayOfManageProcess>");
                // A limit of 0 flags nothing.
                Assert.Empty(new ProcessController().GetManageProcessesThatReachMemoryLimit());
                // The first call logged the limit being reached to TorteTro.Log.
                Assert.Contains("atingiu o limite de memoria", File.ReadAllText(Path.Combine(LogsDir, "TorteTro.Log")));
            }
            finally
            {
                File.Delete(xml);
            }
        }
    }
}
