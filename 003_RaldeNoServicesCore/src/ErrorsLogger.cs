/*
 * Appends timestamped text entries to one file per day, "yyyyMMdd.jalbezo.log.txt", in a "logs"
 * folder next to the executing assembly. Plain messages, sector/message blocks and exception
 * chains are all turned into lists of lines. When a per-thread scope was opened with BeginScope,
 * the text is prefixed with "[scope]". Every write happens under one lock. Each write that goes
 * through Append then deletes all but the five most recently written log files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace RaldeNo.Services.Core
{
    public class ErrorsLogger
    {
        /// <summary>
        /// Serializes the file appends and the pruning across threads; _scope is per thread and
        /// needs no lock.
        /// </summary>
        private static readonly object WriteLock = new object();

        /// <summary>
        /// The suffix names each daily file and also decides which files keepLastFiveLog counts and
        /// deletes.
        /// </summary>
        private static string _logSufix = "jalbezo.log.txt";
        private static string _logPath  = null;

        /// <summary>
        /// Contexto corrente desta thread (por exemplo, a empresa/sincronização sendo processada).
        /// O escopo é gravado em cada linha para identificar qual contexto gerou o registro.
        /// </summary>
        [ThreadStatic]
        private static string _scope;

        /// <summary>
        /// Abre um escopo de log nesta thread: toda linha gravada dentro do bloco sai
        /// prefixada com "[escopo]". Restaura o escopo anterior ao ser descartado —
        /// escopos aninhados funcionam como pilha.
        /// </summary>
        public static IDisposable BeginScope(string scope)
        {
            var previous = _scope;
            // A blank or null scope keeps the previous one but still returns a restorer, so
            // callers can always dispose. Example: BeginScope("A") and then BeginScope(" B ") log
            // "[B] msg"; disposing the inner scope brings back "A".
            _scope       = string.IsNullOrWhiteSpace(scope) ? previous : scope.Trim();

            // The restorer must be disposed on the thread that opened the scope, because _scope is
            // [ThreadStatic].
            return new ScopeRestorer(previous);
        }

        /// <summary>
        /// Escopo desta thread, ou null quando não há escopo aberto.
        /// </summary>
        public static string CurrentScope
        {
            get { return _scope; }
        }

        /// <summary>
        /// Aplica o escopo corrente (se houver) ao texto da linha gravada. Cada thread usa o
        /// próprio _scope ([ThreadStatic]).
        /// </summary>
        private static string WithScope(string message)
        {
            return string.IsNullOrEmpty(_scope) ? message : string.Format("[{0}] {1}", _scope, message);
        }

        private sealed class ScopeRestorer : IDisposable
        {
            private readonly string _previous;
            private bool             _disposed;

            public ScopeRestorer(string previous)
            {
                _previous = previous;
            }

            public void Dispose()
            {
                // Without this guard, a second Dispose would overwrite any scope opened after the
                // first Dispose.
                if (_disposed)
                {
                    return;
                }

                _disposed  = true;
                _scope = _previous;
            }
        }

        private static string _Path
        {
            get
            {
                // The folder path is cached on first use, but the folder's existence is checked on
                // every access, so a deleted folder is created again.
                if (_logPath == null)
                {
                    _logPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logs");
                }

                if (!Directory.Exists(_logPath))
                {
                    Directory.CreateDirectory(_logPath);
                }

                // The name uses DateTime.Now, so entries written after midnight start a new file.
                return Path.Combine(_logPath, String.Format("{0}.{1}", DateTime.Now.ToString("yyyyMMdd"), _logSufix));
            }
        }

        public static void Log(String message)
        {
            // Produces lines such as "dd/MM/yyyy HH:mm:ss - [scope] message".
            WriteMessage(String.Format("{0:dd/MM/yyyy HH:mm:ss} - {1}", DateTime.Now, WithScope(message)));
        }

        public static void LogError(String message)
        {
            WriteMessage(String.Format("{0:dd/MM/yyyy HH:mm:ss} - Error: {1}", DateTime.Now, WithScope(message) ));
        }

        public static void LogError(Exception exception)
        {
            // WriteMessage already writes the whole chain, inner exceptions included; the
            // separator line follows it once.
            WriteMessage(exception);
            WriteMessage("".PadRight(50, '='));
        }

        public static void LogError(string sector, String message)
        {
            // The Environment.NewLine item adds blank lines after the block, separating it from
            // the next entry.
            Append(new List<string>()
             {
                "Data:        " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"),
                "Setor:       " + sector,
                "Message:     " + WithScope(message),
                Environment.NewLine
            });
        }

        public static void LogError(string sector, String message, Exception ex)
        {
            List<string> exMessageArr = new List<string>()
            {
                "Data:        " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"),
                "Setor:       " + sector,
                "Message:     " + WithScope(message)
            };

            exMessageArr.AddRange(GetExceptionMessage(ex));
            exMessageArr.Add(Environment.NewLine);

            Append(exMessageArr);
        }

        private static void WriteMessage(Exception ex)
        {
            List<string> exMessageArr = GetExceptionMessage(ex);

            // Escopo no cabeçalho identifica o contexto que gerou o erro;
            // as linhas da exceção ficam sem o prefixo.
            if (!string.IsNullOrEmpty(_scope))
            {
                // Only the header line carries the scope; without a scope, nothing is inserted.
                exMessageArr.Insert(0, WithScope("Exceção registrada"));
            }

            lock (WriteLock)
            {
                // This path appends without pruning; old files are removed on the next write
                // through Append, such as the separator that LogError(Exception) writes next.
                File.AppendAllLines(_Path, exMessageArr);
            }
        }

        private static void Append(IEnumerable<String> messages)
        {
            lock (WriteLock)
            {
                File.AppendAllLines(_Path, messages);

                // _logPath is already set here, because the _Path getter ran in the line above.
                keepLastFiveLog();
            }
        }

        private static List<string> GetExceptionMessage(Exception ex)
        {
            List<string> exMessageArr = new List<string>();
            Int32 count = 0;

            while (ex != null)
            {
                // Index 0 is the outermost exception; every deeper level is labelled
                // INNER_EXCEPTION.
                exMessageArr.Add(count == 0 ? "EXCEPTION" : "INNER_EXCEPTION");
                exMessageArr.Add("Data:       " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
                exMessageArr.Add("Exception   " + ex.Message);

                // Diagnóstico textual anexado à exceção em Exception.Data["CmOracleDiagnostic"].
                var cmDiagnostic = ex.Data["CmOracleDiagnostic"] as string;
                if (!string.IsNullOrEmpty(cmDiagnostic))
                {
                    exMessageArr.Add(cmDiagnostic);
                }

                if (!String.IsNullOrEmpty(ex.Source))
                {
                    exMessageArr.Add("Source:     " + ex.Source.ToString().Trim());
                }

                if (!String.IsNullOrEmpty(ex.StackTrace))
                {
                    exMessageArr.Add("StackTrace: " + ex.StackTrace.ToString().Trim());
                }

                if (ex.TargetSite != null)
                {
                    exMessageArr.Add("TargetSite: " + ex.TargetSite.ToString().Trim());
                }

                // The loop follows InnerException until null; a null argument gives an empty list.
                ex = ex.InnerException;
                count++;
            }

            return exMessageArr;
        }

        private static void WriteMessage(String message)
        {
            Append(new List<string>() { message });
        }

        private static String ConvertToStringWithInnerException(Exception exception)
        {
            var message = "";

            // Joins the message of each exception in the chain, each followed by a newline; a null
            // exception gives "".
            while (exception != null)
            {
                message += exception.Message;
                message += Environment.NewLine;
                exception = exception.InnerException;
            }

            return message;
        }

        private static void keepLastFiveLog()
        {
            DirectoryInfo directory = new DirectoryInfo(_logPath);
            // Newest first, so after RemoveRange the first five are kept; with seven matching
            // files, the two written longest ago are deleted.
            List<FileInfo> files = directory.GetFiles().OrderByDescending(x => x.LastWriteTime).Where(x => x.Name.Contains(_logSufix)).ToList();
            if (files.Count > 5)
            {
                files.RemoveRange(0, 5);
                files.ForEach(file => {
                    // The file may already be gone between listing and deleting, so its existence
                    // is checked first.
                    if (File.Exists(file.FullName))
                    {
                        File.Delete(file.FullName);
                    }
                });
            }
        }
    }
}
