/*
 * Plain data holder for a command request: type, source, company and entity ids, the command
 * strings and additional information.
 */
namespace RaldeNo.Services.Core.Resource
{
    public class CommandRequestResource
    {
        public int Type { get; set; }

        public SourceType Source { get; set; }

        public int CompanyId { get; set; }

        public int EntityId { get; set; }

        public string[] Command { get; set; }

        public string AdditionalInformation { get; set; }
    }
}
