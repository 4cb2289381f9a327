using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace RaldeNo.Services.Core
{
    /// <summary>
    /// Encerra os serviços e finaliza os processos que não saem a tempo, suspendendo a
    /// recuperação do Windows dos serviços cujos processos foram finalizados.
    /// </summary>
    internal class ServiceStopper
    {
        // Recuperação instalada (sc.exe failure reset= 0 actions= restart/60000).
        private const string InstalledRecoveryActions = "restart/60000";

        private readonly Func<string, IEnumerable<IStoppableProcess>> _findProcesses;
        private readonly List<string> _suspendedRecovery = new List<string>();
        private readonly string _currentProcessName;
        private readonly TimeSpan _stopTimeout;
        private readonly TimeSpan _exitTimeout;
        private readonly Action<string> _log;
        private readonly Action<string, string> _setRecoveryActions;

        public ServiceStopper()
            : this(
                FindProcesses,
                Process.GetCurrentProcess().ProcessName,
                TimeSpan.FromSeconds(60),
                TimeSpan.FromSeconds(30),
                message => ErrorsLogger.LogError("ProcessController", message),
                SetRecoveryActions)
        {
        }

        /// <summary>
        /// Test seam. The default constructor uses 60 s for the service stop and 30 s for each
        /// process wait.
        /// </summary>
        internal ServiceStopper(
            Func<string, IEnumerable<IStoppableProcess>> findProcesses,
            string currentProcessName,
            TimeSpan stopTimeout,
            TimeSpan exitTimeout,
            Action<string> log,
            Action<string, string> setRecoveryActions)
        {
            _findProcesses = findProcesses;
            _currentProcessName = currentProcessName;
            _stopTimeout = stopTimeout;
            _exitTimeout = exitTimeout;
            _log = log;
            _setRecoveryActions = setRecoveryActions;
        }

        /// <summary>
        /// Ignora o processo do próprio controlador.
        /// </summary>
        public bool Stop(IStoppableService service, string serviceName, string processName)
        {
            if (string.Equals(processName, _currentProcessName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (service != null)
            {
                service.Refresh();
                // Refresh first, because ServiceController caches Status. Without it a stale
                // status could skip the Stop request.
                if (service.Status != ServiceControllerStatus.Stopped && service.CanStop)
                {
                    RequestStop(service, serviceName);
                }
            }

            // A service name is passed only when a service was given, so recovery is suspended
            // only for services.
            return WaitForExitOrKill(processName, service == null ? null : serviceName);
        }

        /// <summary>
        /// Devolve a recuperação instalada aos serviços em que ela foi suspensa.
        /// </summary>
        public void RestoreRecovery()
        {
            foreach (var serviceName in _suspendedRecovery)
            {
                TrySetRecoveryActions(serviceName, InstalledRecoveryActions);
            }

            // Cleared so a second call does not rewrite recovery for the same services.
            _suspendedRecovery.Clear();
        }

        private void RequestStop(IStoppableService service, string serviceName)
        {
            try
            {
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, _stopTimeout);
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                _log($"O serviço {serviceName} não parou em {_stopTimeout.TotalSeconds} s; o processo será finalizado.");
            }
            catch (InvalidOperationException exception)
            {
                _log($"Não foi possível parar o serviço {serviceName} ({exception.Message}); o processo será finalizado.");
            }
        }

        private bool WaitForExitOrKill(string processName, string serviceName)
        {
            if (string.IsNullOrEmpty(processName))
            {
                return true;
            }

            var stopped = true;
            // Every process with this name is waited on, not only the one owned by the service.
            foreach (var candidate in _findProcesses(processName))
            {
                using (candidate)
                {
                    try
                    {
                        if (candidate.WaitForExit((int)_exitTimeout.TotalMilliseconds))
                        {
                            continue;
                        }

                        _log($"O processo {processName} não saiu em {_exitTimeout.TotalSeconds} s e foi finalizado.");
                        if (serviceName != null)
                        {
                            // Recovery is suspended before Kill. Otherwise Windows would treat the
                            // death as a failure and restart the service after 60 s.
                            SuspendRecovery(serviceName);
                        }

                        candidate.Kill();
                        if (!candidate.WaitForExit((int)_exitTimeout.TotalMilliseconds))
                        {
                            _log($"O processo {processName} continua em execução depois de finalizado.");
                            stopped = false;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    catch (Win32Exception exception)
                    {
                        _log($"Não foi possível finalizar o processo {processName}: {exception.Message}");
                        stopped = false;
                    }
                }
            }

            return stopped;
        }

        private void SuspendRecovery(string serviceName)
        {
            // Each name is suspended and recorded once, so RestoreRecovery restores it once.
            if (_suspendedRecovery.Contains(serviceName))
            {
                return;
            }

            _suspendedRecovery.Add(serviceName);
            // Passing "" as actions= makes sc.exe clear the failure actions.
            TrySetRecoveryActions(serviceName, "\"\"");
        }

        private void TrySetRecoveryActions(string serviceName, string actions)
        {
            try
            {
                // Failures here are only logged. A stop never fails because recovery could not be
                // changed.
                _setRecoveryActions(serviceName, actions);
            }
            catch (Exception exception)
            {
                _log($"Não foi possível ajustar a recuperação do serviço {serviceName} (actions= {actions}): {exception.Message}");
            }
        }

        private static void SetRecoveryActions(string serviceName, string actions)
        {
            using (var process = new Process())
            {
                // Quotes in the name are escaped so it stays one argument: My"Svc becomes
                // "My\"Svc".
                var quotedServiceName = serviceName?.Replace("\"", "\\\"");
                process.StartInfo.FileName = "sc.exe";
                // sc.exe requires the space after "reset=" and "actions=", e.g. failure "Foo"
                // reset= 0 actions= restart/60000.
                process.StartInfo.Arguments = $"failure \"{quotedServiceName}\" reset= 0 actions= {actions}";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.Start();

                if (!process.WaitForExit((int)TimeSpan.FromSeconds(30).TotalMilliseconds))
                {
                    throw new System.TimeoutException("sc.exe não terminou em 30 s.");
                }

                // A non-zero exit code throws, and TrySetRecoveryActions logs it.
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"sc.exe terminou com código {process.ExitCode}.");
                }
            }
        }

        private static IEnumerable<IStoppableProcess> FindProcesses(string processName)
        {
            // ToList materialises every Process now. The loop in WaitForExitOrKill disposes each
            // one.
            return Process.GetProcessesByName(processName)
                .Select(process => (IStoppableProcess)new ProcessAdapter(process))
                .ToList();
        }
    }

    internal class ServiceControllerAdapter : IStoppableService
    {
        private readonly ServiceController _service;

        public ServiceControllerAdapter(ServiceController service)
        {
            _service = service;
        }

        public bool CanStop => _service.CanStop;

        public ServiceControllerStatus Status => _service.Status;

        public void Refresh()
        {
            _service.Refresh();
        }

        public void Stop()
        {
            _service.Stop();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            _service.WaitForStatus(desiredStatus, timeout);
        }
    }

    internal class ProcessAdapter : IStoppableProcess
    {
        private readonly Process _process;

        public ProcessAdapter(Process process)
        {
            _process = process;
        }

        public bool WaitForExit(int milliseconds)
        {
            return _process.WaitForExit(milliseconds);
        }

        public void Kill()
        {
            _process.Kill();
        }

        public void Dispose()
        {
            _process.Dispose();
        }
    }
}
