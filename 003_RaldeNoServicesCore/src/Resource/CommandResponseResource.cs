/*
 * Plain data holder posted back for a command: message id, untyped result and command response,
 * plus the type, source, company and entity ids.
 */
namespace RaldeNo.Services.Core.Resource
{
    public class CommandResponseResource
    {
        public string MessageId { get; set; }

        public object Result { get; set; }

        public object CommandResponse { get; set; }

        public int Type { get; set; }

        public SourceType Source { get; set; }

        public int CompanyId { get; set; }

        public int EntityId { get; set; }

        public string AdditionalInformation { get; set; }
    }
}
