/*
 * Plain data for one sound item: display text, icon, URI, size, an index, and download and
 * purchase flags; unset properties stay null, zero or false.
 */
using System;

namespace RelaxMeDude2.Models
{
   public class ItemModel
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        public bool IsDownloaded { get; set; }

        public string Uri { get; set; }
        public long FileSize { get; set; }
        public int Cindex { get; set; }
        public bool IsItemPurchased { get; set; }
        public string LockImage { get; set; }
    }
}
