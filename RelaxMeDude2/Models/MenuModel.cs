/*
 * Menu entry data: ItemType marks an entry as Tpage or Tlink, and PageItem holds a Type rather
 * than a page instance.
 */
using System;

namespace RelaxMeDude2.Models
{
    public enum ItemType
    {
        Tpage,
        Tlink
    }
   public class MenuModel
    {
        public string Name { get; set; }
        public string Icon { get; set; }
        public Type PageItem { get; set; }
        public ItemType Type { get; set; }
    }
}
