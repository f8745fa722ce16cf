using DordaVel.Revit.Enums;
using System;

namespace DordaVel.Revit
{
    /// <summary>
    /// Creates an NSRvtParameter object with the given inputs and fields.
    /// </summary>
    public class NSRvtParameter
    {
        /// <summary>
        /// 参数定义
        /// </summary>
        public ParameterDefination Defination;
        /// <summary>
        /// 参数存储类型
        /// </summary>
        public Type StorageType;
        public int ElementId;
        public Guid UniqueId;

        /// <summary>
        /// 是否为相等参数
        /// </summary>
        /// <param name="other">与动态添加的参数相同的另一个参数</param>
        /// <returns></returns>
        public bool Equals(NSRvtParameter other)
        {
            // Definitions are compared by reference. The other parameter must not be null, or this
            // throws.
            return this.UniqueId == other.UniqueId &&
                this.Defination == other.Defination &&
                this.ElementId == other.ElementId &&
                this.StorageType == other.StorageType;
        }

        public override bool Equals(object obj)
        {
            return obj is NSRvtParameter && Equals((NSRvtParameter)obj);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-by-31 chain wrap on overflow instead of throwing. The
            // same four fields are used as in Equals, so equal parameters hash equally.
            unchecked
            {
                int hashCode = 17;

                hashCode = hashCode * 31 + UniqueId.GetHashCode();
                hashCode = hashCode * 31 + ((Defination != null) ? Defination.GetHashCode() : 0);
                hashCode = hashCode * 31 + ElementId.GetHashCode();
                hashCode = hashCode * 31 + ((StorageType != null) ? StorageType.GetHashCode() : 0);

                return hashCode;
            }
        }
    }
    /// <summary>
    /// NSRvt参数定义基类
    /// </summary>
    public abstract class ParameterDefination
    {
        /// <summary>
        /// 参数属性对话框的某一项的标题文字
        /// </summary>
        public string Name;
        /// <summary>
        /// 参数组
        ///0-可注释
        ///1-即日期或说明
        ///2-构造
        ///3-约束
        ///4-图形
        ///5-数据
        ///6-分析属性
        ///7-结构
        ///8-材质和装饰
        ///9-机械电气的组合附加属性
        ///10-构建图纸
        ///11-Green Building Properties
        ///12-标识数据
        ///13-相机
        ///14-公共
        ///15-轮廓
        ///16-结果
        ///17-计算值
        ///18-规则
        ///19-不适用
        /// </summary>
        public int ParameterGroup;
        /// <summary>
        /// 参数类型
        /// </summary>
        public ParameterType ParameterType;
        /// <summary>
        /// 单位类型
        /// </summary>
        public UnitType UnitType;
    }
}
