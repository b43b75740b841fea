namespace LevelDesigner.Undo
{
    /// <summary>
    /// Undo step for a change of the document's level scene: it links the scene that was set
    /// before (null unlinks the level).
    /// </summary>
    public class SetLevelScene : UndoState
    {
        private string levelSceneName;

        public SetLevelScene(UndoQueue undoQueue, string levelSceneName) : base(undoQueue, Type.SetLevelScene)
        {
            this.levelSceneName = levelSceneName;
        }

        public override void Restore()
        {
            undoQueue.document.levelDesigner.SetCurrentLevelByName(levelSceneName);
        }

        public override UndoState GetReciprocal()
        {
            return new SetLevelScene(undoQueue, undoQueue.document.GetLevelSceneName())
                .SetFriendlyName(friendlyName)
                .MakeMinorStep(minorStep);
        }
    }
}
