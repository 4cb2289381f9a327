using System.ServiceProcess;

namespace RaldeNo.Services.Background
{
    internal static class Program
    {
        private static void Main()
        {
            var servicesToRun = new ServiceBase[] { new TorteTro() };
            ServiceBase.Run(servicesToRun);
        }
    }
}
