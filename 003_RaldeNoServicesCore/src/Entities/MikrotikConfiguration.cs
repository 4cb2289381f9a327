/*
 * Address and credentials for reaching the company's Mikrotik device.
 */
namespace RaldeNo.Services.Core.Entities
{
    public class MikrotikConfiguration
    {
        public string Ip { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
    }
}
