/*
 * Sends the response to a command notification.
 */
using RaldeNo.Services.Core.Resource;

namespace RaldeNo.Services.Core.Repositories
{
    public interface ICommandRepository
    {
        void AnswerNotification(CommandResponseResource resource);
    }
}
