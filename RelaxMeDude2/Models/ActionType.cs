/*
 * Lists the app and notification phases that are passed with a music action to
 * IService.MusicAction.
 */
namespace RelaxMeDude2.Models
{
    public enum ActionType
    {
        OpeningApp,
        ClosingApp,
        UIOnGoing,
        NotificationOnGoing,
        NotificationClosing,
        NotificationOpening
    }
}
