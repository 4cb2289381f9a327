/*
 * A company's record: its id, flags that switch on account statements and pre-checkin features,
 * and its integration and MikrotikConfiguration settings.
 */
namespace RaldeNo.Services.Core.Entities
{
    public class Company
    {
        public int Id { get; set; }
        public bool EnableAccountStatement { get; set; }
        public bool PreCheckinModuleEnabled { get; set; }
        public bool PreCheckinAutomaticInvitesEnabled { get; set; }
        public IntegrationConfiguration IntegrationConfiguration { get; set; }
        public MikrotikConfiguration MikrotikConfiguration { get; set; }
    }
}
