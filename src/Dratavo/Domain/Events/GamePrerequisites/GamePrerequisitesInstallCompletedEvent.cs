/*
 * MediatR notification that carries a single GameId, set once in the constructor and exposed
 * read-only.
 */
using Dratavo.Domain.Games;
using MediatR;

namespace Dratavo.Domain.Events.GamePrerequisites
{
    public class GamePrerequisitesInstallCompletedEvent : IEvent, INotification
    {
        public GamePrerequisitesInstallCompletedEvent(GameId gameId)
        {
            GameId = gameId;
        }

        public GameId GameId { get; }
    }
}
