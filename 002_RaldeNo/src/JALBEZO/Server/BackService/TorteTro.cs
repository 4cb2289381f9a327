/*
 * Runs a Windows service whose constructor boots the application, builds a ProcessController and
 * starts a 30-second timer. Each tick turns the timer off, calls ToProcess, logs any exception and
 * turns the timer back on. That way the next tick is not scheduled while a run is still in
 * progress. Stopping the service stops the timer.
 */
namespace JALBEZO.Server.BackService
{
    using System;
    using System.ComponentModel;
    using System.Timers;
    using RaldeNo.Services.Core;

    public class TorteTro : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Interval in milliseconds: 30000 ms gives 30 seconds between processing runs.
        /// </summary>
        private readonly Timer _resetServicesTimer = new Timer(30000);
        /// <summary>
        /// 300000 ms is five minutes.
        /// </summary>
        private readonly Timer _updateServicesTimer = new Timer(300000);
        private ProcessController _processController;
        private IContainer components;

        public TorteTro()
        {
            this.InitializeComponent();
            try
            {
                // The static initializers run before the controller is created and the timer
                // starts, so the first tick finds them ready.
                ApplicationBootStrapper.Initialize();
                ProcessController.Initialize();
                _processController = new ProcessController();

                _resetServicesTimer.Elapsed += _resetServicesTimerElapsed;
                _resetServicesTimer.Start();
            }
            catch(Exception ex)
            {
                ErrorsLogger.LogError("Initialization", "Problema na inicialização do Serviço", ex);
                // The exception is logged, then rethrown so construction fails.
                throw ex;
            }
        }

        private void _resetServicesTimerElapsed(object s, ElapsedEventArgs args)
        {
            try
            {
                // Turning the timer off first blocks new ticks during ToProcess; the finally block
                // then restarts the 30-second countdown whether the run succeeded or failed.
                _resetServicesTimer.Enabled = false;
                _processController.ToProcess();
            }
            catch(Exception ex)
            {
                ErrorsLogger.LogError("TorteTro", "Erro ao iniciar serviços", ex);
            }
            finally
            {
                _resetServicesTimer.Enabled = true;
            }
        }

        protected override void OnStart(string[] args)
        {

        }

        protected override void OnStop()
        {
            _resetServicesTimer.Stop();
        }
        protected override void OnContinue()
        {
            base.OnContinue();
        }
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = "Service1";
        }
    }
}
