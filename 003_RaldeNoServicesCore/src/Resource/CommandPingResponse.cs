/*
 * Plain data holder for ping result fields, whose lowercase property names are kept as they stand.
 */
namespace RaldeNo.Services.Core.Resource
{
    public class CommandPingResponse
    {
        public int seq { get; set; }

        public string host { get; set; }

        public string status { get; set; }

        public int sent { get; set; }

        public int received { get; set; }

        public int packet_loss { get; set; }
    }
}
