/*
 * Value type holding three int fields and headerPtr, a pointer-sized IntPtr handle.
 */
using System;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public struct SLMINFO
    {
        public int N;
        public int nUnkID;
        public int nVocabSize;
        public IntPtr headerPtr;
    }
}
