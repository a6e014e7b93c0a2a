/*
 * Holds one segment between two points.
 */
using Tao.OpenGl;

namespace MyGeometry
{
    public class Line
    {
        public Vector3d[] vertices = new Vector3d[2];
        public Line(Vector3d pnt1, Vector3d pnt2)
        {
            vertices[0] = pnt1;
            vertices[1] = pnt2;
        }
    }
}
