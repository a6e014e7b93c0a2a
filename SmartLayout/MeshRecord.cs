using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using MyGeometry;

namespace SmartLayout
{
    /// <summary>
    /// One loaded mesh and what belongs to it: its file name, its tab, the algorithm objects
    /// drawn over it, its segmentor and the view transformation it was last shown with. FormMain
    /// puts the record in the property grid, so the members a user should not edit are hidden.
    /// </summary>
    public class MeshRecord
    {
        private Mesh mesh;
        private string filename = "";
        private int tabIndex = -1;
        private List<MeshView.IMeshDisplay> algorithmObjects = new List<MeshView.IMeshDisplay>();
        private FittingPrimitives segmentor = null;
        private Matrix4d currentTransformation = Matrix4d.IdentityMatrix();
        private Color modelColor = Color.FromArgb(159, 121, 238);

        public MeshRecord(Mesh mesh)
        {
            this.mesh = mesh;
        }

        [Browsable(false)]
        public Mesh Mesh
        {
            get { return mesh; }
        }

        [Category("Model")]
        [ReadOnly(true)]
        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        /// <summary>
        /// Position of the record's page in FormMain's tab control, -1 before it has one.
        /// </summary>
        [Browsable(false)]
        public int TabIndex
        {
            get { return tabIndex; }
            set { tabIndex = value; }
        }

        /// <summary>
        /// Objects whose Display is called after the mesh is drawn.
        /// </summary>
        [Browsable(false)]
        public List<MeshView.IMeshDisplay> AlgorithmObjects
        {
            get { return algorithmObjects; }
        }

        /// <summary>
        /// The segmentation tool, also held in AlgorithmObjects. Shown expandable so its
        /// DisplayLevel can be set from the property grid.
        /// </summary>
        [Category("Segmentation")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public FittingPrimitives Segmentor
        {
            get { return segmentor; }
            set { segmentor = value; }
        }

        /// <summary>
        /// The view transformation, stored when another record becomes current and restored when
        /// this one does.
        /// </summary>
        [Browsable(false)]
        public Matrix4d CurrentTransformation
        {
            get { return currentTransformation; }
            set { currentTransformation = value; }
        }

        /// <summary>
        /// Colour of the smooth-shaded model.
        /// </summary>
        [Category("Model")]
        public Color ModelColor
        {
            get { return modelColor; }
            set { modelColor = value; }
        }
    }
}
