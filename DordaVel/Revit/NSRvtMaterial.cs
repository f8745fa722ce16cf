using System.Drawing;


namespace DordaVel.Revit
{
    /// <summary>
    /// Creates a material object from specified parameters.
    /// </summary>
    public class NSRvtMaterial : RevitElementBase
    {
        /// <summary>
        /// Inherits the element base fields. The int ids default to 0 and the colors to
        /// Color.Empty.
        /// </summary>
        public NSRvtMaterial(string uniqueId) : base(uniqueId)
        {
        }
        /// <summary>
        /// 渲染外观
        /// </summary>
        public int AppearanceAssetId { get; set; }
        /// <summary>
        /// 颜色
        /// </summary>
        public Color Color { get; set; }
        /// <summary>
        /// 截面填充色
        /// </summary>
        public Color CutPatternColor { get; set; }
        /// <summary>
        /// 截面填充样式
        /// </summary>
        public int CuPatternId { get; set; }
        /// <summary>
        /// 材质类型
        /// </summary>
        public string MaterialCategory { get; set; }
        /// <summary>
        /// 材质类型
        /// </summary>
        public string MaterialClass { get; set; }
        /// <summary>
        /// 光泽度
        /// </summary>
        public int Shinness { get; set; }
        /// <summary>
        /// 光滑度
        /// </summary>
        public int Smoothness { get; set; }
        /// <summary>
        /// 结构属性
        /// </summary>
        public int StructualAssetId { get; set; }
        /// <summary>
        /// 表面填充色
        /// </summary>
        public Color SurfacePatternColor { get; set; }
        /// <summary>
        /// 热属性
        /// </summary>
        public int ThermalAssetId { get; set; }
        /// <summary>
        /// 透明度，1-100
        /// </summary>
        public int Transparency { get; set; }
        /// <summary>
        /// 渲染和着色
        /// </summary>
        public bool UseRenderAppearenceForShading { get; set; }
    }
}
