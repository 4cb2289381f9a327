/*
 * Runs the Windows sc tool to set a service's failure action to restart after 60000 ms, with the
 * failure count reset set to 0. It waits for sc to finish and throws InvalidOperationException on
 * a non-zero exit code.
 */
using System;
using System.Diagnostics;

namespace RaldeNo.Services.Core
{
    public static class WindowsServiceRecovery
    {
        /// <summary>
        /// Configura o serviço para reiniciar automaticamente após falha
        /// </summary>
        public static void SetRecovery(string serviceName)
        {
            int exitCode;

            // Removing double quotes keeps the name inside the quoted argument; a null name
            // becomes empty.
            var safeServiceName = (serviceName ?? string.Empty).Replace("\"", string.Empty);

            using (var process = new Process())
            {
                var startInfo = process.StartInfo;
                startInfo.FileName = "sc";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.Arguments = "failure \"" + safeServiceName + "\" reset= 0 actions= restart/60000";

                process.Start();
                process.WaitForExit();

                exitCode = process.ExitCode;
            }

            if (exitCode != 0)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
