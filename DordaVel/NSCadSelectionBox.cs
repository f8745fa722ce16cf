using Newtonsoft.Json;
using NSGeo.Geometry;
using System;

namespace DordaVel
{
    /// <summary>
    /// Creates a NSCadSelectionBox object with the given inputs and fields.
    /// </summary>
    [Serializable]
    [JsonObject]
    public class NSCadSelectionBox
    {
        public NSCadSelectionBox()
        {
            // The array always has three slots: minimum corner, maximum corner, then reference
            // origin.
            SelectionBoxCorners = new Point3d[3];
        }

        /// <summary>
        /// 获取需要的SelectionBox的底面矩形的对角线上的两点
        /// </summary>
        /// <returns></returns>
        public Point3d[] GetSelectionBox()
        {
            // Returns the live array. Index 2 is the reference origin, not a corner.
            return SelectionBoxCorners;
        }

        /// <summary>
        /// 选择框
        /// </summary>
        /// <param name="minPoint">选择框最小的点</param>
        /// <param name="maxPoint">选择框最大的点</param>
        /// <param name="refOrigin">参照原点</param>
        public void SetSelectionBox(Point3d minPoint, Point3d maxPoint, Point3d refOrigin)
        {
            // The points are stored as given. The caller must pass min and max in the right order.
            SelectionBoxCorners[0] = minPoint;
            SelectionBoxCorners[1] = maxPoint;
            SelectionBoxCorners[2] = refOrigin;
        }


        [JsonProperty("SelectionBoxCorners")]
        Point3d[] SelectionBoxCorners;
    }
}
