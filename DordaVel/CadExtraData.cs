/*
 * Declares two enums, one for CAD extra data kinds and one for text attachment positions, and maps
 * each extra data kind to an English property name.
 */
namespace DordaVel
{
    /// <summary>
    /// CAD图形类型
    /// </summary>
    public enum CadExtraDataType
    {
        图层 = 0, 
        颜色,
        线型,
        线宽,
    }

    /// <summary>
    /// CAD文字对齐方式
    /// </summary>
    public enum CadTextAttachmentType
    {
        /// <summary>
        /// Values run from 0 to 8 in declaration order, so reordering the members changes the
        /// stored numbers.
        /// </summary>
        左上角 = 0,
        上中心,
        右上角,
        左中心,
        中心对齐,
        右中心,
        左下角,
        下中心,
        右下角,
    }

    public static class CadExtraData
    {
        /// <summary>
        /// 根据枚举类型字符串返回英文名称
        /// </summary>
        /// <returns></returns>
        public static string GetEnumTypeEngName(CadExtraDataType cadExtraDataType)
        {
            switch (cadExtraDataType)
            {
                case CadExtraDataType.图层:
                    return "Layer";
                case CadExtraDataType.颜色:
                    return "ColorIndex";
                case CadExtraDataType.线型:
                    return "LineType";
                case CadExtraDataType.线宽:
                    return "LineWeight";
                default:
                    break;
            }
            // Any value outside the four members, such as a cast of 7, ends here and returns null.
            return null;
        }
    }
}
