namespace GalvoMex
{
    /// <summary>
    /// Encodings that can be written into the XML declaration of a document (see XmlOperations.SetEncoding).
    /// </summary>
    public enum XmlEncodingType
    {
        UTF_8,
        UTF_16,
        ISO_10646_UCS_2,
        ISO_10646_UCS_4,
        ISO_8859_1,
        ISO_8859_2,
        ISO_8859_3,
        ISO_8859_4,
        ISO_8859_5,
        ISO_8859_6,
        ISO_8859_7,
        ISO_8859_8,
        ISO_8859_9,
        ISO_2022_JP,
        Shift_JIS,
        EUC_JP
    }
}
