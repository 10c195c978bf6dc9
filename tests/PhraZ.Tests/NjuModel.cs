using System.IO;

namespace PhraZTests
{
    /// <summary>Rewrites an MSRA binary language model in the NJU layout.</summary>
    public static class NjuModel
    {
        public static void Convert(string msra, string nju)
        {
            using (var r = new BinaryReader(File.OpenRead(msra)))
            using (var w = new BinaryWriter(File.Create(nju)))
            {
                w.Write(r.ReadUInt32());
                int order = r.ReadInt32();
                w.Write(order);
                w.Write(r.ReadInt32());
                var counts = new int[order];
                for (int i = 0; i < order; i++) w.Write((long)(counts[i] = r.ReadInt32()));
                r.BaseStream.Position = r.ReadUInt32();
                for (int level = 0; level < order; level++)
                    for (int node = 0; node < counts[level] + (level < order - 1 ? 1 : 0); node++)
                    {
                        w.Write(r.ReadInt32());
                        w.Write(r.ReadSingle());
                        if (level == order - 1) continue;
                        w.Write((long)r.ReadInt32());
                        w.Write(r.ReadSingle());
                        w.Write(0);
                    }
            }
        }
    }
}
