/*
 * Hands the service control manager the single TorteTro service to run.
 */
namespace JALBEZO.Server.BackService
{
    using System.ServiceProcess;

    internal static class Program
    {
        private static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new TorteTro() });
        }
    }
}
