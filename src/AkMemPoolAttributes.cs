/// <summary>
/// Memory pool attributes: AllocMask 3 covers the allocator values, and BlockMgmtMask 8 isolates
/// the fixed-size block bit.
/// </summary>
public enum AkMemPoolAttributes
{
    /// No allocator
    AkNoAlloc = 0,

    AkMalloc = 1,

    AkVirtualAlloc = 2,

    AkAllocMask = 3,

    AkFixedSizeBlocksMode = 8,

    AkBlockMgmtMask = 8
}
