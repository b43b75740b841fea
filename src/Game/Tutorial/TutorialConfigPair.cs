namespace Game.Tutorial
{
    /// <summary>
    /// The step sequence played for one tutorial type.
    /// </summary>
    [System.Serializable]
    public class TutorialConfigPair
    {
        public TutorialType tutorialType;
        public TutorialSequence tutorialSequence;
    }
}
