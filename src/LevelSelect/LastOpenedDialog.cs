namespace LevelSelect
{
    /// <summary>
    /// The dialog the level select had open when it was left, with the level it was opened for.
    /// </summary>
    public class LastOpenedDialog
    {
        public TrackedDialogType type;
        public int globalLevelIndex;
    }
}
