/*
 * Names the four transition and visibility states a screen can report.
 */
namespace RadRiverRun
{
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }
}
