/*
 * Stores a closed polygon: a copy of the given vertices plus one edge per vertex.
 */
using System.Collections.Generic;

namespace MyGeometry
{
    public class Polygon
    {
        public List<Vertex> vertices = new List<Vertex>();
        public List<Line> lines = new List<Line>();

        public Polygon(List<Vertex> pnts)
        {
            for (int i = 0; i < pnts.Count; i++)
                vertices.Add(new Vertex(pnts[i]));
            // The modulo closes the loop by joining the last vertex back to the first.
            for (int i = 0; i < pnts.Count; i++)
                lines.Add(new Line(vertices[i].Coord, vertices[(i + 1) % vertices.Count].Coord));
        }
    }
}
