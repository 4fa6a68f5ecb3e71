/*
 * Names where a music action came from; CurrentStatus defaults to KilledBoth.
 */
namespace RelaxMeDude2.Models
{
    public enum ActionSource
    {
        UI,
        Notification,
        KilledBoth
    }
}
