/*
 * Slider item data like MixerModel, adding a placeholder image, label text and a RemoteData list
 * of ItemDownloadModel entries; the class is internal, and RemoteData stays null until it is
 * assigned.
 */
using System.Collections.Generic;

namespace RelaxMeDude2.Models
{
    class SliderModel
    {

        public int Cindex { get; set; }
        public string ImageUri { get; set; }
        public string SoundUri { get; set; }
        public string ImageUriPlaceHolder { get; set; }
        public string LabelText { get; set; }
        public string LabelImage { get; set; }
        public bool Isdownloaded { get; set; }
        public bool IsItemPurchased { get; set; }
        public List<ItemDownloadModel> RemoteData { get; set; }
    }
}
