using System;

namespace RaldeNo.Services.Core
{
    /// <summary>
    /// Lets ServiceStopper be driven without real processes. Each instance is disposed after use.
    /// </summary>
    internal interface IStoppableProcess : IDisposable
    {
        bool WaitForExit(int milliseconds);

        void Kill();
    }
}
