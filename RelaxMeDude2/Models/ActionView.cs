/*
 * Lists the commands passed first to IService.MusicAction; each member's integer value follows
 * declaration order, so reordering changes the numbers.
 */
namespace RelaxMeDude2.Models
{
    public enum ActionView
    {
        // 0 
        InitFlage,
        // 1
        PlayFlage,
        // 2
        PauseFlage,
        // 3
        CloseFlage,
        // 4
        StopFlage,
        // 5
        UpdateFlag,
        // 6
        UpdateAndPlayFlag,
        // 7
        SeekToFlage


    }
}
