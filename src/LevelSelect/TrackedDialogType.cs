namespace LevelSelect
{
    /// <summary>
    /// Dialog open in the level select when it was left, to reopen it on return.
    /// </summary>
    public enum TrackedDialogType
    {
        None,
        GiftingDialog,
        PreLevelScreen
    }
}
