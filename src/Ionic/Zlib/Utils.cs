namespace Ionic.Zlib
{
    public enum CompressionMode
    {
        Compress = 0,
        Decompress = 1
    }


    /// <summary>
    /// Deflate progress states in the order a stream moves through them: NeedMore until a block
    /// ends, then BlockDone, then FinishStarted and FinishDone once finishing begins.
    /// </summary>
    internal enum BlockState
    {
        NeedMore = 0,    // block not completed, need more input or more output
        BlockDone,       // block flush performed
        FinishStarted,   // finish started, need only more output at next deflate
        FinishDone       // finish done, accept no more input or output
    }
    /// <summary>
    /// Store, Fast and Slow are the deflate modes from no compression up to the most thorough match
    /// search.
    /// </summary>
    internal enum DeflateFlavor
    {
        Store,
        Fast,
        Slow
    }

}
