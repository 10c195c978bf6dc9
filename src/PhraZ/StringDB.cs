/*
 * Maps string keys to string values stored in a B-tree file, using one encoding for both.
 */
using System;
using System.Text;

namespace PhraZ {
    public class StringDB {
        public StringDB(String fn) {
            file = new BtFile(fn);
            // Uses code page 0 by default until the Encoding property is set.
            enc = Encoding.GetEncoding(0);
        }

        public int CacheSize {
            get {return file.CacheSize;} set {file.CacheSize = value;}
        }

        
        public Encoding Encoding {
            get {return enc;}
            set {enc = value;}
        }

        /// <summary>
        /// Encodes the key with the current encoding and descends from root page 1 to a leaf. It
        /// returns null when the leaf has no exact byte match, so changing Encoding changes which
        /// stored keys match.
        /// </summary>
        public String GetValue(String key) {
            int pageno = 1;
            byte[] kb = enc.GetBytes(key);
            while (true) {
                BtPage pg = file.GetPage(pageno);
                if (!pg.IsLeaf()) {
                    pageno = pg.SearchInternal(kb);
                } else {
                    return pg.GetStringValue(kb, enc);
                }
            }
        }

        BtFile file;
        Encoding enc;
    }

}
