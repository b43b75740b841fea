namespace Game.Social
{
    /// <summary>
    /// Argument of the GiftPlayer cloud script: who receives the gift.
    /// </summary>
    public class GiftPlayerParameters
    {
        public string recipientPlayfabId;

        public GiftPlayerParameters(string recipientPlayfabId)
        {
            this.recipientPlayfabId = recipientPlayfabId;
        }
    }
}
