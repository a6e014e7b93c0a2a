using System;
using System.Collections.Generic;
using System.Linq;

namespace MyGeometry
{
    //! This is a Cuboid node object
    /*! Represents a Cuboid, wall or door represented in this project. It is represented by two endpoints, their current position, and thickness, height and elevation.
    */
    public class Cuboid
    {
        public Vector3d direction;
        public Vector3d normal;
        public double thickness;
        public double width;
        public double height;
        public double elevation;
        public int label;
        public int index;
        public int kind;
        public double leftThick;
        public double rightThick;
        public List<Vertex> vertices = new List<Vertex>();
        public List<Vertex> currVertices = new List<Vertex>();
        public List<Vertex> planeVertices = new List<Vertex>();
        public List<Plane> planes = new List<Plane>();
        public List<Vertex> endPoints = new List<Vertex>();
        public int wallIndex = -1;
        public int doorIndex = -1;

        //! Default constructor
        public Cuboid()
        {
        }

        //! Copy constructor
        public Cuboid(Cuboid cub)
        {
            for (int i = 0; i < cub.vertices.Count; i++)
                vertices.Add(new Vertex(cub.vertices[i]));
            for (int i = 0; i < cub.currVertices.Count; i++)
                currVertices.Add(new Vertex(cub.currVertices[i]));
            for (int i = 0; i < cub.planeVertices.Count; i++)
                planeVertices.Add(new Vertex(cub.planeVertices[i]));
            endPoints.Add(new Vertex(cub.endPoints[0]));
            endPoints.Add(new Vertex(cub.endPoints[1]));
            direction = new Vector3d(cub.direction);
            normal = new Vector3d(cub.normal);
            thickness = cub.thickness;
            width = cub.width;
            height = cub.height;
            elevation = cub.elevation;
            label = cub.label;
            index = cub.index;
            wallIndex = cub.wallIndex;
            doorIndex = cub.doorIndex;
            kind = cub.kind;
            leftThick = cub.leftThick;
            rightThick = cub.rightThick;
            InitializePlanes();
        }

        //! General constructor
        /*! The main Cuboid constructor.
        It is represented by two endpoints and then the four upper planes (vertices - from 0 to 3) followed by four lower planes (vertices - from 4 to 7).
        We also have the list of the current positions as well as the original positions. The original positions are denoted as planeVertices and current ones are currVertices.
        Depending on which mode it is sitting on, planeVertices has the original position when planeVertices has the current position. If the layout optimization is run, then planeVertices has the current position.\n
        Due to its major use, we keep the planes in a vector, using Plane class.
        We distinguish the wall and the door by using the variable lable, and we also keep the index of the Cuboid in the vector for walls or the door.
        We also save the thickness, height and elevation of a Cuboid.
        \param label Indicates the type of a Cuboid: null 0, wall 1, and door 2
        \param index The index of a Cuboid node
        \param pnt1 The first endpoint (the lower plane) of a Cuboid
        \param pnt2 The second endpoint (the lower plane) of a Cuboid
        \param vertices The vector of the original vertices
        \param thickness The thickness of a Cuboid
        \param height The height of a Cuboid
        \param elevation The elevation of a Cuboid
        \param direction The direction of a Cuboid
        \param normal The normal of a Cuboid
        \param mat The matrix A in the method paper
        */
        public Cuboid(int label, int index, Vertex pnt1, Vertex pnt2, List<Vertex> vertices, double thickness, double height, double elevation, Vector3d direction, Vector3d normal, Matrix4d mat)
        {
            endPoints.Add(pnt1);
            endPoints.Add(pnt2);
            this.thickness = thickness;
            leftThick = thickness;
            rightThick = thickness;
            this.height = height;
            this.elevation = elevation;
            this.label = label;
            // Width is the planar distance between the two endpoints. For example, (0,0,0) to
            // (3,4,0) gives 5.
            width = (endPoints[1].Coord - endPoints[0].Coord).Length();
            if (label == 1)
                wallIndex = index;
            else if (label == 2)
                doorIndex = index;
            this.direction = direction;
            this.normal = normal;
            for (int i = 0; i < vertices.Count; i++)
            {
                this.vertices.Add(vertices[i]);
                // this.vertices holds the caller's Vertex objects, so this line also sets z on the
                // caller's list. planeVertices gets copies taken after z was set.
                this.vertices[i].Coord.z = elevation;
                planeVertices.Add(new Vertex(vertices[i]));
            }
            // SetUpperVertices appends one raised copy per existing vertex, so a ring of 4 base
            // corners becomes 8, with 4..7 directly above 0..3.
            SetUpperVertices();
            for (int i = 0; i < this.vertices.Count; i++)
            {
                
                Vector3d temp;
                // The matrix is applied with w = 1 so its translation takes effect. currVertices
                // holds the transformed positions, while vertices stays in untransformed
                // coordinates.
                temp = (mat * new Vector4d(this.vertices[i].Coord, 1)).ToVector3d();
                currVertices.Add(new Vertex(temp));
            }
            // Planes are built last because InitializePlanes indexes currVertices with the same
            // indices as vertices, so both lists must already be filled.
            InitializePlanes();
        }

