using System.Runtime.InteropServices;

namespace PhraZ
{
    struct BtMeta
    {
        public const uint B_NODUPS = 0x20;
        public uint magic;
        public uint version;
        public uint psize;
        public uint free;
        public uint nrecs;
        public uint flags;
    }

    /// <summary>
    /// Pack = 1 keeps these fields contiguous with no padding, so the struct can be read
    /// byte-for-byte from a page.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct BtPageHeader
    {
        public int pageno;
        public int prevpg;
        public int nextpg;
        public uint flags;
        public ushort lower;
        public ushort upper;
    }

    /// <summary>
    /// Fixed-size leaf entry header without padding; flags take the P_BIGDATA and P_BIGKEY bits.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct BtLeaf
    {
        public const byte P_BIGDATA = 0x01;	/* overflow data */
        public const byte P_BIGKEY = 0x02;	/* overflow key */

        public uint ksize;
        public uint dsize;
        public byte flags;
    }

    /// <summary>
    /// Fixed-size internal entry header without padding: the key size, the child page and the
    /// P_BIGKEY bit in flags.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct BtInternal
    {
        public uint ksize;
        public uint pageno;
        public byte flags;
    }
}
