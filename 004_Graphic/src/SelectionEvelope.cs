/*
 * Holds a rectangular extent as two x and two y coordinates; no ordering is enforced.
 */
namespace Graphic
{
    /// <summary>
    /// 空间范围类
    /// </summary>
    public struct SelectionEvelope
    {
        public double x1;
        public double x2;
        public double y1;
        public double y2;
    }
}
