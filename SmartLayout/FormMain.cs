/*
 * The main window hosts a single MeshView inside nested split panels, with a tab strip above it, a
 * collapsed property grid on the right and a collapsed output text box below. Toolbar clicks and
 * function keys are turned into MeshView operation modes, display toggles and layout operations.
 * Each loaded mesh becomes a MeshRecord that is added to meshView.meshes and also gets a tab whose
 * Tag holds the record, with the tab's position stored in rec.TabIndex so later tab changes can
 * find the record again. The progress-bar methods are public so that outside code can drive them
 * in the order BeginProcess, UpdataSegProcess, EndSegProcess. The layout workflow runs through the
 * toolbar: input_graph calls Input(3,1), consroom builds rooms and then walls, moveWall and
 * switchrooms set interaction modes, and slabs computes precast concrete in the 3D display.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;


using MyGeometry;
using static SmartLayout.MeshView;


namespace SmartLayout
{
	/// <summary>
	/// Summary description for FormMain.
	/// </summary>
	public class FormMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TabControl tabControlMain;
		private System.Windows.Forms.PropertyGrid propertyGrid1;
		private System.Windows.Forms.SplitContainer splitContainer2;
		private System.Windows.Forms.TextBox textBoxOutputText;
		private System.Windows.Forms.Button buttonCopyOutputText;
		private System.Windows.Forms.Button buttonClearOutputText;
		private System.Windows.Forms.ProgressBar SegProcess;
		private System.Windows.Forms.ColorDialog colorDialog1;
		private System.Windows.Forms.ToolStripButton moveWall;
		private System.Windows.Forms.ToolStripButton slabs;
		private System.Windows.Forms.ToolStripButton view;

		private System.Windows.Forms.ToolStrip toolStrip2;
		private System.Windows.Forms.ToolStripButton consroom;
		private System.Windows.Forms.ToolStripButton switchrooms;
		/// <summary>
		/// The one view that every handler reads and changes; meshes, mode, display and layout
		/// state all live on it.
		/// </summary>
		private MeshView meshView;
		private System.Windows.Forms.Button ThreeD;
		private System.Windows.Forms.Button TwoD;
		private System.Windows.Forms.ToolStripButton input_graph;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Set by LoadMesh to the chosen path minus its last four characters, e.g. "model.obj"
        /// becomes "model".
        /// </summary>
        private string objectName = null;

		public FormMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

        #region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.ThreeD = new System.Windows.Forms.Button();
            this.TwoD = new System.Windows.Forms.Button();
            this.meshView = new MeshView();
            this.buttonCopyOutputText = new System.Windows.Forms.Button();
            this.buttonClearOutputText = new System.Windows.Forms.Button();
            this.textBoxOutputText = new System.Windows.Forms.TextBox();
            this.tabControlMain = new System.Windows.Forms.TabControl();
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.SegProcess = new System.Windows.Forms.ProgressBar();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.moveWall = new System.Windows.Forms.ToolStripButton();
            this.slabs = new System.Windows.Forms.ToolStripButton();
            this.view = new System.Windows.Forms.ToolStripButton();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.input_graph = new System.Windows.Forms.ToolStripButton();
            this.consroom = new System.Windows.Forms.ToolStripButton();
            this.switchrooms = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(0, 30);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            this.splitContainer1.Panel1.Controls.Add(this.tabControlMain);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer1.Panel2.Controls.Add(this.propertyGrid1);
            this.splitContainer1.Panel2Collapsed = true;
            this.splitContainer1.Size = new System.Drawing.Size(1298, 665);
            this.splitContainer1.SplitterDistance = 1061;
            this.splitContainer1.SplitterWidth = 6;
            this.splitContainer1.TabIndex = 1;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer2.Location = new System.Drawing.Point(0, 36);
            this.splitContainer2.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.ThreeD);
            this.splitContainer2.Panel1.Controls.Add(this.TwoD);
            this.splitContainer2.Panel1.Controls.Add(this.meshView);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.buttonCopyOutputText);
            this.splitContainer2.Panel2.Controls.Add(this.buttonClearOutputText);
            this.splitContainer2.Panel2.Controls.Add(this.textBoxOutputText);
            this.splitContainer2.Panel2Collapsed = true;
            this.splitContainer2.Size = new System.Drawing.Size(1298, 629);
            this.splitContainer2.SplitterDistance = 446;
            this.splitContainer2.SplitterWidth = 5;
            this.splitContainer2.TabIndex = 4;
            // 
            // ThreeD
            // 
            this.ThreeD.BackColor = System.Drawing.SystemColors.HighlightText;
            this.ThreeD.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.ThreeD.Image = ((System.Drawing.Image)(resources.GetObject("ThreeD.Image")));
            this.ThreeD.Location = new System.Drawing.Point(62, 8);
            this.ThreeD.Name = "ThreeD";
            this.ThreeD.Size = new System.Drawing.Size(52, 32);
            this.ThreeD.TabIndex = 1;
            this.ThreeD.UseVisualStyleBackColor = false;
            this.ThreeD.Click += new System.EventHandler(this.ThreeD_Click);
            // 
            // TwoD
            // 
            this.TwoD.BackColor = System.Drawing.SystemColors.HighlightText;
            this.TwoD.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.TwoD.Image = ((System.Drawing.Image)(resources.GetObject("TwoD.Image")));
            this.TwoD.Location = new System.Drawing.Point(3, 8);
            this.TwoD.Name = "TwoD";
            this.TwoD.Size = new System.Drawing.Size(52, 32);
            this.TwoD.TabIndex = 0;
            this.TwoD.UseVisualStyleBackColor = false;
            this.TwoD.Click += new System.EventHandler(this.TwoD_Click);
            // 
            // meshView
            // 
            this.meshView.AccumBits = ((byte)(0));
            this.meshView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.meshView.Antialiasing = true;
            this.meshView.AutoCheckErrors = false;
            this.meshView.AutoFinish = false;
            this.meshView.AutoMakeCurrent = true;
            this.meshView.AutoSwapBuffers = true;
            this.meshView.BackColor = System.Drawing.SystemColors.Control;
            this.meshView.ColorBits = ((byte)(32));
            this.meshView.CurrentDisplay = MeshView.DisplayMode.TwoD;
            this.meshView.CurrentMode = MeshView.EnumOperationMode.Viewing;
            this.meshView.DepthBits = ((byte)(16));
            this.meshView.Location = new System.Drawing.Point(0, 0);
            this.meshView.MeshRecord = null;
            this.meshView.Name = "meshView";
            this.meshView.ShowHiddenLine = false;
            this.meshView.ShowTexture = false;
            this.meshView.ShowVertices = false;
            this.meshView.Size = new System.Drawing.Size(1298, 629);
            this.meshView.SmoothShading = true;
            this.meshView.StencilBits = ((byte)(0));
            this.meshView.TabIndex = 0;
            this.meshView.Load += new System.EventHandler(this.meshView_Load);
            // 
            // buttonCopyOutputText
            // 
            this.buttonCopyOutputText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCopyOutputText.Location = new System.Drawing.Point(755, 148);
            this.buttonCopyOutputText.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonCopyOutputText.Name = "buttonCopyOutputText";
            this.buttonCopyOutputText.Size = new System.Drawing.Size(160, 35);
            this.buttonCopyOutputText.TabIndex = 2;
            this.buttonCopyOutputText.Text = "Copy To Clipboard";
            this.buttonCopyOutputText.UseVisualStyleBackColor = true;
            this.buttonCopyOutputText.Click += new System.EventHandler(this.buttonCopyOutputText_Click);
            // 
            // buttonClearOutputText
            // 
            this.buttonClearOutputText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClearOutputText.Location = new System.Drawing.Point(924, 148);
            this.buttonClearOutputText.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonClearOutputText.Name = "buttonClearOutputText";
            this.buttonClearOutputText.Size = new System.Drawing.Size(99, 35);
            this.buttonClearOutputText.TabIndex = 1;
            this.buttonClearOutputText.Text = "Clear";
            this.buttonClearOutputText.UseVisualStyleBackColor = true;
            this.buttonClearOutputText.Click += new System.EventHandler(this.buttonClearOutputText_Click);
            // 
            // textBoxOutputText
            // 
            this.textBoxOutputText.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxOutputText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxOutputText.Location = new System.Drawing.Point(0, 0);
            this.textBoxOutputText.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.textBoxOutputText.Multiline = true;
            this.textBoxOutputText.Name = "textBoxOutputText";
            this.textBoxOutputText.ReadOnly = true;
            this.textBoxOutputText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxOutputText.Size = new System.Drawing.Size(150, 46);
            this.textBoxOutputText.TabIndex = 0;
            // 
            // tabControlMain
            // 
            this.tabControlMain.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabControlMain.Location = new System.Drawing.Point(0, 0);
            this.tabControlMain.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.tabControlMain.Name = "tabControlMain";
            this.tabControlMain.SelectedIndex = 0;
            this.tabControlMain.Size = new System.Drawing.Size(1298, 36);
            this.tabControlMain.TabIndex = 1;
            this.tabControlMain.SelectedIndexChanged += new System.EventHandler(this.tabControlMain_SelectedIndexChanged);
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid1.Location = new System.Drawing.Point(0, 0);
            this.propertyGrid1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new System.Drawing.Size(96, 100);
            this.propertyGrid1.TabIndex = 0;
            // 
            // SegProcess
            // 
            this.SegProcess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.SegProcess.Location = new System.Drawing.Point(1068, 703);
            this.SegProcess.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.SegProcess.Name = "SegProcess";
            this.SegProcess.Size = new System.Drawing.Size(240, 28);
            this.SegProcess.Step = 5;
            this.SegProcess.TabIndex = 3;
            this.SegProcess.Visible = false;
            // 
            // moveWall
            // 
            this.moveWall.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.moveWall.Image = ((System.Drawing.Image)(resources.GetObject("moveWall.Image")));
            this.moveWall.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.moveWall.Name = "moveWall";
            this.moveWall.Size = new System.Drawing.Size(36, 36);
            this.moveWall.Text = "move a wall";
            this.moveWall.Click += new System.EventHandler(this.moveWall_Click);
            // 
            // slabs
            // 
            this.slabs.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.slabs.Image = ((System.Drawing.Image)(resources.GetObject("slabs.Image")));
            this.slabs.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.slabs.Name = "slabs";
            this.slabs.Size = new System.Drawing.Size(36, 36);
            this.slabs.Text = "casting concretes";
            this.slabs.Click += new System.EventHandler(this.slabs_Click);
            // 
            // view
            // 
            this.view.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.view.Image = ((System.Drawing.Image)(resources.GetObject("view.Image")));
            this.view.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.view.Name = "view";
            this.view.Size = new System.Drawing.Size(36, 36);
            this.view.Text = "View Tool";
            this.view.ToolTipText = "F2: View Tool";
            this.view.Click += new System.EventHandler(this.view_Click);
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.view,
            this.input_graph,
            this.consroom,
            this.moveWall,
            this.switchrooms,
            this.slabs});
            this.toolStrip2.Location = new System.Drawing.Point(0, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(1306, 39);
            this.toolStrip2.TabIndex = 0;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // input_graph
            // 
            this.input_graph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.input_graph.Image = ((System.Drawing.Image)(resources.GetObject("input_graph.Image")));
            this.input_graph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.input_graph.Name = "input_graph";
            this.input_graph.Size = new System.Drawing.Size(36, 36);
            this.input_graph.Text = "load connectivity graph";
            this.input_graph.Click += new System.EventHandler(this.input_graph_Click);
            // 
            // consroom
            // 
            this.consroom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.consroom.Image = ((System.Drawing.Image)(resources.GetObject("consroom.Image")));
            this.consroom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.consroom.Name = "consroom";
            this.consroom.Size = new System.Drawing.Size(36, 36);
            this.consroom.Text = "Layout initialization";
            this.consroom.Click += new System.EventHandler(this.consroom_Click);
            // 
            // switchrooms
            // 
            this.switchrooms.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.switchrooms.Image = ((System.Drawing.Image)(resources.GetObject("switchrooms.Image")));
            this.switchrooms.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.switchrooms.Name = "switchrooms";
            this.switchrooms.Size = new System.Drawing.Size(36, 36);
            this.switchrooms.Text = "switch two rooms";
            this.switchrooms.Click += new System.EventHandler(this.switchrooms_Click);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 24F);
            // No font scaling: Mono scales the form but not the split panels' children, which
            // left the view larger than its window.
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(1306, 729);
            this.Controls.Add(this.toolStrip2);
            this.Controls.Add(this.SegProcess);
            this.Controls.Add(this.splitContainer1);
            this.Font = new System.Drawing.Font("Microsoft YaHei", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "FormMain";
            this.Text = "Smart Layout";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyUp);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.FormMain_PreviewKeyDown);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
        #endregion
		public MeshView GetMeshView()
		{
			return meshView;
		}

		/// <summary>
		/// ProgressBar.Increment adds step to Value and stops at Maximum. The bar starts hidden, so
		/// call BeginProcess first.
		/// </summary>
		public void UpdataSegProcess(int step)
		{
			SegProcess.Increment(step);
		}

		/// <summary>
		/// Fills the bar completely before hiding it, so it shows as finished up to the moment it
		/// disappears.
		/// </summary>
		public void EndSegProcess()
		{
			SegProcess.Value = SegProcess.Maximum;
			SegProcess.Hide();
		}

		/// <summary>
		/// Resets the bar to Minimum before showing it, so values left over from an earlier run do
		/// not carry over.
		/// </summary>
		public void BeginProcess()
		{
			SegProcess.Value = SegProcess.Minimum;
			SegProcess.Show();
		}

		public void SetPropertyGridObject(MeshRecord rec)
		{
			propertyGrid1.SelectedObject = rec;
		}

		/// <summary>
		/// TabIndex is read before the page is added, so it equals the new page's index; e.g. with
		/// 2 tabs open the record gets 2. The value is cast to byte, so a count of 256 would be
		/// stored as 0. Selecting the page raises SelectedIndexChanged, which makes the Tag record
		/// current.
		/// </summary>
		public void AddTabObject(MeshRecord rec)
		{
			string name = rec.Filename;
			TabPage page = new TabPage(name);
			page.Tag = rec;
			rec.TabIndex = (byte)tabControlMain.TabPages.Count;
			tabControlMain.TabPages.Add(page);
			tabControlMain.SelectedTab = page;
		}

		public void SetTabObject(MeshRecord rec)
		{
			if (rec == null) return;
			int ind = rec.TabIndex;
			// A negative index means the record has no tab, so nothing is selected.
			if (ind < 0)	return;
			TabPage page = tabControlMain.TabPages[ind];
			tabControlMain.SelectedTab = page;
		}

		/// <summary>
		/// Does nothing while no mesh record is current. The extension check takes the last four
		/// characters of the name and is case-sensitive.
		/// </summary>
		private void SaveCrtCam()
		{
			if (meshView.MeshRecord == null) return;

			SaveFileDialog dlg = new SaveFileDialog();
			dlg.FileName = "";
			dlg.Filter = "Exist Segmentation File (*.cam)|*.cam|All files (*.*)|*.*";
			dlg.CheckFileExists = false;
			DialogResult result = dlg.ShowDialog(this);

			if (result == DialogResult.OK)
			{
				string filename = dlg.FileName;
				string suffix = filename.Substring(filename.Length-4, 4);
				string subfilename = Path.GetFileName(filename);

				// The file is created or truncated before the extension check, so a name not
				// ending in ".cam" is left as an empty file.
				StreamWriter sw = new StreamWriter( filename ); 
				if (suffix.Equals(".cam"))
					meshView.SaveTransformationMatrix(sw);	
				sw.Close();
				meshView.Refresh();
			}
		}

		/// <summary>
		/// Mirror of SaveCrtCam. The matrix is read only when the name ends in ".cam"; any other
		/// file is opened and closed without being read.
		/// </summary>
		private void LoadCrtCam()
		{
			if (meshView.MeshRecord == null) return;

			OpenFileDialog dlg = new OpenFileDialog();
			dlg.FileName = "";
			dlg.Filter = "Exist Segmentation File (*.cam)|*.cam|All files (*.*)|*.*";
			dlg.CheckFileExists = true;
			
			DialogResult result = dlg.ShowDialog(this);

			if (result == DialogResult.OK)
			{
				string filename = dlg.FileName;
				string suffix = filename.Substring(filename.Length-4, 4);
				string subfilename = Path.GetFileName(filename);

				StreamReader sw = new StreamReader( filename ); 
				if (suffix.Equals(".cam"))
					meshView.LoadTransformationMatrix(sw);
				sw.Close();
				meshView.Refresh();
			}
		}

		private void FormMain_PreviewKeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
		{
		}

		/*********************Key Event Processing*************************/
		private void FormMain_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{ 
			// KeyPreview is true, so the form sees these keys before the focused control does. F1
			// to F7 map to load, view, pick and four display toggles, while F8 to F10 do nothing.
			switch (e.KeyData)
			{
				case Keys.F1:
				{
					LoadMesh();
				}
					break;
				case Keys.F2:
					meshView.CurrentMode = MeshView.EnumOperationMode.Viewing;
					break;
				case Keys.F3:
					meshView.CurrentMode = MeshView.EnumOperationMode.Picking;
					break;
				case Keys.F4:					
					{
						meshView.ShowVertices = !meshView.ShowVertices;
					}
					break;
				case Keys.F5:
					meshView.ShowHiddenLine = !meshView.ShowHiddenLine;
					break;
				case Keys.F6:
					meshView.SmoothShading = !meshView.SmoothShading;
					break;
				case Keys.F7:
					meshView.Antialiasing = !meshView.Antialiasing;
					break;
				case Keys.F8:
					break;

				case Keys.F9:
					break;

				case Keys.F10:
					break;
			}
		}

		private void FormMain_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// KeyData includes modifier keys, so Ctrl+C or Shift+L do not match these cases; only
			// the bare keys do. C saves the camera and L loads it, while S and D have no effect.
			switch (e.KeyData)
			{
				case Keys.S:
					{
						MeshView meshView = this.meshView;
						if (meshView == null) return;
					}
					break;
				case Keys.C:
					SaveCrtCam();
					break;
				case Keys.L:
					LoadCrtCam();
					break;
				case Keys.D:
					break;
			}
		}

		private void toolStripButtonOpenFile_Click(object sender, System.EventArgs e)
		{
			LoadMesh();
		}

		private void toolStripButtonPickTool_Click(object sender, System.EventArgs e)
		{
			meshView.CurrentMode = MeshView.EnumOperationMode.Sketching;
		}

		private void toolStripButtonShowHideVertices_Click(object sender, System.EventArgs e)
		{
			meshView.ShowVertices = !meshView.ShowVertices;
		}

		private void toolStripButtonShowHideEdges_Click(object sender, System.EventArgs e)
		{
			meshView.ShowHiddenLine = !meshView.ShowHiddenLine;
		}

		private void toolStripButtonSmoothShading_Click(object sender, System.EventArgs e)
		{
			meshView.SmoothShading = !meshView.SmoothShading;
		}

		/// <summary>
		/// The tab's record becomes the view's record only if it is in meshView.meshes. SetData is
		/// then called on every algorithm object of whatever record the view holds. When the last
		/// tab is removed, SelectedTab is null and both the view and the grid are cleared.
		/// </summary>
		private void tabControlMain_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (tabControlMain.SelectedTab != null)
			{
				MeshRecord rec = (MeshRecord)tabControlMain.SelectedTab.Tag;
				if (meshView.meshes.Contains(rec))
					meshView.MeshRecord = rec;
				propertyGrid1.SelectedObject = rec;
				foreach (IMeshDisplay tool in meshView.MeshRecord.AlgorithmObjects)
				{
					tool.SetData();
				}
			}
			else
			{
				meshView.MeshRecord = null;

				propertyGrid1.SelectedObject = null;
			}
		}

		/// <summary>
		/// After the selected tab is removed, the remaining records are renumbered 0, 1, 2… so that
		/// TabIndex keeps matching the tab positions that SetTabObject relies on. The view's record
		/// is cleared only when no meshes remain.
		/// </summary>
		private void buttonCloseModel_Click(object sender, System.EventArgs e)
		{
			MeshRecord rec = (MeshRecord)tabControlMain.SelectedTab.Tag;
			if (rec != null)
			{
				tabControlMain.TabPages.Remove(tabControlMain.SelectedTab);
				int order = 0;
				foreach (TabPage page in tabControlMain.TabPages)
				{
					MeshRecord record = (MeshRecord)page.Tag;
					record.TabIndex = (byte)order++;
				}
				if (meshView.meshes.Contains(rec))
				{
					meshView.meshes.Remove(rec);
					if (meshView.meshes.Count < 1)
						meshView.MeshRecord = null;
					meshView.Refresh();
				}
			}
		}

		private void buttonShowHideRightPanel_Click(object sender, System.EventArgs e)
		{
			splitContainer1.Panel2Collapsed = !splitContainer1.Panel2Collapsed;
		}

		private void buttonShowHideDownPanel_Click(object sender, System.EventArgs e)
		{
			splitContainer2.Panel2Collapsed = !splitContainer2.Panel2Collapsed;
		}

		private void buttonClearOutputText_Click(object sender, System.EventArgs e)
		{
			textBoxOutputText.Text = "";
		}

		private void buttonCopyOutputText_Click(object sender, System.EventArgs e)
		{
			// Clipboard.SetText rejects an empty string, so copying is skipped when the box is
			// empty.
			if (textBoxOutputText.Text != "")
				Clipboard.SetText(textBoxOutputText.Text);
		}

		private void toolStripButtonAntialiasing_Click(object sender, System.EventArgs e)
		{
			meshView.Antialiasing = !meshView.Antialiasing;
		}

		private void toolStripButtonIsolineSegmentation_Click(object sender, System.EventArgs e)
		{
			MeshView meshView = this.meshView;
			if (meshView == null) return;
			// Toggles between Selection and Viewing: Selection goes back to Viewing, and any other
			// mode switches to Selection.
			meshView.CurrentMode = 
				meshView.CurrentMode == MeshView.EnumOperationMode.Selection ?
				MeshView.EnumOperationMode.Viewing : MeshView.EnumOperationMode.Selection;

		}

		private void toolStripButtonRandomWalkSegmentation_Click(object sender, System.EventArgs e)
		{
			MeshView meshView = this.meshView;
			if (meshView == null) return;
			// Toggles between Picking and Viewing in the same way.
			meshView.CurrentMode = 
				meshView.CurrentMode == MeshView.EnumOperationMode.Picking ?
				MeshView.EnumOperationMode.Viewing : MeshView.EnumOperationMode.Picking;
		}

		/// <summary>
		/// Returns null when the dialog is cancelled. On OK, the Mesh is parsed with the text after
		/// the last '.' as its format, e.g. "room.off" gives "off". The new record is then added to
		/// the view's list, made current, shown in the grid and given a tab, in that order.
		/// </summary>
		private Mesh LoadMesh()
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.FileName = "";
			dlg.Filter = "Wavefront Object File (*.obj;*.off)|*.obj;*.off|All files (*.*)|*.*";
			dlg.CheckFileExists = true;

			DialogResult result = dlg.ShowDialog(this);

			if (result == DialogResult.OK)
			{
				string filename = dlg.FileName;
				string[] temps = filename.Split(new char[]{'.'});
				string suffix;
				if (temps.Length > 0 )	suffix = temps[temps.Length-1];
				else	suffix = "obj";
				string subfilename = Path.GetFileName(filename);
				objectName = filename.Substring(0, filename.Length-4);

				StreamReader sr = new StreamReader(filename);
				Mesh mesh = new Mesh(sr, suffix);
				sr.Close();

				MeshRecord rec = new MeshRecord(mesh);
				rec.Filename = subfilename;
				meshView.meshes.Add(rec);
				meshView.MeshRecord = rec;
				propertyGrid1.SelectedObject = rec;
				AddTabObject(rec);	
				return mesh;
			}
			else
				return null;
		}

		private void CreateIsolineSegmenter()
		{
		}

		private void CreateRandomWalkSegmenter()
		{
		}

		/// <summary>
		/// Output text goes into splitContainer2's lower panel, which starts collapsed, so it stays
		/// hidden until that panel is shown.
		/// </summary>
		public void OutputText(string s, bool newLine)
		{
			if (newLine)
                textBoxOutputText.AppendText(s + Environment.NewLine);
			else
				textBoxOutputText.AppendText(s);
		}

		public void DisplayData(double[] data1, double[] data2, int index)
		{
		}

		private void PrevFP_Click(object sender, System.EventArgs e)
		{
		}

		private void NextFP_Click(object sender, System.EventArgs e)
		{
		}

		private void RefreshSegColor_Click(object sender, System.EventArgs e)
		{
		}

		private void toolStripButtonLoadCamera_Click(object sender, System.EventArgs e)
		{
			LoadCrtCam();
		}

		private void toolStripButtonSaveCamera_Click(object sender, System.EventArgs e)
		{
			SaveCrtCam();
		}

		private void toolStripButtonSaveSeg_Click(object sender, System.EventArgs e)
		{
		}

		private void toolStripButtonLoadSeg_Click(object sender, System.EventArgs e)
		{
		}


		private void runSegmentation_Click(object sender, System.EventArgs e)
		{
		}

		private void saveCurrCandidateGradient_Click(object sender, System.EventArgs e)
		{
		}

		private void saveSegmentation_Click(object sender, System.EventArgs e)
		{
		}

		private void loadSegmentation_Click(object sender, System.EventArgs e)
		{
		}

		private void buttonMatch_Click(object sender, System.EventArgs e)
		{
		}

		private void toolStripButtonXY_Click(object sender, System.EventArgs e)
		{

		}

		private void toolStripButtonYZ_Click(object sender, System.EventArgs e)
		{
		}

		private void toolStripButtonXZ_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Builds a FittingPrimitives tool for the current mesh and swaps it in as the record's
		/// Segmentor. Any previous segmentor is first removed from AlgorithmObjects, so only one
		/// stays in the list. A mesh record must be current.
		/// </summary>
		private void toolStripTest_Click(object sender, System.EventArgs e)
		{
			FittingPrimitives.GeneralOptions options = new FittingPrimitives.GeneralOptions();

			FittingPrimitives tool = new FittingPrimitives(meshView.MeshRecord.Mesh, options);

			MeshRecord rec = this.meshView.MeshRecord;
			if (rec.Segmentor != null)
				rec.AlgorithmObjects.Remove(rec.Segmentor);
			rec.AlgorithmObjects.Add(tool);
			rec.Segmentor = tool;			

		}

		private void runUpdateIsosegmentor_Click(object sender, System.EventArgs e)
		{
		}

		private void UpdateDescriptors_Click(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Steps the segmentor's DisplayLevel up by one and redraws. Needs a current record, which
		/// is not checked here.
		/// </summary>
		private void NextFP_Click_1(object sender, System.EventArgs e)
		{
			if (meshView.MeshRecord.Segmentor != null)
			{
				meshView.MeshRecord.Segmentor.DisplayLevel++;
				meshView.Refresh();	
			}
		}

		/// <summary>
		/// Steps DisplayLevel down by one and redraws, with the same need for a current record.
		/// </summary>
		private void PrevFP_Click_1(object sender, System.EventArgs e)
		{
			if (meshView.MeshRecord.Segmentor != null)
			{
				meshView.MeshRecord.Segmentor.DisplayLevel--;
				meshView.Refresh();
			}
		}

		
		private void moveWall_Click(object sender, System.EventArgs e)
		{
			// Clears the 2×2 toswitch table to all -1 before entering a wall mode. In the 2D
			// display the mode is MoveWall; in 3D it is Selection.
			meshView.toswitch = new int[2,2]{{-1,-1},{-1,-1}};
			if(meshView.CurrentDisplay == MeshView.DisplayMode.TwoD)
				meshView.CurrentMode = MeshView.EnumOperationMode.MoveWall;
			else
				meshView.CurrentMode = MeshView.EnumOperationMode.Selection;

			moveWall.Checked = true;
		}


		private void color_Click(object sender, System.EventArgs e)
		{
			// The colour dialog is shown only while a wall is being edited. Each 0–255 channel is
			// scaled to 0–1, e.g. 255 becomes 1.0 and 128 becomes about 0.502.
			if(meshView.editWall != -1)
			{
				ColorDialog colorDialog1 = new ColorDialog();
				colorDialog1.AllowFullOpen=true;
				colorDialog1.FullOpen = true;
				colorDialog1.ShowHelp = false;

				colorDialog1.Color = Color.Black;
				colorDialog1.ShowDialog();

				float[] col = new float[4];
				col[0] = (float)((double)((float)colorDialog1.Color.R) / 255.0);
				col[1] = (float)((double)((float)colorDialog1.Color.G) / 255.0);
				col[2] = (float)((double)((float)colorDialog1.Color.B) / 255.0);   
				col[3] = (float)((double)((float)colorDialog1.Color.A) / 255.0);

				meshView.Refresh();
			}
			// The edit state is reset to -1 whether or not the dialog was shown.
			meshView.editWall = -1;
			meshView.currWall = -1;
			meshView.currPlane = -1; 
		}

		private void TwoD_Click(object sender, System.EventArgs e)
		{
			meshView.CurrentDisplay = MeshView.DisplayMode.TwoD;
			// Switching to 2D also resets currTransformation to the identity before redrawing.
			// ThreeD_Click keeps the current transformation.
			meshView.currTransformation = Matrix4d.IdentityMatrix();
			meshView.Refresh();
		}


		private void ThreeD_Click(object sender, System.EventArgs e)
		{
			meshView.CurrentDisplay = MeshView.DisplayMode.ThreeD;			
			meshView.Refresh();
		}

		private void texture_Click(object sender, System.EventArgs e)
		{
			meshView.ShowTexture = !meshView.ShowTexture;
		}

		private void meshView_Load(object sender, System.EventArgs e)
		{
		
		}

		public void SetTextbox(double[] values)
		{
		}

		public void SetSlabText(int[] value, int tag)
		{
			// Joins the counts with ", ", e.g. {3, 0, 5} gives "Precast pieces per block type: 3,
			// 0, 5".
			OutputText("Precast pieces per block type: " + string.Join(", ", value), true);
		}



		/// <summary>
		/// Viewing mode also unchecks moveWall, which moveWall_Click leaves checked.
		/// </summary>
		private void view_Click(object sender, System.EventArgs e)
		{
			meshView.CurrentMode = MeshView.EnumOperationMode.Viewing;
			view.Checked = true;
			moveWall.Checked = false;
		}

		/// <summary>
		/// Forces the 3D display and the non-traditional casting flags, and deletes open walls
		/// before PrecastConcrete(-1) runs. The volume is rounded to four decimals and then scaled
		/// by 1000, e.g. 0.123456 becomes 0.1235 and then 123.5.
		/// </summary>
		private void slabs_Click(object sender, System.EventArgs e)
		{
			meshView.CurrentDisplay = MeshView.DisplayMode.ThreeD;
			meshView.trad = false;
			meshView.cast3D = true;
			meshView.DeleteOpenWalls();
			double vol = meshView.PrecastConcrete(-1);
			vol = System.Math.Round(vol, 4);
			vol = vol*1000;
			meshView.Refresh();
		}

		public void SetText(double a, double b)
		{
		}

		private void connection_Click(object sender, System.EventArgs e)
		{
			//for connectivity graph
			meshView.AddConnection(0,true);
			meshView.Refresh();
		}

		/// <summary>
		/// Each layout menu item sets numFloor to the same value it passes as Input's second
		/// argument: (1,1), (2,2) and (3,1) give 1, 2 and 1 floors.
		/// </summary>
		private void layoutToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			meshView.dispRoom = false;
			meshView.numFloor = 1;
			meshView.Input(1,1);						
			meshView.CurrentDisplay = MeshView.DisplayMode.TwoD;
		}

		private void layout2ToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			meshView.dispRoom = false;
			meshView.numFloor = 2;
			meshView.Input(2,2);
		    meshView.CurrentDisplay = MeshView.DisplayMode.TwoD;
		}

		private void layout3ToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			meshView.dispRoom = false;
			meshView.numFloor = 1;
			meshView.Input(3,1);
		    meshView.CurrentDisplay = MeshView.DisplayMode.TwoD;
		}
		/// <summary>
		/// LayoutInd 5 selects ApartmentLayout, and any other value selects RoomLayout. Rooms are
		/// placed first, then ConnectGraphAfter runs, then walls are built, with a redraw after the
		/// graph step and again after the walls.
		/// </summary>
		private void consroom_Click(object sender, System.EventArgs e)
		{
			meshView.dispRoom = true;
			if(meshView.LayoutInd==5) //should select apartment layout ,otherwise use normal layout
				meshView.ApartmentLayout();
			else
				meshView.RoomLayout();
			meshView.ConnectGraphAfter();
			meshView.Refresh();
			meshView.BuildWalls();
			meshView.Refresh();
		}

		private void enter_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Clears both tool checks, resets toswitch to all -1 as moveWall_Click does, and then
		/// enters Switch mode.
		/// </summary>
		private void switchrooms_Click(object sender, System.EventArgs e)
		{
			moveWall.Checked = false;
			view.Checked = false;
			meshView.toswitch = new int[2,2]{{-1,-1},{-1,-1}};
			meshView.CurrentMode = MeshView.EnumOperationMode.Switch;
		}

		/// <summary>
		/// Sets traditional casting and deletes open walls before PrecastConcrete(-1), like
		/// slabs_Click but without changing the display or cast3D.
		/// </summary>
		private void traditionCast_Click(object sender, System.EventArgs e)
		{
			meshView.trad = true;
			meshView.DeleteOpenWalls();
			double vol = meshView.PrecastConcrete(-1);
		}

		private void input_graph_Click(object sender, System.EventArgs e)
		{
		    // Same setup as layout3ToolStripMenuItem_Click, with Input(3,1) and one floor, plus
		    // turning off labels and an immediate redraw.
		    meshView.drawLabel = false;     //button for input of the folder for inputting graph
			meshView.dispRoom = false;
			meshView.numFloor = 1;
			meshView.Input(3,1);
		    meshView.CurrentDisplay = MeshView.DisplayMode.TwoD;
			meshView.Refresh();
		}

	}
}
