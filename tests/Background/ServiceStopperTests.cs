using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;
using RaldeNo.Services.Core;
using Xunit;

namespace RaldeNo.Tests.Background
{
    public class ServiceStopperTests
    {
        /// <summary>
        /// Refresh and WaitForStatus do nothing, so Status changes only when a test sets it.
        /// </summary>
        private class FakeService : IStoppableService
        {
            public ServiceControllerStatus Status { get; set; } = ServiceControllerStatus.Running;
            public bool CanStop { get; set; } = true;
            public Exception StopError { get; set; }
            public int Stops { get; private set; }
            public void Refresh() { }
            public void Stop() { Stops++; if (StopError != null) throw StopError; }
            public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout) { }
        }

        /// <summary>
        /// WaitForExit answers at once with Exits; a successful Kill sets Exits to ExitsWhenKilled,
        /// and a failing one throws access denied (error 5).
        /// </summary>
        private class FakeProcess : IStoppableProcess
        {
            public bool Exits { get; set; }
            public bool ExitsWhenKilled { get; set; } = true;
            public bool KillFails { get; set; }
            public int Kills { get; private set; }
            public bool WaitForExit(int milliseconds) { return Exits; }
            public void Kill() { Kills++; if (KillFails) throw new Win32Exception(5, "acesso negado"); Exits = ExitsWhenKilled; }
            public void Dispose() { }
        }

        private readonly List<string> _log = new List<string>();
        private readonly List<string> _recovery = new List<string>();
        private readonly List<FakeProcess> _processes = new List<FakeProcess>();

        private ServiceStopper NewStopper()
        {
            // Every name looks up the same _processes list, and zero timeouts keep the stopper
            // from waiting.
            return new ServiceStopper(name => _processes, "controlador", TimeSpan.Zero, TimeSpan.Zero,
                _log.Add, (service, actions) => _recovery.Add(service + " " + actions));
        }

        [Fact]
        public void SkipsOwnProcessAndStopsOnlyRunningStoppableServices()
        {
            var stopper = NewStopper();
            var service = new FakeService();
            _processes.Add(new FakeProcess { Exits = true });

            // The own process name matches regardless of case, so Stop returns true without
            // stopping the service.
            Assert.True(stopper.Stop(service, "Svc", "CONTROLADOR"));
            Assert.Equal(0, service.Stops);

            Assert.True(stopper.Stop(service, "Svc", "svc"));
            Assert.Equal(1, service.Stops);

            service.CanStop = false;
            Assert.True(stopper.Stop(service, "Svc", "svc"));
            service.CanStop = true;
            service.Status = ServiceControllerStatus.Stopped;
            Assert.True(stopper.Stop(service, "Svc", "svc"));
            Assert.Equal(1, service.Stops);
            Assert.Empty(_recovery);
        }

        [Fact]
        public void HungProcessIsKilledAndRecoverySuspendedOnceThenRestored()
        {
            var stopper = NewStopper();
            var process = new FakeProcess();
            _processes.Add(process);

            // The fake process starts with Exits false, so a timed-out Stop leads to a Kill, which
            // makes it exit.
            Assert.True(stopper.Stop(new FakeService { StopError = new System.ServiceProcess.TimeoutException() }, "Svc", "svc"));
            process.Exits = false;
            Assert.True(stopper.Stop(new FakeService { StopError = new InvalidOperationException("negado") }, "Svc", "svc"));

            Assert.Equal(2, process.Kills);
            // Recovery is suspended only once even though two stops needed a kill.
            Assert.Equal(new[] { "Svc \"\"" }, _recovery);
            Assert.Contains(_log, line => line.Contains("não parou em"));
            Assert.Contains(_log, line => line.Contains("(negado)"));

            stopper.RestoreRecovery();
            stopper.RestoreRecovery();
            // The second RestoreRecovery adds nothing; the actions are put back only once.
            Assert.Equal(new[] { "Svc \"\"", "Svc restart/60000" }, _recovery);
        }

        [Fact]
        public void KillThatFailsOrLeavesTheProcessReturnsFalse()
        {
            var stopper = NewStopper();
            _processes.Add(new FakeProcess { KillFails = true });
            // With no service, a kill is tried but recovery is left alone.
            Assert.False(stopper.Stop(null, "Svc", "proc"));
            Assert.Empty(_recovery);

            _processes[0] = new FakeProcess { ExitsWhenKilled = false };
            Assert.False(stopper.Stop(null, "Svc", "proc"));
            Assert.Contains(_log, line => line.Contains("continua em execução"));
        }
    }
}
