/*
 * Plain data for a mixer item, pairing an image URI and a sound URI with an index, a label image,
 * and download and purchase flags.
 */
namespace RelaxMeDude2.Models
{
   public class MixerModel
    {
        public int Cindex { get; set; }
        public string Description { get; set; }
        public string ImageUri { get; set; }
        public string  SoundUri { get; set; }
        public string LabelImage { get; set; }
        public bool  Isdownloaded{ get; set; }
        public bool IsItemPurchased { get; set; }
    }
}
