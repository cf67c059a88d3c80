/*
 * Declares a string-based callback contract and eighteen menu direction values, with no behavior
 * of its own.
 */
namespace Valbeto.Glow
{
    public interface ICallbackEventHandler
    {
        string GetCallbackResult();
        void RaiseCallbackEvent(string eventArgument);
    }

    /// <summary>
    /// Members number from zero in declared order, so inserting or reordering one shifts every
    /// later value.
    /// </summary>
    public enum MenuDirection
    {
        LeftRight,
        UpDown,
        Left,
        Right,
        Up,
        Down,
        LeftUp,
        LeftDown,
        RightUp,
        RightDown,
        UpLeft,
        UpRight,
        DownLeft,
        DownRight,
        UpDownLeft,
        UpDownRight,
        LeftRightUp,
        LeftRightDown
    }
}
