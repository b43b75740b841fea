using LevelDesigner.Undo;

namespace LevelDesigner
{
    /// <summary>
    /// Chainable setters for undo steps; each returns the step with its own type, so
    /// `new ChangeSelection(...).SetFriendlyName("...")` is still a ChangeSelection.
    /// </summary>
    public static class UndoStateExtensions
    {
        public static T SetFriendlyName<T>(this T undoState, string friendlyName) where T : UndoState
        {
            undoState.friendlyName = friendlyName;
            return undoState;
        }

        public static T MakeMinorStep<T>(this T undoState, bool minorStep = true) where T : UndoState
        {
            undoState.minorStep = minorStep;
            return undoState;
        }
    }
}
