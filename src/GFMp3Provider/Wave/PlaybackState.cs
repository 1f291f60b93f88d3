/*
 * Lists a player's three states: stopped, playing and paused.
 */
namespace GFMp3Provider.Wave
{
    public enum PlaybackState
    {
        Stopped,
        Playing,
        Paused
    }
}
