/*
 * Stores a curve's control points, its computed points and a closed flag; GetCurvePoints is
 * virtual and empty in this class.
 */
using System.Collections.Generic;

namespace SmartLayout
{
    public class Curve
    {
        public bool isClosed = true;
        public List<MyGeometry.Vector2d> controlPoints;
        /// <summary>
        /// The constructor leaves this null until something assigns it.
        /// </summary>
        public List<MyGeometry.Vector2d> curvePoints;

        public Curve()
        {
            controlPoints = new List<MyGeometry.Vector2d>();
        }

        ~Curve()
        { }

        public virtual void GetCurvePoints()
        { 
        
        }
    }
}
