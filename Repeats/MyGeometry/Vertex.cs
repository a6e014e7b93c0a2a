/*
 * Wraps one 3D coordinate in an object, so lists and planes can share a point and see in-place
 * changes to it.
 */
namespace MyGeometry
{
    /// <summary>
    /// 几何点
    /// </summary>
    public class Vertex
    {
        //顶点坐标
        public Vector3d Coord;
        public Vertex(Vector3d pnt)
        {
            Coord = pnt;
        }
        public Vertex(double[] pnt)
        {
            Coord.x = pnt[0];
            Coord.y = pnt[1];
            Coord.z = pnt[2];
        }
        public Vertex(Vertex pnt)
        {
            Coord = pnt.Coord;
        }
        public Vertex(double v1, double v2, double v3)
        {
            Coord.x = v1;
            Coord.y = v2;
            Coord.z = v3;
        }
    }
}
