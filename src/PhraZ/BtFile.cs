/*
 * Looks up values in a Berkeley DB 1.85 style B-tree file. BtFile checks the 512-byte meta header
 * and keeps page 1 loaded as the root. It serves every other page through a small LRU cache that
 * reuses page buffers. BtPage holds one raw page and binary-searches its sorted entry slots: an
 * internal page yields the child page number to descend to, and a leaf yields the value bytes or a
 * decoded string. A lookup starts at page 1 and alternates GetPage and SearchInternal until IsLeaf
 * is true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PhraZ {
    internal class BtPage {
        public const int P_BINTERNAL = 0x01;
        public const int P_BLEAF     = 0x02;
        public const int P_OVERFLOW  = 0x04;
        /// <summary>
        /// ReadPage accepts only pages whose flag bits fall within this mask, so any page with
        /// another bit set, such as P_OVERFLOW, is rejected.
        /// </summary>
        public const int P_SUPPORTED = (P_BINTERNAL|P_BLEAF);

        /// <summary>
        /// Raw page image. A BtPageHeader sits at offset 0 and is followed by nent 2-byte slots,
        /// each holding the byte offset of one entry within this buffer.
        /// </summary>
        public byte[] b;
        public int pageno;
        public int nent; // number of entries
        public uint flags;

        public BtPage(int pageno, int pageSize) {
            this.pageno = pageno;
            b = new byte[pageSize];
        }

        /// <summary>
        /// Clones the byte buffer, so the copy stays intact when the cache later reuses the
        /// original page's buffer for another page.
        /// </summary>
        public BtPage(BtPage page) {
            pageno = page.pageno;
            nent = page.nent;
            flags = page.flags;
            b = (byte[]) page.b.Clone();
        }

        /// <summary>
        /// Compares keys byte by byte as unsigned values; a key that is a prefix of the other sorts
        /// first, so "ab" against "abc" returns 2 - 3 = -1.
        /// </summary>
        static unsafe int comp(byte* d1, int len1, byte* d2, int len2) {
            int len = len1 < len2 ? len1 : len2;
            int diff = 0;
            for (int i = 0; i < len; i++) {
                diff = d1[i] - d2[i];
                if (diff != 0) {
                    return diff;
                }
            }
            return len1 - len2;
        }

        public bool IsLeaf() {
            return (flags & P_BLEAF) != 0;
        }

        /// <summary>
        /// Binary search over the slot array, reading each entry's key from just after its
        /// BtInternal or BtLeaf header. Any entry that has flags set throws.
        /// </summary>
        unsafe int Locate(byte* pb, byte* pkey, int ksize) {
            ushort* ptr = (ushort*) (pb + sizeof(BtPageHeader));
            int l = 0, r = nent-1, m, n;
            while (l <= r) {
                m = (l + r) >> 1;
                byte* pk = null;
                int size = 0;
                if (!IsLeaf()) {
                    BtInternal* bi = (BtInternal*) (pb + ptr[m]);
                    if (bi->flags != 0) {
                        throw new Exception("Overflow page not supported");
                    }
                    pk = (byte*) (bi+1);
                    size = (int)bi->ksize;
                } else {
                    BtLeaf* bl = (BtLeaf*) (pb + ptr[m]);
                    if (bl->flags != 0) {
                        throw new Exception("Overflow page not supported");
                    }
                    pk = (byte*) (bl+1);
                    size = (int)bl->ksize;
                }
                n = comp(pkey, ksize, pk, size);
                if (n == 0) {
                    return m;
                }
                if (n > 0) {
                    l = m + 1;
                } else {
                    r = m - 1;
                }
            }
            // A leaf reports only an exact match and returns -1 otherwise. An internal page
            // returns the last slot whose key is at most the search key. For keys [a, d, g],
            // searching "e" ends with l = 2 and returns 1. A key below "a" returns 0.
            return IsLeaf() ? -1 : l > 0 ? l-1 : 0;
        }

        public unsafe int SearchInternal(byte[] key) {
            fixed (byte* pb = b, pkey = key) {
                ushort* item = (ushort*) (pb + sizeof(BtPageHeader));
                int m = Locate(pb, pkey, key.Length);
                BtInternal* bi = (BtInternal*) (pb + item[m]);
                return (int) bi->pageno;
            }
        }


        public unsafe byte[] SearchLeaf(byte[] key) {
            fixed (byte* pb = b, pkey = key) {
                ushort* item = (ushort*) (pb + sizeof(BtPageHeader));
                int m = Locate(pb, pkey, key.Length);
                if (m < 0) {
                    return null;
                }
                BtLeaf* bl = (BtLeaf*) (pb + item[m]);
                // Leaf layout is the BtLeaf header, then ksize key bytes, then dsize value bytes;
                // pdata - pb turns the pointer back into an index into b.
                byte* pdata = (byte*) (bl+1) + bl->ksize;
                byte[] value = new byte[bl->dsize];
                Array.Copy(b, pdata - pb, value, 0, bl->dsize);
                return value;
            }
        }

        public unsafe String GetStringValue(byte[] key, Encoding enc) {
            fixed (byte* pb = b, pkey = key) {
                ushort* item = (ushort*) (pb + sizeof(BtPageHeader));
                int m = Locate(pb, pkey, key.Length);
                if (m < 0) {
                    return null;
                }
                BtLeaf* bl = (BtLeaf*) (pb + item[m]);
                byte* pdata = (byte*) (bl+1) + bl->ksize;
                // Decodes the dsize value bytes with the caller's encoding; a missing key gives
                // null rather than an empty string.
                return new String((sbyte*) pdata, 0, (int)bl->dsize, enc);
            }
        }
    }


    internal class BtFile {
        /// <summary>
        /// LRU order, with the most recently used page first; h maps a page number to its node so a
        /// hit can be moved to the front without a scan.
        /// </summary>
        LinkedList<BtPage> list;
        Dictionary<int,LinkedListNode<BtPage>> h;
        BtPage root;

        public int CacheSize {
            get { return cacheSize; } set {cacheSize = value;}
        }

        public int PageSize {
            get { return pageSize; }
        }

        public void Close() {
            fs.Close();
        }

        public BtFile(String filename) {
            cacheSize = 32;
            fs = new FileStream(filename, FileMode.Open);
            // The first 512 bytes of the file are read as the BtMeta header.
            byte[] buf = new byte[512];
            fs.Read(buf, 0, buf.Length);
            unsafe {
                fixed (byte* pb = buf) {
                    BtMeta* meta = (BtMeta*) pb;
                    // The file must have the B-tree magic and a flags value of exactly B_NODUPS,
                    // otherwise it is closed and rejected.
                    if (meta->magic != 0x053162 /* DB_BTREEMAGIC */
                        || meta->flags != BtMeta.B_NODUPS) {
                        Close();
                        throw new IOException("Invalid file format");
                    }
                    pageSize = (int)meta->psize;
                    Console.Error.WriteLine("Opening BDB(1.85) file {0} with version = {1}, page size = {2}, flags = {3}",
                                       filename, meta->version, meta->psize, meta->flags);
                }
            }
            // The root is read once here and served by GetPage directly. It never enters the LRU
            // list, so it does not count toward CacheSize.
            root = new BtPage(1, pageSize);
            try { ReadPage(root, 1); }
            catch { Close(); throw; }
            list = new LinkedList<BtPage>();
            h = new Dictionary<int, LinkedListNode<BtPage>>();
        }

        unsafe void ReadPage(BtPage pg, int pageno) {
            // Page n starts at n * pageSize, so page 0 is the meta page and page 1 is the root.
            fs.Seek(pageno*pageSize, SeekOrigin.Begin);
            fs.Read(pg.b, 0, pageSize);
            fixed (byte* pb = pg.b) {
                BtPageHeader* hdr = (BtPageHeader*)pb;
                if (hdr->pageno != pageno) {
                    throw new IOException("PAGENO mismatch");
                }
                if ((hdr->flags & (~BtPage.P_SUPPORTED)) != 0) {
                    throw new IOException("Unsuported page type");
                }
                // Each slot is 2 bytes, so the slot count is the space between the end of the
                // header and lower, halved; 40 bytes of slots give 20 entries.
                pg.nent = (hdr->lower - sizeof(BtPageHeader))/2;
                pg.flags = hdr->flags;
            }
            pg.pageno = pageno;
        }

        public BtPage GetPage(int pageno) {
            if (pageno == 1) {
                return root;
            }
            LinkedListNode<BtPage> node = null;
            if (h.TryGetValue(pageno, out node)) {
                list.Remove(node);
                list.AddFirst(node);
                return node.Value;
            }
            BtPage pg;
            // Below cacheSize each miss allocates a new page. After that the least recently used
            // node is unlinked and its BtPage buffer is overwritten, so a page returned by an
            // earlier call can change contents after a later call.
            if (list.Count < cacheSize) {
                pg = new BtPage(pageno, pageSize);
                node = new LinkedListNode<BtPage>(pg);
            } else {
                node = list.Last;
                list.RemoveLast();
                h.Remove(node.Value.pageno);
            }
            pg = node.Value;
            ReadPage(pg, pageno);
            list.AddFirst(node);
            h.Add(pageno, node);
            return pg;
        }

        int cacheSize;
        int pageSize;
        FileStream fs;
    }

}
