using NSGeo.Geometry;
using System;
using System.Collections.Generic;


namespace DordaVel.Revit
{
    /// <summary>
    /// Revit元素基类
    /// </summary>
    public class RevitElementBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="uniqueId"></param>
        public RevitElementBase(string uniqueId)
        {
            // UniqueId is the only value set at construction. All numeric ids default to 0.
            UniqueId = uniqueId;
        }
        /// <summary>
        /// 所属部件实例Id
        /// </summary>
        public int AssemblyInstanceId { get; internal set; }
        /// <summary>
        /// 包围盒
        /// </summary>
        public BoundingBox BoundingBox { get; internal set; }
        /// <summary>
        /// 类别
        /// </summary>
        public NSRvtCategory Category { get; internal set; }
        /// <summary>
        /// 几何
        /// </summary>
        public RevitGeometryBase Geometry { get; internal set; }
        /// <summary>
        /// 所属组Id
        /// </summary>
        public int GroupId { get; set; }
        /// <summary>
        /// Element Id.
        /// </summary>
        public int ElementId { get; set; }
        /// <summary>
        /// 标高Id
        /// </summary>
        public int LevelId { get; internal set; }
        /// <summary>
        /// 定位
        /// </summary>
        public RevitGeometryBase Location { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 参数
        /// </summary>
        public List<NSRvtParameter> Parameters { get; set; }
        /// <summary>
        /// 是否锁定
        /// </summary>
        public bool Pinned { get; set; }
        /// <summary>
        /// Unique Id.
        /// </summary>
        public string UniqueId { get; set; }
        /// <summary>
        /// 是否为视图专有
        /// </summary>
        public bool ViewSpecific { get; set; }
    }

    /// <summary>
    /// Creates an NSRvtFamily object with the given inputs and fields.
    /// </summary>
    public class NSRvtFamily : RevitElementBase
    {
        /// <summary>
        /// constractor 
        /// </summary>
        /// <param name="uniqueId"></param>
        public NSRvtFamily(string uniqueId) : base(uniqueId)
        {
        }


        /// <summary>
        /// NSRvtFamily Category.
        /// </summary>
        public NSRvtCategory FamilyCategory { get; set; }
        /// <summary>
        /// Family category id.
        /// </summary>
        public int FamilyCategoryId { get; set; }
        /// <summary>
        /// These structural fields have no defaults beyond the type defaults.
        /// </summary>
        public string StructuralCodeName { get; set; }
        public string StructuralFamilyNameKey { get; set; }
        public DordaVel.Revit.Enums.StructuralMaterialType StructuralMaterialType { get; set; }
        public DordaVel.Revit.Enums.StructuralSectionShape StructuralSectionShape { get; set; }
    }
    /// <summary>
    /// Creates an NSRvtInstance object with the given inputs and fields.
    /// </summary>
    public class NSRvtInstance : RevitElementBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="uniqueId"></param>
        public NSRvtInstance(string uniqueId) : base(uniqueId)
        {
        }
    }
    /// <summary>
    /// Creates an NSRvtFamilyInstance object with the given inputs and fields.
    /// </summary>
    public class NSRvtFamilyInstance : NSRvtInstance
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="uniqueId"></param>
        public NSRvtFamilyInstance(string uniqueId) : base(uniqueId)
        {
        }
    }

    /// <summary>
    /// Creates an NSRvtType object with the given inputs and fields.
    /// </summary>
    public class NSRvtType
    {
        /// <summary>
        /// 类型
        /// </summary>
        internal Dictionary<System.Guid, object> typeParameters;
        /// <summary>
        /// NSRvtFamily where NSRvtType belongs to.
        /// </summary>
        public NSRvtFamily Family { get; private set; }
        /// <summary>
        /// NSRvtType unique Id.
        /// </summary>
        public Guid UniqueId { get; private set; }
        /// <summary>
        /// Constractor.
        /// </summary>
        /// <param name="nSRvtFamily">type corrsponding NSRvtFamily</param>
        /// <param name="paraDic"></param>
        /// <param name="uniqueId">type Unique Id,this parameter can be empty</param>
        public NSRvtType(NSRvtFamily nSRvtFamily, Dictionary<NSRvtParameter, object> paraDic, Guid uniqueId = new Guid())
        {
            // Passing Guid.Empty, the default, makes the type generate a fresh id. The generated
            // id then differs on every construction.
            UniqueId = uniqueId == Guid.Empty ? Guid.NewGuid() : uniqueId;
            Family = nSRvtFamily;
            typeParameters = new Dictionary<Guid, object>();
            // Parameters are keyed by their UniqueId only. Two parameters sharing a Guid make Add
            // throw ArgumentException. A null paraDic throws.
            foreach (var item in paraDic)
            {
                typeParameters.Add(item.Key.UniqueId, item.Value);
            }
        }
        /// <summary>
        /// 设置type参数值
        /// </summary>
        /// <param name="para">待设置参数</param>
        /// <param name="paraValue">type参数值</param>
        public bool SetTypeParameter(NSRvtParameter para, object paraValue)
        {
            // Only parameters given at construction can be set. An unknown Guid returns false and
            // is not added.
            if (!typeParameters.ContainsKey(para.UniqueId))
                return false;
            else
            {
                typeParameters[para.UniqueId] = paraValue;
                return true;
            }
        }
        /// <summary>
        /// 获取type参数值
        /// </summary>
        /// <param name="para">待获取参数</param>
        /// <param name="paraValue">type参数值</param>
        public bool GetTypeParameter(NSRvtParameter para, out object paraValue)
        {
            // Lookup is by the parameter's Guid alone, and its other fields are ignored.
            return typeParameters.TryGetValue(para.UniqueId, out paraValue);
        }
    }
}
