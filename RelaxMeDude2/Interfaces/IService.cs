/*
 * Groups platform calls for paths, asset streams, ring tunes, sharing text, and music commands
 * that MusicAction receives together with their source and view context.
 */
using RelaxMeDude2.Models;
using System;
using System.Collections.Generic;
using System.IO;

namespace RelaxMeDude2.Interfaces
{
   public interface IService
    {
        string GetPath();
        Stream GetFileStreamFromAsset(string path);
        List<KeyValuePair<string, object>> GetRingTunes();
        void MusicAction(ActionView Action, string uri, int t, ActionType ActionType, ActionSource ActionSource,ViewType viewType);

        void ShareText(string text);

    }
}
