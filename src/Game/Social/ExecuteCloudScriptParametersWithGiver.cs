namespace Game.Social
{
    /// <summary>
    /// Argument of the GiftPlayer cloud script when the gift is sent on someone's behalf: the
    /// recipient and the giver.
    /// </summary>
    public class ExecuteCloudScriptParametersWithGiver
    {
        public string recipientPlayfabId;
        public string giverId;

        public ExecuteCloudScriptParametersWithGiver(string recipientPlayfabId, string giverId)
        {
            this.recipientPlayfabId = recipientPlayfabId;
            this.giverId = giverId;
        }
    }
}
