/*
 * Starts the Windows Forms application with `FormMain` as its main window. It keeps that form in a
 * static field, so other code can reach it through the static forwarding methods here. It also
 * exposes a fixed color palette.
 */
using System;
using System.Drawing;

namespace SmartLayout
{
    static class Program
    {
        static FormMain formMain = null;
        /// <summary>
        /// Thirty-four opaque colors; the three-argument FromArgb sets alpha to 255.
        /// </summary>
        static public Color[] ColorMall = 
                {Color.FromArgb(255,140,0),//DarkOrange
                Color.FromArgb(0,206,209),//DarkTurquoise
                Color.FromArgb(222,141,184),//pink
                Color.FromArgb(0,255,0),//Green
                Color.FromArgb(100,149,237), //Cornflower
                Color.FromArgb(30,144,255),//DodgerBlue
                Color.FromArgb(128,128,255),  //SlateBlue
                Color.FromArgb(98,215,159),
                Color.FromArgb(243,147,78), //stablein
                Color.FromArgb(255,215,0),//Gold
                Color.FromArgb(0,255,127), //SpringGreen
                Color.FromArgb(255,99,71),  //Tomato
                Color.FromArgb(218,165,32), //Goldenrod
                Color.FromArgb(230,34,110),    //rose
                Color.FromArgb(250,67,89),  //ruby
                Color.FromArgb(255,165,0), //orange
                Color.FromArgb(0,255,255),  //Aqua
                Color.FromArgb(227, 249,136),
                Color.FromArgb(210,105,30),     //Chocolate
                Color.FromArgb(0,160,0),     //cortest
                Color.FromArgb(173,255,47), //GreenYellow
                Color.FromArgb(218,112,214), //Orchid
                Color.FromArgb(100,149,237), //Cornflower
                Color.FromArgb(255,79,163),   //PHP
                Color.FromArgb(243,243,5),
                Color.FromArgb(255,255,0),
                Color.FromArgb(192,160,0),    //testamellow
                Color.FromArgb(50,141,216),    //js
                Color.FromArgb(186,85,211),  //Mediumorchid
                Color.FromArgb(219,112,147), //Palevioletred
                Color.FromArgb(255,0,0),  //redsh
                Color.FromArgb(148,0,211),  //Purple
                Color.FromArgb(205,54,22), //Derge
                Color.FromArgb(32,192,255)};  //GoDark
        /// <summary>
        /// Windows Forms requires a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // These two calls must come before any window is created;
            // SetCompatibleTextRenderingDefault throws otherwise.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            formMain = new FormMain();
            System.Windows.Forms.Application.Run(formMain);
        }

        /// <summary>
        /// Returns null until Main has created the form.
        /// </summary>
        public static FormMain GetFormMain()
        {
            return formMain; 
        }
        /// <summary>
        /// Each forwarder dereferences formMain directly, so calling one before Main has assigned
        /// the form throws a NullReferenceException.
        /// </summary>
        public static void OutputText(string s, bool newLine)
        {
            formMain.OutputText(s,newLine);
        }
        public static void SetTextbox(double[] values)
        {
            formMain.SetTextbox(values);
        }
        public static void SetText(double value1, double value2)
        {
            formMain.SetText(value1, value2);
        }
        public static void SetSlabText(int[] types, int tag)
        {
            formMain.SetSlabText(types, tag);
        }
        public static void DisplayData(double[] data1,double[] data2, int index)
        {
            formMain.DisplayData(data1, data2, index);
        }
        public static void SetPropertyGridObject(MeshRecord rec)
        {
            formMain.SetPropertyGridObject(rec);
        }
        public static void SetTabObject(MeshRecord rec)
        {
            formMain.SetTabObject(rec); 
        }
    }
}