        //2015/7/20
        //! UpdatePlaneVertices method
        /*! This is to update the planeVertices due to the modification of planes in one Cuboid or the wall adjecent to the Cuboid
        */
        public void UpdatePlaneVertices()
        {
            // The working vertices are rebuilt as copies, so later edits to them never move
            // planeVertices.
            vertices = new List<Vertex>();
            for (int i = 0; i < planeVertices.Count; i++)
                vertices.Add(new Vertex(planeVertices[i]));
            SetUpperVertices();
            // currVertices is copied without any matrix, so current and original positions match
            // until UpdateCurrVertices is called.
            currVertices = new List<Vertex>();
            for (int i = 0; i < vertices.Count; i++)
                currVertices.Add(new Vertex(vertices[i]));
            InitializePlanes();
        }

        //! Diffrent kind of constructor
        /*!
        This function is overloaded one with a constructor without vertices. It shows us how we used different kinds of constructors for parsing xml file for walls.
        \sa Cuboid(int label, int index, Vertex pnt1, Vertex pnt2, List<Vertex> vertices, double thickness, double height, double elevation, Vector3d direction, Vector3d normal, Matrix4d mat)
        */
        public Cuboid(int kind, int label, int index, Vertex pnt1, Vertex pnt2, double thickness, double height, double elevation, Vector3d direction, Vector3d normal, Matrix4d mat)
        {
            endPoints.Add(pnt1);
            endPoints.Add(pnt2);
            this.thickness = thickness;
            leftThick = thickness;
            rightThick = thickness;
            this.height = height;
            this.elevation = elevation;
            this.index = index;
            this.kind = kind;
            this.label = label;
            width = (endPoints[1].Coord-endPoints[0].Coord).Length();
            // An explicit direction takes priority. A null one falls back to the normalized
            // pnt1-to-pnt2 vector.
            if (!direction.IsNull())
                this.direction = direction.Normalize();
            else
                this.direction = (pnt2.Coord - pnt1.Coord).Normalize();
            this.normal = normal.Normalize();
            // Eight zero placeholders are created first, because SetBaseVertices writes indices
            // 0..3 in place and the door path writes 4..7 in place.
            for (int i = 0; i < 8; i++)
                vertices.Add(new Vertex(0, 0, 0));
            SetBaseVertices();
            if (label == 1)
                UpdateUpperVertices();
            else if (label == 2)
                SetUpperVerticesDoor();
            
            for (int i = 0; i < vertices.Count; i++)
            {
                Vector3d temp;
                temp = (mat * new Vector4d(vertices[i].Coord, 1)).ToVector3d();
                currVertices.Add(new Vertex(temp));
            }
            InitializePlanes();
            
        }
        //! Set the base vertices for each wall
        public void SetBaseVertices()
        {
            Vector3d temp;
            double[] x = new double[3];
            // The base rectangle sits half a thickness to each side of the endpoint line and
            // reaches past each end by half of leftThick or rightThick. For example, endpoints
            // (0,0) and (4,0) with normal (0,1) and all thicknesses 0.2 give corners (-0.1,-0.1),
            // (-0.1,0.1), (4.1,0.1), (4.1,-0.1). The 0-1-2-3 order runs around the rectangle, and
            // the side faces depend on that order.
            double rightCoeff = thickness / 2.0;
            double tempLeft = leftThick / 2.0;
            double tempRight = rightThick / 2.0;
            width = (endPoints[1].Coord - endPoints[0].Coord).Length();
            temp = endPoints[0].Coord - rightCoeff * normal;
            temp -= direction * tempLeft;
            vertices[0].Coord = temp;
            temp = endPoints[0].Coord + rightCoeff * normal;
            temp -= direction * tempLeft;
            vertices[1].Coord = temp;
            temp = endPoints[1].Coord + rightCoeff * normal;
            temp += direction * tempRight;
            vertices[2].Coord = temp;
            temp = endPoints[1].Coord - rightCoeff * normal;
            temp += direction * tempRight;
            vertices[3].Coord = temp;
        }
        //! Set the upper vertices of the upper plane
        public void SetUpperVertices()
        {
            int half = vertices.Count;

            for (int i = 0; i < half; i++)
            {
                vertices.Add(new Vertex(vertices[i].Coord.x, vertices[i].Coord.y, vertices[i].Coord.z + height));
            }
        }
        //! Set the vertices of the upper plane of the door
        public void SetUpperVerticesDoor()
        {
            for (int i = 0; i < 4; i++)
            {
                // Each upper corner takes the x and y of its base corner. The base z is forced to
                // elevation and the upper z to elevation + height.
                vertices[i + 4].Coord = vertices[i].Coord;
                vertices[i].Coord.z = elevation;
                vertices[i + 4].Coord.z = height + elevation;
            }
        }
        //! Update the upper vertices of the upper plane
        public void UpdateUpperVertices()
        {
            // This relies on the upper ring occupying the second half of the list in the same
            // order as the base ring.
            int half = vertices.Count / 2;

            for (int i = 0; i < half; i++)
            {
                vertices[i + half].Coord.x = vertices[i].Coord.x;
                vertices[i + half].Coord.y = vertices[i].Coord.y;
                vertices[i + half].Coord.z = vertices[i].Coord.z + height;
            }
        }
        //! Another SetBaseVertices method to update the base vertices
        public void UpdateVertices(int leftRight, int upDown)
        {
            double halfThick = thickness / 2.0;
            double tempLeft = leftThick / 2.0;
            double tempRight = rightThick / 2.0;
            // leftRight 0 edits the two corners at endPoints[0], and any other value edits the
            // corners at endPoints[1]. upDown flips the along-direction signs at either end.
            if (leftRight == 0)
            {
                if (upDown == 0)
                {
                    vertices[0].Coord = endPoints[0].Coord - halfThick * normal;
                    vertices[0].Coord += direction * tempLeft;

                    vertices[1].Coord = endPoints[0].Coord + halfThick * normal;
                    vertices[1].Coord -= direction * tempLeft;
                }
                else if (upDown == 1)
                {
                    vertices[0].Coord = endPoints[0].Coord - halfThick * normal;
                    vertices[0].Coord -= direction * tempLeft;

                    vertices[1].Coord = endPoints[0].Coord + halfThick * normal;
                    vertices[1].Coord += direction * tempLeft;
                }
            }
            else
            {
                if (upDown == 0)
                {
                    vertices[2].Coord = endPoints[1].Coord + halfThick * normal;
                    vertices[2].Coord += direction * tempRight;

                    vertices[3].Coord = endPoints[1].Coord - halfThick * normal;
                    vertices[3].Coord -= direction * tempRight;
                }
                else if (upDown == 1)
                {
                    vertices[2].Coord = endPoints[1].Coord + halfThick * normal;
                    vertices[2].Coord -= direction * tempRight;

                    vertices[3].Coord = endPoints[1].Coord - halfThick * normal;
                    vertices[3].Coord += direction * tempRight;
                }
            }
        }
        //! Initialize the planes for the vector "planes".
        /*! We save the planes in a vector in a form of list of coordinates in a clockwise or counter-clockwise manner.
        It has the original position (vertices) and current position (currVertices).
        */
        public void InitializePlanes()
        {
            List<Vertex> temp = new List<Vertex>();
            List<Vertex> temp2 = new List<Vertex>();
            int i;
            // half is the number of corners per ring. planes[0] is the base ring, planes[1] the
            // top ring, and planes[2..] are the half side quads.
            int half = vertices.Count / 2;
            
            planes = new List<Plane>();
            for (i = 0; i < half; i++)
            {
                temp.Add(vertices[i]);
                temp2.Add(currVertices[i]);
            }
            planes.Add(new Plane(temp, temp2));
            temp = new List<Vertex>();
            temp2 = new List<Vertex>();
            for (i = 0; i < half; i++)
            {
                temp.Add(vertices[i + half]);
                temp2.Add(currVertices[i + half]);
            }
            planes.Add(new Plane(temp, temp2));

            for (i = 0; i < half; i++)
            {
                int[] tempNum;
                // Side quad i joins base edge i to i+1 with the top edge above it, and the modulo
                // closes the ring. With half = 4 and i = 3, the quad is {3, 0, 4, 7}.
                tempNum = new int[] { i, (i + 1) % half, half + (i + 1) % half, half + i };
                temp = new List<Vertex>();
                temp2 = new List<Vertex>();
                for (int j = 0; j < 4; j++)
                {
                    temp.Add(vertices[tempNum[j]]);
                    temp2.Add(currVertices[tempNum[j]]);
                }
                planes.Add(new Plane(temp, temp2));
            }
        }
        //! Update the begin position after layout optimization applied and the height is modified.
        /*! We take the new height newHeight and the matrix to update the endpoints to certain absolute coordinates. Then, we update the upper pointsby using height, lower points by using elevation, and update normal and direction.
        */
        public void UpdateHeight(double newHeight, Matrix4d mat)
        {
            int i;
            int half = vertices.Count / 2;
            
            // Only the top ring moves, so the base stays at elevation.
            for (i = half; i < vertices.Count; i++)
                vertices[i].Coord.z = newHeight+elevation;
            height = newHeight;
            UpdateCurrVertices(mat);
            UpdateDirection();
            // The loop starts at 1, so the base plane planes[0] is not refreshed here.
            for (i = 1; i < planes.Count; i++)
                planes[i].UpdateVertexRelatedInfo();

        }
        //! Update the thickness and layout optimization
        /*! We update the new thickness by multiplying our two points with the coefficient vector by the normal:
        endPoints[0].Coord = (planes[0].vertices[0].Coord - normal * (newThickness - thickness) / 2.0 + planes[0].vertices[1].Coord + normal * (newThickness - thickness) / 2.0) / 2.0;\n
        endPoints[1].Coord = (planes[0].vertices[2].Coord + normal * (newThickness - thickness) / 2.0 + planes[0].vertices[3].Coord - normal * (newThickness - thickness) / 2.0) / 2.0;

        We update our vector by SetBaseVertices methods according to leftThickness and rightThickness, update the upper planes by using the height value, and then call the InitializePlanes method again to update the new planes.
        */
        public void UpdateThickness(double newThickness, double leftThick, double rightThick, Matrix4d mat)
        {
            thickness = newThickness;
            // kind 0 keeps its endpoints. Every other kind recentres each endpoint on the midpoint
            // of the matching base-plane edge, taken back by that end's extension.
            if (kind != 0)
            {
                endPoints[0].Coord = (planes[0].vertices[0].Coord - normal * (newThickness - thickness) / 2.0 + planes[0].vertices[1].Coord + normal * (newThickness - thickness) / 2.0) / 2.0 + direction * (this.leftThick / 2.0);
                endPoints[1].Coord = (planes[0].vertices[2].Coord + normal * (newThickness - thickness) / 2.0 + planes[0].vertices[3].Coord - normal * (newThickness - thickness) / 2.0) / 2.0 - direction * (this.rightThick / 2.0);
            }
            this.leftThick = leftThick;
            this.rightThick = rightThick;
            SetBaseVertices();
            if (label == 1)
                UpdateUpperVertices();
            else if (label == 2)
                SetUpperVerticesDoor();
            UpdateCurrVertices(mat);
            for (int i = 0; i < planes.Count; i++)
                planes[i].UpdateVertexRelatedInfo();
        }
        //! Update the Cuboid for layout optimization when the width is modified
        /*! We take the new width newWidth value and then we multiply with direction axis to update our end point of the Cuboid. Then we again update our vector point of Cuboid
        */
        public void UpdateWidth(double newWidth, Matrix4d mat)
        {
            // The change is split evenly between both ends, so the centre stays fixed. For
            // example, width 4 to 5 moves each endpoint 0.5 outward.
            double coeff = (newWidth - width) / 2.0;
            width = newWidth;
            endPoints[0].Coord -= coeff * direction;
            endPoints[1].Coord += coeff * direction;
            SetBaseVertices();
            if (label == 1)
                UpdateUpperVertices();
            else if (label == 2)
                SetUpperVerticesDoor();
            UpdateCurrVertices(mat);
            for (int i = 0; i < planes.Count; i++)
                planes[i].UpdateVertexRelatedInfo();
        }
        //! Update the Cuboid's position and layout optimization when the elevation is modified
        /*! It is similar to other updating functions because the elevation is still a movement on the z axis.
        */
        public void UpdateElevation(double newElevation, Matrix4d mat)
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                // Shifting by the difference moves both rings together and keeps the height
                // between them.
                vertices[i].Coord.z += (newElevation - elevation);
            }
            endPoints[0].Coord.z += (newElevation - elevation);
            endPoints[1].Coord.z += (newElevation - elevation);
            elevation = newElevation;
            UpdateCurrVertices(mat);
            UpdateDirection();
            for (int i = 0; i < planes.Count; i++)
                planes[i].UpdateVertexRelatedInfo();
        }
        //! Update each plane of the Cuboid
        public void UpdatePlane()
        {
            for (int i = 0; i < planes.Count; i++)
                planes[i].UpdateVertexRelatedInfo();
        }
        //! Update the new current points for each vertex of a Cuboid
        public void UpdateCurrVertices(Matrix4d mat)
        {
            Vector3d temp;
            for (int i = 0; i < vertices.Count; i++)
            {
                temp=(mat * new Vector4d(vertices[i].Coord, 1)).ToVector3d();
                currVertices[i].Coord = temp;
            }
        }
        //! Update the direction based on the endpoints after layout optimization
        public void UpdateDirection()
        {
            direction = (endPoints[1].Coord - endPoints[0].Coord).Normalize();
            // The normal is the direction turned 90 degrees counter-clockwise in the xy plane, and
            // its z is left as it was. For example, direction (1,0,0) gives normal (0,1,z).
            normal.x = -1 * direction.y;
            normal.y = direction.x;
        }
    }
}
