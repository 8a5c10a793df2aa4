// Stand-in for the map editor's Halo2 library, which the host program hands to its plug-ins and
// which is not part of this project. It holds only what HEPlugin calls, read from the map file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Halo2
{
    public class MapIndexItem
    {
        public string tagclass;
        public string filename;
        public uint Ident;
        public uint metaoffset;
        public uint metasize;
        // Each reference found in the meta as "offset:path.class", and its type: "Dependency"
        // where the class stands before the ident, else "Ident".
        public List<string> dependencies;
        public List<string> depType;
    }

    public class MapHeader
    {
        public int fileCount;
    }

    public class MapIndex
    {
        public MapIndexItem[] items;
    }

    public class Map
    {
        public static string[][] tags;

        public MapHeader Header = new MapHeader();
        public MapIndex Index = new MapIndex();
        public uint SecondaryMagic;
        public FileStream stream;

        // The index is always read and only the second flag, the reference search, is looked at;
        // the other flags ask for work that the plug-in does not use.
        public void Open(string filename, bool readIndex, bool findReferences, bool flag3, bool flag4, bool flag5)
        {
            stream = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite);
            byte[] data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);

            int indexOffset = BitConverter.ToInt32(data, 0x10);
            int indexSize = BitConverter.ToInt32(data, 0x14);
            Header.fileCount = BitConverter.ToInt32(data, 0x2C4);
            int fileTableOffset = BitConverter.ToInt32(data, 0x2C8);
            int fileIndexOffset = BitConverter.ToInt32(data, 0x2D0);
            int typeCount = BitConverter.ToInt32(data, indexOffset + 4);
            int tagCount = BitConverter.ToInt32(data, indexOffset + 24);

            tags = new string[typeCount][];
            for (int i = 0; i < typeCount; i++)
            {
                int at = indexOffset + 32 + 12 * i;
                tags[i] = new string[] { ClassAt(data, at), ClassAt(data, at + 4), ClassAt(data, at + 8) };
            }

            Index.items = new MapIndexItem[tagCount];
            Dictionary<uint, MapIndexItem> byIdent = new Dictionary<uint, MapIndexItem>();
            for (int i = 0; i < tagCount; i++)
            {
                int at = indexOffset + 32 + 12 * typeCount + 16 * i;
                MapIndexItem item = new MapIndexItem();
                item.tagclass = ClassAt(data, at);
                item.Ident = BitConverter.ToUInt32(data, at + 4);
                item.metaoffset = BitConverter.ToUInt32(data, at + 8);
                item.metasize = BitConverter.ToUInt32(data, at + 12);
                int name = fileTableOffset + BitConverter.ToInt32(data, fileIndexOffset + 4 * i);
                item.filename = Encoding.ASCII.GetString(data, name, Array.IndexOf(data, (byte)0, name) - name);
                Index.items[i] = item;
                byIdent[item.Ident] = item;
            }
            SecondaryMagic = Index.items[0].metaoffset - (uint)(indexOffset + indexSize);

            if (!findReferences) return;
            foreach (MapIndexItem item in Index.items)
            {
                item.dependencies = new List<string>();
                item.depType = new List<string>();
                int meta = (int)(item.metaoffset - SecondaryMagic);
                for (int p = 0; p + 4 <= item.metasize; p += 4)
                {
                    MapIndexItem target;
                    if (!byIdent.TryGetValue(BitConverter.ToUInt32(data, meta + p), out target)) continue;
                    item.dependencies.Add(p + ":" + target.filename + "." + target.tagclass);
                    item.depType.Add(p >= 4 && ClassAt(data, meta + p - 4) == target.tagclass ? "Dependency" : "Ident");
                }
            }
        }

        public void Close()
        {
            stream.Close();
        }

        public MapIndexItem GetTagByNameTag(string path, string tagClass)
        {
            foreach (MapIndexItem item in Index.items)
            {
                if (item.filename == path && item.tagclass == tagClass) return item;
            }
            MapIndexItem none = new MapIndexItem();
            none.Ident = uint.MaxValue;
            return none;
        }

        // A class is stored as an int32, so its four characters stand reversed in the file.
        private static string ClassAt(byte[] data, int offset)
        {
            return new string(new char[] { (char)data[offset + 3], (char)data[offset + 2], (char)data[offset + 1], (char)data[offset] });
        }
    }
}
