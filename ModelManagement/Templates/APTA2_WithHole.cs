/*
 * The nested list lets one input carry an outer boundary and any number of holes.
 */
using GeoAPI.Geometries;
using System.Collections.Generic;

namespace ModelManagement.Templates
{
    /// <summary>
    /// 无结构网格程序的输入数据（APTA2.DAT），一个边界一个点集，第一个是外边界
    /// </summary>
    public class APTA2_WithHole
    {
        public List<List<Coordinate>> Points { get; set; }
    }
}
