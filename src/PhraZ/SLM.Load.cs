using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace PhraZ
{
    public partial class SLM
    {
        /// <summary>
        /// Kept open with the mapping for the life of the model, since levelPtr points into it.
        /// </summary>
        protected MemoryMappedViewAccessor view;

        /// <summary>
        /// Maps the binary model read-only. Header: signature, order N, unknown-word id, N counts, the
        /// byte offset of level 0; levels 0..N-2 hold count+1 inner nodes (the last a sentinel),
        /// level N-1 holds final nodes, each level right after the one before.
        /// </summary>
        public unsafe void Load(string fileName)
        {
            FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            mmf = MemoryMappedFile.CreateFromFile(fs, null, 0, MemoryMappedFileAccess.Read, HandleInheritability.None, false);
            view = mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            byte* pData = null;
            view.SafeMemoryMappedViewHandle.AcquirePointer(ref pData);
            pData += view.PointerOffset;

            SLMHEADER* header = (SLMHEADER*)pData;
            int* counts = (int*)(pData + sizeof(SLMHEADER));
            slm.N = header->order;
            slm.nUnkID = unkID = header->UnkID;
            slm.nVocabSize = size = counts[0];
            slm.headerPtr = (IntPtr)pData;

            levelPtr = new IntPtr[slm.N];
            byte* level = pData + *(uint*)(counts + slm.N);
            for (int i = 0; i < slm.N; i++)
            {
                levelPtr[i] = (IntPtr)level;
                level += i < slm.N - 1 ? (counts[i] + 1) * sizeof(InnerNode) : counts[i] * sizeof(FinalNode);
            }
        }
    }
}
