using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using EasyPainter.Imaging.Silverlight;

public sealed partial class SaveContext
{
    /// <summary>
    /// Writes a PDF file of one page, size.GetFirst() x size.GetSecond() points (612 x 792 is US
    /// Letter), covered by the current cloud drawn at that size in pixels: the catalog, page tree
    /// and page objects, the image and the page's content, then the cross-reference table and the
    /// trailer. Lines end in "\n", not in the writer's NewLine.
    /// </summary>
    public void WritePdf(StreamWriter writer, Pair2<int, int> size)
    {
        SaveNode catalog = new SaveNode(1), pages = new SaveNode(2), page = new SaveNode(3), image = new SaveNode(4), content = new SaveNode(5);
        byte[] rgb = new RasterImage(size.GetFirst(), size.GetSecond(), 3, new Placement { Item = WordItem.Baseline, IsSelected = true }, CloudWorkspace.AppState.RenderPixels(size.GetFirst(), size.GetSecond(), true).Items).Samples;
        MemoryStream packed = new MemoryStream();
        using (ZLibStream zlib = new ZLibStream(packed, CompressionLevel.Optimal))
            zlib.Write(rgb, 0, rgb.Length);
        image.Payload = packed.ToArray();
        image.IsCompressed = true;
        image.Properties.Set("Type", "/XObject");
        image.Properties.Set("Subtype", "/Image");
        image.Properties.Set("Width", size.GetFirst());
        image.Properties.Set("Height", size.GetSecond());
        image.Properties.Set("ColorSpace", "/DeviceRGB");
        image.Properties.Set("BitsPerComponent", 8);
        content.Payload = Encoding.ASCII.GetBytes("q " + size.GetFirst() + " 0 0 " + size.GetSecond() + " 0 0 cm /Im0 Do Q");
        PropertyBag resources = new PropertyBag(), images = new PropertyBag();
        images.Set("Im0", image);
        resources.Set("XObject", images);
        catalog.Properties.Set("Type", "/Catalog");
        catalog.Properties.Set("Pages", pages);
        pages.Properties.Set("Type", "/Pages");
        pages.Properties.Set("Kids", "[" + page.Id + " 0 R]");
        pages.Properties.Set("Count", 1);
        page.Properties.Set("Type", "/Page");
        page.Properties.Set("Parent", pages);
        page.Properties.Set("MediaBox", "[0 0 " + size.GetFirst() + " " + size.GetSecond() + "]");
        page.Properties.Set("Resources", resources);
        page.Properties.Set("Contents", content);
        SaveNode[] nodes = { catalog, pages, page, image, content };
        writer.Flush();
        long start = writer.BaseStream.Position;
        writer.Write("%PDF-1.4\n");
        long[] offsets = new long[nodes.Length];
        for (int i = 0; i < nodes.Length; i++)
        {
            writer.Flush();
            offsets[i] = writer.BaseStream.Position - start;
            nodes[i].Save(null, writer);
        }
        writer.Flush();
        long xref = writer.BaseStream.Position - start;
        writer.Write("xref\n0 " + (nodes.Length + 1) + "\n0000000000 65535 f \n");
        foreach (long offset in offsets)
            writer.Write(offset.ToString("D10") + " 00000 n \n");
        writer.Write("trailer\n<< /Size " + (nodes.Length + 1) + " /Root " + catalog.Id + " 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
        writer.Flush();
    }

    internal sealed partial class SaveNode
    {
        /// <summary>
        /// With a name, writes the entry "/name id 0 R" that refers to this node; with none, the
        /// node itself as object id: its properties and, when it has a payload, the payload as
        /// the object's stream (marked FlateDecode when IsCompressed).
        /// </summary>
        public void Save(string name, StreamWriter writer)
        {
            if (name != null)
            {
                writer.Write("/" + name + " " + Id + " 0 R");
                return;
            }
            writer.Write(Id + " 0 obj\n");
            if (Payload != null)
            {
                Properties.Set("Length", Payload.Length);
                if (IsCompressed)
                    Properties.Set("Filter", "/FlateDecode");
            }
            Properties.Save(null, writer);
            if (Payload != null)
            {
                writer.Write("\nstream\n");
                writer.Flush();
                writer.BaseStream.Write(Payload, 0, Payload.Length);
                writer.Write("\nendstream");
            }
            writer.Write("\nendobj\n");
        }
    }

    internal sealed partial class PropertyBag
    {
        public void Set(string key, object value)
        {
            _values[key] = value;
        }

        /// <summary>
        /// Writes the bag as a dictionary, after "/name " when a name is given. A value that is
        /// IPersistable writes its own entry; others are written as invariant text, so a string
        /// value is written as the PDF token it holds.
        /// </summary>
        public void Save(string name, StreamWriter writer)
        {
            if (name != null)
                writer.Write("/" + name + " ");
            writer.Write("<<");
            foreach (KeyValuePair<string, object> entry in _values)
            {
                writer.Write(" ");
                IPersistable value = entry.Value as IPersistable;
                if (value != null)
                    value.Save(entry.Key, writer);
                else
                    writer.Write("/" + entry.Key + " " + Convert.ToString(entry.Value, CultureInfo.InvariantCulture));
            }
            writer.Write(" >>");
        }
    }
}
