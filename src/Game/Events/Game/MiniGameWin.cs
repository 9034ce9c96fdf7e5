/*
 * Carries the MinigameContext of the won game; the constructor and the field are internal, so only
 * this assembly creates or reads it.
 */
using Evolution.GameModel.LocationExplorer;
using Evolution.Protocols;

namespace Evolution.Protocols.Game
{
    /// <summary>Мини игра выиграна пользователем</summary>
    sealed class MiniGameWin : Command
    {
        internal MiniGameWin(MinigameContext context)
        {
            Context = context;
        }

        internal readonly MinigameContext Context;
    }
}
