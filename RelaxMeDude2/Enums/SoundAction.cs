using RelaxMeDude2.Models;

namespace RelaxMeDude2.Enums
{
    /// <summary>
    /// What a notification button asks of the sound service; sent as its ACTION_TYPE, which the
    /// service reads as an ActionType.
    /// </summary>
    public enum SoundAction
    {
        PlayOrPause = ActionType.NotificationOnGoing,
        PlayNextOrPrevious = ActionType.NotificationClosing
    }
}
