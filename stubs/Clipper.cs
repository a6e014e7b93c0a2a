// Stands in for ClipperLib (Angus Johnson's polygon clipping library). The program only keeps
// lists of its integer points (MeshView.clipPolys, drawn by DrawInit), so only IntPoint is here.
namespace ClipperLib
{
    /// <summary>
    /// A polygon vertex in integer coordinates; DrawInit reads X and Y in hundredths.
    /// </summary>
    public struct IntPoint
    {
        public long X;
        public long Y;
    }
}
