using System;
using System.ServiceProcess;

namespace RaldeNo.Services.Core
{
    /// <summary>
    /// Lets ServiceStopper be driven without a real ServiceController.
    /// </summary>
    internal interface IStoppableService
    {
        bool CanStop { get; }

        ServiceControllerStatus Status { get; }

        void Refresh();

        void Stop();

        void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout);
    }
}
