/*
 * Names the screen a music action comes from; it is passed to IService.MusicAction.
 */
namespace RelaxMeDude2.Models
{
    public enum ViewType {
        HomeScreen,
        Stories,
        Mixer}
}
