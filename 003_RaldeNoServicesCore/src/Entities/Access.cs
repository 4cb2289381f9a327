/*
 * Holds one access record with its login, password, end date and status, and exposes the JSON text
 * in IntegrationAdditionalInformation as a typed AdditionalInformation object. That object is
 * parsed on each read and serialized on each write.
 */
using System;
using Newtonsoft.Json;

namespace RaldeNo.Services.Core.Entities
{
    public class Access
    {
        public int Id { get; set; }

        public int Apartment { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public DateTime EndDate { get; set; }

        public Status Status { get; set; }

        public int ConnectionPlanId { get; set; }

        public string IntegrationAdditionalInformation { get; set; }

        public string GuestName { get; set; }

        /// <summary>
        /// Indica se a senha já foi alterada pelo cliente.
        /// </summary>
        public bool PasswordChanged { get; set; }

        public string MikrotikLogin 
        { 
            get 
            {
                // Built from Id and Login on each read: Id 5 with Login "abc" gives "0--5--abc".
                return string.Format("0--{0}--{1}", this.Id, this.Login);
            } 
        }

        public AdditionalInformation AdditionalInformation
        {
            get
            {
                // Each get deserializes a new object, so changes to the returned instance are lost
                // unless it is assigned back through the setter; an empty string yields null.
                return string.IsNullOrEmpty(this.IntegrationAdditionalInformation) ? null : JsonConvert.DeserializeObject<AdditionalInformation>(this.IntegrationAdditionalInformation);
            }
            set
            {
                this.IntegrationAdditionalInformation = value != null ? JsonConvert.SerializeObject(value) : null;
            }
        }

        public string Email { get; set; }

        public string Phone { get; set; }
    }
}
