/*
 * Pairs a name with a URI; SliderModel keeps a list of these as RemoteData.
 */
using System;

namespace RelaxMeDude2.Models
{
    public class ItemDownloadModel
    {
        public string Name { get; set; }
        public string Uri { get; set; }
    }
}
