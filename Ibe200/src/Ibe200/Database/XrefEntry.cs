using Core;

namespace Ibe200.Database
{
    /// <summary>
    /// This is an entry of the cross-reference table
    /// </summary>
    class XrefEntry
    {
        /// <summary>
        /// This is a free entry (Position contains the next free object in the free list)
        /// </summary>
        public const int Free = 0;
        /// <summary>
        /// This is a normal entry - Position has the offset
        /// </summary>
        public const int Normal = (Free + 1);
        /// <summary>
        /// This is a compressed entry - need to read the actual object from a packed stream
        /// </summary>
        public const int Compressed = (Normal + 1);

        /// <summary>
        /// This is the object number of the entry.
        /// </summary>
        public int ObjectNumber;

        /// <summary>
        /// Most type entries use this - for free entries this is the object number of
        /// the next entry in the free list.
        /// </summary>
        public long Position;

        /// <summary>
        /// This is the generation of the object entry.
        /// </summary>
        public int Generation = 65535;

        /// <summary>
        /// This is the type of entry. One of <see cref="Free"/>, <see cref="Normal"/> or <see cref="Compressed"/>.
        /// </summary>
        public int EntryType = Normal;

        /// <summary>
        /// Constructor to create a new object
        /// </summary>
        /// <param name="objectNumber">The object number of the entry</param>
        /// <param name="offset">If the type is <see cref="Normal"/> this is the offset of the object in the file</param>
        /// <param name="generation">If the type is <see cref="Normal"/> this is the generation of the object in the file</param>
        /// <param name="xType">The type - one of <see cref="Free"/>, <see cref="Normal"/> or <see cref="Compressed"/></param>
        public XrefEntry(int objectNumber, long offset, int generation, int xType)
        {
            // The stored values are not checked, so an xType outside the three constants is kept
            // as given.
            ObjectNumber = objectNumber;
            Position = offset;
            Generation = generation;
            EntryType = xType;
        }

        /// <summary>
        /// Tells if the object is on the free list or not
        /// </summary>
        /// <returns><c>true</c> If the object is on the free list</returns>
        public bool IsFree()
        {
            return (EntryType == Free);
        }

        /// <summary>
        /// Tells if the object is compressed or not
        /// </summary>
        /// <returns><c>true</c> If the object is compressed</returns>
        public bool IsCompressed()
        {
            return (EntryType == Compressed);
        }

        /// <summary>
        /// Converts the xref entry to a stream output string.
        /// </summary>
        /// <returns>The line in the format nnnnnnnnnn ggggg x
        /// (where x is f for a free entry and n otherwise).</returns>
        public string ToXrefLine()
        {
            // Each line is exactly 20 bytes: 10 padded position digits, a space, 5 padded
            // generation digits, a space, the f or n flag, and CRLF. For example Position 17 and
            // Generation 0 give "0000000017 00000 n\r\n". A compressed entry is written with n.
            return PdfConvert.PadLong(Position, 10) + " " + PdfConvert.PadLong(Generation, 5) + " " + (IsFree() ? "f" : "n") + "\r\n";
        }

        /// <summary>
        /// Converts the xref entry to bytes in the formatting of the
        /// XRefStm PDF object - handles partial elements. If one of the specified widths are 0
        /// then this just adds whatever can be added.
        /// </summary>
        /// <param name="type_width">The width that the type of an object has</param>
        /// <param name="offset_width">The width that the offset of an object has</param>
        /// <param name="generation_width">The width that the generation of an object has</param>
        /// <returns>The encoded entry</returns>
        public byte[] Encode(int type_width, int offset_width, int generation_width)
        {
            ByteBuffer buffer = new ByteBuffer();

            if (type_width > 0)
            {
                // The fields go out in the order type, offset, generation, matching the column
                // order of a cross-reference stream row. A zero width leaves that column out of
                // the row.
                buffer._NO(StringUtil._uje(EntryType, type_width));
            }

            if (offset_width > 0)
            {
                // For a compressed entry this column holds the object stream number, not a file
                // offset.
                buffer._NO(StringUtil._uje(Position, offset_width));
            }

            if (generation_width > 0)
            {
                // For a compressed entry this column holds the index within the object stream, not
                // a generation.
                buffer._NO(StringUtil._uje(Generation, generation_width));
            }

            return buffer._B6C();

        }

        /// <summary>
        /// The output depends on the entry type, because Position and Generation mean different
        /// things for each type. Free entries show them as next and generation, compressed entries
        /// as objectStream and index, and normal entries as offset and generation.
        /// </summary>
        public override string ToString()
        {
            TextBuilder builder = new TextBuilder();
            builder._hOb("{\"objectNumber\": ")._UpD(ObjectNumber);
            if (IsFree())
            {
                builder._hOb(", \"xType\": ")._hOb("\"FREE\"");
                builder._hOb(", \"next\": ")._UpD(Position);
                builder._hOb(", \"generation\": ")._UpD(Generation);
            }
            else if (IsCompressed())
            {
                builder._hOb(", \"xType\": ")._hOb("\"COMPRESSED\"");
                builder._hOb(", \"objectStream\": ")._UpD(Position);
                builder._hOb(", \"index\": ")._UpD(Generation);
            }
            else
            {
                builder._hOb(", \"xType\": ")._hOb("\"NORMAL\"");
                builder._hOb(", \"offset\": ")._UpD(Position);
                builder._hOb(", \"generation\": ")._UpD(Generation);
            }
            builder._hOb("}");

            return builder._ISB();
        }
    }
}
