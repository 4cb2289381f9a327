using System;

namespace RaldeNo.Services.Background
{
    internal interface IStoppableProcess : IDisposable
    {
        bool WaitForExit(int milliseconds);

        void Kill();
    }
}
