/*
 * Internal contract for asynchronously handling a received model message for one TypeName, given
 * the ModelSaveHandler that sent it.
 */
using Ixnovik.Sync.Messages;
using System.Threading.Tasks;

namespace Ixnovik.Sync.ModelReceiveHandlers
{
    interface IModelHandler
    {
        string TypeName { get; }
        Task Handle(MessageHandlers.ModelSaveHandler sender, ModelReceivedMessage message);
    }
}
