/*
 * Declares two parameterless hooks, Onstart and OnClose, for implementers to handle start and
 * close.
 */
namespace RelaxMeDude2.Interfaces
{
   public interface IPageStates
    {
        void Onstart();
        void OnClose();
    }
}
