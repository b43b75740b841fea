using LitJson;

namespace Ionic.Zlib
{
    /// <summary>
    /// The compression strategy to use for all compression operations handled by the
    /// <see cref="ZlibCodec" />.
    /// </summary>
    /// <remarks>
    /// These strategies influence how the compression library manages the
    /// space vs. compression trade-offs when compressing data.
    /// </remarks>
    public enum CompressionStrategy
    {
        /// <summary>
        /// The default strategy is probably the best for normal data.
        /// </summary>
        Default = 0,

        /// <summary>
        /// The <c>Filtered</c> strategy is intended to be used most effectively with data produced by a
        /// filter or predictor.  Examples of filtered data include delta encoded numeric data,
        /// or data produced by image filters like the PNG Filter.   By
        /// failing to find long matches, the Filtered strategy does not do a good job of compressing
        /// data that was created from arbitrary bitmaps, or data from a text file, for example.  But
        /// in general, filtering is an important pre-compression step for numbers and image data.
        /// </summary>
        Filtered = 1,

        ///<summary>
        /// Using <c>HuffmanOnly</c> will force the compressor to do Huffman encoding only, with no
        /// string matching.
        ///</summary>
        HuffmanOnly = 2,
    }

    /// <summary>
    /// The type of flushing to be performed.
    /// </summary>
    public enum FlushType
    {
        /// <summary>
        /// Signals the absence of a flush operation.
        /// </summary>
        None,

        /// <summary>
        /// A flush operation for partial data.
        /// </summary>
        Partial,

        /// <summary>
        /// A flush operation for sync data.
        /// </summary>
        Sync,

        /// <summary>
        /// A flush operation for full data.
        /// </summary>
        Full,

        /// <summary>
        /// A flush operation.
        /// </summary>
        Finish
    }

    /// <summary>
    /// These values are never 0 to 2, so a flavor cannot be confused with a small integer such as a
    /// CompressionMode.
    /// </summary>
    internal enum ZlibStreamFlavor
    {
        ZLIB = 1950,
        DEFLATE = 1951,
        GZIP = 1952,
    }

}
