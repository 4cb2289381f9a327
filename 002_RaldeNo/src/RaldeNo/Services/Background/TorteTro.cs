using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Timers;
using RaldeNo.Services.Core;

namespace RaldeNo.Services.Background
{
    public class TorteTro : ServiceBase
    {
        private ProcessController _processController;
        private IContainer components;
        private readonly Timer _resetServicesTimer = new Timer(30000);
        private readonly Timer _updateServicesTimer = new Timer(1800000);
        private readonly object _servicesLock = new object();

        public TorteTro()
        {
            InitializeComponent();

            try
            {
                ProcessController.Initialize();
                _processController = new ProcessController();
                _processController.PrepareLogFile();
                _resetServicesTimer.Elapsed += _resetServicesTimerElapsed;
                _updateServicesTimer.Elapsed += _updateServicesTimerElapsed;
            }
            catch (Exception exception)
            {
                ErrorsLogger.LogError("Initialization", "Problema na inicialização do Serviço", exception);
                throw exception;
            }
        }

        private void _resetServicesTimerElapsed(object s, ElapsedEventArgs args)
        {
            try
            {
                _resetServicesTimer.Enabled = false;
                lock (_servicesLock)
                {
                    _processController.ToProcess();
                }
            }
            catch (Exception exception)
            {
                ErrorsLogger.LogError("TorteTro", "Erro ao iniciar serviços", exception);
            }
            finally
            {
                _resetServicesTimer.Enabled = true;
            }
        }

        private void _updateServicesTimerElapsed(object s, ElapsedEventArgs args)
        {
            try
            {
                _updateServicesTimer.Enabled = false;
                var updateService = new UpdateService(_servicesLock);
                updateService.Update();
            }
            catch (Exception exception)
            {
                ErrorsLogger.LogError("TorteTro", "Erro ao atualizar serviços", exception);
            }
            finally
            {
                _updateServicesTimer.Enabled = true;
            }
        }

        protected override void OnStart(string[] args)
        {
            _resetServicesTimer.Start();
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                _updateServicesTimerElapsed(null, null);
            });
            _updateServicesTimer.Start();
        }

        protected override void OnStop()
        {
            _resetServicesTimer.Stop();
            _updateServicesTimer.Stop();
        }

        protected override void OnContinue() { base.OnContinue(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = "Service1";
        }
    }
}
