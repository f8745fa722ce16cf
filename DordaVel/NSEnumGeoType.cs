namespace DordaVel
{
    /// <summary>
    /// GeoType codes of the plain CAD geometry that NSObj_To_Proto sends and AnalysisStringBuf
    /// reads; AnalysisStringBuf makes multiline text of MTEXT.
    /// </summary>
    public enum NSEnumCadGeoType
    {
        CADPOINT = 0,
        SINGLE_LINE = 1,
        CIRCLE = 2,
        ARC_LINE = 3,
        PLINE = 4,
        TEXT = 5,
        MTEXT = 6,
    }

    /// <summary>
    /// GeoType codes of the building objects, sent as a byte; apart from the other GeoType codes.
    /// </summary>
    public enum HeaderTag : byte
    {
        HEADER_TZWALL = 101,
        HEADER_TZROOM = 102,
        HEADER_TZDOOR = 103,
        HEADER_TZWINDOW = 104,
    }

    /// <summary>
    /// The building objects as TZCadToNSGeo reads them: the codes of HeaderTag.
    /// </summary>
    public enum NSEnumTZGeoType
    {
        WALL = HeaderTag.HEADER_TZWALL,
        ROOM = HeaderTag.HEADER_TZROOM,
        DOOR = HeaderTag.HEADER_TZDOOR,
        WINDOW = HeaderTag.HEADER_TZWINDOW,
    }
}
