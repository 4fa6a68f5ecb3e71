/*
 * Holds a playback index, a restore flag and an action source; a new instance has Index 0,
 * RequiredStateRestore false and KilledBoth.
 */
using RelaxMeDude2.Configuration;
using System;

namespace RelaxMeDude2.Models
{
    public class CurrentStatus
    {
        public int Index { get; set; }
        public bool RequiredStateRestore { get; set; }
        public ActionSource MactionSource { get; set; } = ActionSource.KilledBoth;


        public CurrentStatus()
        {
        }
    }
}
