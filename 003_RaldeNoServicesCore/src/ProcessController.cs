/*
 * Keeps a configured set of Windows services and executables running, reading the list from
 * ManageProcesses.xml beside the assembly. PrepareRound snapshots running processes and installed
 * services, and the start logic checks against those snapshots. It starts each entry that is down
 * and handles dependencies. Before starting a process, every entry naming it in
 * DependentProcessName is stopped, and those entries are started again afterwards.
 * StopAllProcesses stops everything through ServiceStopper and then snapshots again, so
 * ToProcessForStoppedProcess on the same instance can bring everything back.
 * GetManageProcessesThatReachMemoryLimit compares working sets with the configured KB limits.
 * Starts, kills and limit hits are appended to a log file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Xml.Serialization;

namespace RaldeNo.Services.Core
{
    public class ProcessController
    {
        /// <summary>
        /// Static, so the configuration is shared by every instance and loaded only once by
        /// PrepareRound.
        /// </summary>
        private static List<ManageProcess> _manageProcesses;
        /// <summary>
        /// Snapshot taken in PrepareRound; processes started later in the round do not appear in
        /// it.
        /// </summary>
        private IEnumerable<Process> _runningProcesses;
        private ServiceController[] _windowServices;
        /// <summary>
        /// Entries already started in this round, so dependency handling never starts the same
        /// entry twice.
        /// </summary>
        private List<ManageProcess> _initializedInThisRound;
        /// <summary>
        /// Set only by StopAllProcesses; its recovery settings are restored at the end of
        /// ToProcessForStoppedProcess.
        /// </summary>
        private ServiceStopper _serviceStopper;

        /// <summary>
        /// PrepareRound has to run first, because ToProcessForStoppedProcess reads the snapshots
        /// and the started list it creates.
        /// </summary>
        public void ToProcess()
        {
            PrepareRound();
            ToProcessForStoppedProcess();
            FinalizeRound();
        }

        public IEnumerable<ManageProcess> GetManageProcessesThatReachMemoryLimit()
        {
            // Reloads the XML on every call, unlike PrepareRound, so limit changes take effect
            // without a restart.
            LoadManageProcesses();
            var manages = new List<ManageProcess>();

            var processes = Process.GetProcesses();
            foreach (var item in processes)
            {
                //Verifica se esse processo é o que desejamos validar e se a quantidade de memória ultrapassou o limite
                var manage = _manageProcesses.FirstOrDefault(x => x.ProcessName.ToUpper() == item.ProcessName.ToUpper());
                if (manage != null && manage.RestartWhenReaches > 0)
                {
                    // WorkingSet64 is in bytes and the limit is in KB: a 600 MB working set gives
                    // 629145600 / 1024 = 614400 KB, which exceeds a limit of 500000. The same
                    // entry can be added more than once when several processes share the name.
                    var memoryReached = item.WorkingSet64 / 1024;
                    if (manage.RestartWhenReaches < memoryReached)
                    {
                        LogToReachMemoryLimit(manage, memoryReached);

                        manages.Add(manage);
                    }
                }
            }

            return manages;
        }

        public static void Initialize()
        {
             // Throws if the configuration file is missing; otherwise it creates an empty log file
             // when none exists.
             if (!File.Exists(GetManageProcessesFile()))
            {
                throw new ApplicationException(string.Format("Não foi encontrado o arquivo de configuração do serviço agente. Criei um arquivo em {0}.", GetManageProcessesFile()));
            }

            if (!File.Exists(GetLogPath()))
            {
                File.Create(GetLogPath()).Dispose();
            }
        }

        /// <summary>
        /// Garante a pasta de logs e o arquivo de log do serviço agente.
        /// </summary>
        public void PrepareLogFile()
        {
            // CreateDirectory does nothing when the folder already exists, so this can run every
            // time.
            Directory.CreateDirectory(Path.GetDirectoryName(GetLogPath()));

            if (!File.Exists(GetLogPath()))
            {
                File.Create(GetLogPath()).Dispose();
            }
        }

        /// <summary>
        /// Encerra todos os processos e serviços gerenciados (ServiceStopper) e diz se todos
        /// pararam. Tira novas fotografias ao final, para que ToProcessForStoppedProcess, nesta
        /// mesma instância, inicie o que foi parado e devolva a recuperação suspensa.
        /// </summary>
        public bool StopAllProcesses()
        {
            PrepareRound();
            // Each entry is stopped through the ServiceStopper. A non-service entry gets a null
            // adapter and is handled by name only.
            _serviceStopper = new ServiceStopper();

            var allStopped = true;
            foreach (var item in _manageProcesses)
            {
                var service = item.IsWindowService ? GetServiceControllerToManageProcess(item) : null;
                // The &= keeps the result false once any stop fails, but every entry is still
                // attempted.
                allStopped &= _serviceStopper.Stop(service == null ? null : new ServiceControllerAdapter(service), item.ServiceName, item.ProcessName);
            }

            // Snapshots again so IsActiveInThisMachine sees the stopped state and a later
            // ToProcessForStoppedProcess restarts everything.
            PrepareRound();
            return allStopped;
        }

        /// <summary>
        /// Prepara a execução initializando as variáveis utilizadas em todo o procedimento
        /// </summary>
        private void PrepareRound()
        {
            LogStartVerification();

            if (_manageProcesses == null)
            {
                LoadManageProcesses();
            }

            _runningProcesses = Process.GetProcesses();
            _windowServices = ServiceController.GetServices();

            // Reset each round, so an entry can be started again in the next round.
            _initializedInThisRound = new List<ManageProcess>();
        }

        private void FinalizeRound()
        {
            LogEndVerification();
        }

        public void ToProcessForStoppedProcess()
        {
            // Default ordering puts null or empty DependentProcessName first, so entries without a
            // parent are handled before their dependents.
            foreach (var item in _manageProcesses.OrderBy(x => x.DependentProcessName))
            {
                if (!IsActiveInThisMachine(item) && !_initializedInThisRound.Contains(item))
                {
                    if (!string.IsNullOrEmpty(item.DependentProcessName))
                    {
                        // A dependent that is down causes its parent to be stopped or killed and
                        // restarted, and that restart also restarts all of the parent's
                        // dependents, this item included.
                        var parentManage = _manageProcesses.FirstOrDefault(x => x.ProcessName.ToUpper() == item.DependentProcessName.ToUpper());

                        if (parentManage != null)
                        {
                            StopOrKillManageProcess(parentManage);
                            StartProcessAndKillAndStartDependentsIfNecessary(parentManage);
                        }
                    }

                    // If the parent restart already started this item, StartManageProcess returns
                    // early here, but the item's own dependents still go through stop or kill and
                    // start.
                    StartProcessAndKillAndStartDependentsIfNecessary(item);
                }
            }

            // Does nothing unless StopAllProcesses ran on this instance.
            _serviceStopper?.RestoreRecovery();
        }

        private bool IsActiveInThisMachine(ManageProcess manage)
        {
            // A service counts as active only when its status is Running, so StartPending or
            // Paused trigger a start.
            if (manage.IsWindowService)
            {
                var serviceController = GetServiceControllerToManageProcess(manage);

                return serviceController != null && serviceController.Status == ServiceControllerStatus.Running;
            }
            else
            {
                return _runningProcesses.Any(x => x.ProcessName.ToUpper() == manage.ProcessName.ToUpper());
            }
        }

        private static string GetManageProcessesFile()
        {
            // The file sits in the folder of the executing assembly, not in the working directory.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ManageProcesses.xml");
        }

        /// <summary>
        /// Carrega os processos e serviços que devem ser gerenciados pelo critério do serviço agente
        /// </summary>
        private void LoadManageProcesses()
        {
            var xmlPath = GetManageProcessesFile();

            var serializer = new XmlSerializer(typeof(List<ManageProcess>));
            // FileMode.Open throws if the file is missing; the deserialized list replaces the
            // static one for all instances.
            using (var reader = new FileStream(xmlPath, FileMode.Open))
            {
                _manageProcesses = (List<ManageProcess>)serializer.Deserialize(reader);
            }
        }

        private void StartProcessAndKillAndStartDependentsIfNecessary(ManageProcess item)
        {
            // The order matters: dependents go down before the process starts and come back only
            // after it has been launched.
            KillAllDependents(item);

            StartManageProcess(item);

            StartAllDependents(item);
        }

        private void StopOrKillManageProcess(ManageProcess manage)
        {
            // Looks in the process snapshot by ProcessName even for services, so a service whose
            // ProcessName is not running is left alone. Only the first matching process is killed.
            if (_runningProcesses.Any(x => x.ProcessName.ToUpper() == manage.ProcessName.ToUpper()))
            {
                if (manage.IsWindowService)
                {
                    StopWindowService(manage);
                }
                else
                {
                    _runningProcesses.First(x => x.ProcessName.ToUpper() == manage.ProcessName.ToUpper()).Kill();
                }

                LogToKill(manage);
            }
        }

        private bool StartManageProcess(ManageProcess manage)
        {
            // The entry is added before the start is attempted, so a failed start is not retried
            // within the same round.
            if (_initializedInThisRound.Contains(manage))
            {
                return true;
            }

            LogToStart(manage);

            _initializedInThisRound.Add(manage);

            if (manage.IsWindowService)
            {
                return StartWindowService(manage);
            }
            else
            {
                var psInfo = new ProcessStartInfo();
                psInfo.FileName = manage.FileFullPath;
                psInfo.WindowStyle = ProcessWindowStyle.Minimized;
                psInfo.UseShellExecute = true;
                psInfo.CreateNoWindow = false;
                

                if (!string.IsNullOrEmpty(manage.Arguments))
                {
                    psInfo.Arguments = manage.Arguments;
                }

                // Only launches the executable; the result does not depend on whether the process
                // keeps running.
                Process.Start(psInfo);

                return true;
            }
        }

        private bool StopWindowService(ManageProcess manage)
        {
            var serviceController = GetServiceControllerToManageProcess(manage);

            if (serviceController != null && serviceController.CanStop)
            {
                // Waits (up to 60 s) until the service is stopped, so that a Start right after
                // it does not find the service still StopPending.
                serviceController.Stop();
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));
                // Refresh reloads Status; without it the controller would report the cached value.
                serviceController.Refresh();
            }

            // Returns false when the service is not installed, or when it does not reach Stopped
            // within the wait.
            return serviceController != null && serviceController.Status == ServiceControllerStatus.Stopped;
        }

        private bool StartWindowService(ManageProcess manage)
        {
            var serviceController = GetServiceControllerToManageProcess(manage);

            if (serviceController != null)
            {
                // Start does not wait, so the result may still show StartPending.
                serviceController.Start();
                serviceController.Refresh();
            }

            return serviceController != null && serviceController.Status == ServiceControllerStatus.Running;
        }

        private ServiceController GetServiceControllerToManageProcess(ManageProcess manage)
        {
            // Case-insensitive match against the services snapshot; returns null when the service
            // is not installed.
            return _windowServices.FirstOrDefault(x => x.ServiceName.ToUpper() == manage.ServiceName.ToUpper());
        }

        private void KillAllDependents(ManageProcess manageProcess)
        {
            // Dependents are entries whose DependentProcessName equals this ProcessName, ignoring
            // case. ToList lets ForEach run over a fixed list.
            _manageProcesses.Where(x => x.DependentProcessName != null && x.DependentProcessName.ToUpper() == manageProcess.ProcessName.ToUpper())
                                .ToList().ForEach(x => { StopOrKillManageProcess(x); });
        }

        private void StartAllDependents(ManageProcess manageProcess)
        {
            _manageProcesses.Where(x => x.DependentProcessName != null && x.DependentProcessName.ToUpper() == manageProcess.ProcessName.ToUpper())
                                .ToList().ForEach(x => { StartManageProcess(x); });
        }

        /// <summary>
        /// Obtém o caminho do arquivo de log do serviço agente
        /// </summary>
        private static string GetLogPath()
        {
            // Fixed log file under a logs folder beside the assembly; PrepareLogFile creates that
            // folder.
            return Path.Combine(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logs"), "TorteTro.Log");
        }

        #region Métodos que efetuam Log

        /// <summary>
        /// Empty hook, called by PrepareRound, and so also by StopAllProcesses, on each snapshot.
        /// </summary>
        private void LogStartVerification()
        {
        }

        private void LogEndVerification()
        {
        }

        private void LogToReachMemoryLimit(ManageProcess manage, long memoryReached)
        {
            // The timestamp uses the current culture's default format, and the newline is appended
            // in a second call.
            File.AppendAllText(GetLogPath(), string.Format("{0} - Processo '{1}' atingiu o limite de memoria. Memoria(KB): {2}", DateTime.Now.ToString(), manage.ProcessName, memoryReached));
            File.AppendAllText(GetLogPath(), Environment.NewLine);
        }

        private void LogToKill(ManageProcess manage)
        {
            if (manage.IsWindowService)
            {
                File.AppendAllText(GetLogPath(), string.Format("{0} - Finalizou o serviço '{1}'", DateTime.Now.ToString(), manage.ServiceName));
            }
            else
            {
                File.AppendAllText(GetLogPath(), string.Format("{0} - Finalizou o processo '{1}'", DateTime.Now.ToString(), manage.ProcessName));
            }

            File.AppendAllText(GetLogPath(), Environment.NewLine);
        }

        private void LogToStart(ManageProcess manage)
        {
            if (manage.IsWindowService)
            {
                File.AppendAllText(GetLogPath(), string.Format("{0} - Iniciou o serviço '{1}'", DateTime.Now.ToString(), manage.ServiceName));
            }
            else
            {
                File.AppendAllText(GetLogPath(), string.Format("{0} - Iniciou o processo '{1}'", DateTime.Now.ToString(), manage.ProcessName));
            }

            File.AppendAllText(GetLogPath(), Environment.NewLine);
        }

        #endregion
    }
}
