/*
 * Maps a whole file read-only and exposes a raw pointer to its bytes. The constructor opens the
 * mapping over the full length and takes a pointer into the view. GetDataPtr adds the view's
 * PointerOffset to that pointer, because the acquired pointer marks the start of the mapped region
 * rather than the start of the view.
 */
using System;
using System.IO;
using MMF = System.IO.MemoryMappedFiles;

namespace Rentetia.PhraZ.PhraZDecoder
{
    /// <summary>
    /// A whole file mapped read-only; the view stays open for the life of the process.
    /// </summary>
    public unsafe class MemoryMappedFile
    {
        MMF.MemoryMappedFile file;
        MMF.MemoryMappedViewAccessor view;
        byte* pData = null;

        public MemoryMappedFile(string fileName)
        {
            try
            {
                FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                file = MMF.MemoryMappedFile.CreateFromFile(fs, null, 0, MMF.MemoryMappedFileAccess.Read, HandleInheritability.None, false);
                view = file.CreateViewAccessor(0, 0, MMF.MemoryMappedFileAccess.Read);
                view.SafeMemoryMappedViewHandle.AcquirePointer(ref pData);
            }
            catch (Exception e)
            {
                // Any failure while opening, mapping or acquiring the pointer is rethrown with the
                // file name, and the cause is kept as the inner exception.
                throw new FileMapIOException("Cannot map " + fileName, e);
            }
        }

        public IntPtr GetDataPtr()
        {
            return (IntPtr)(pData + view.PointerOffset);
        }
    }
}
