// Stands in for AutoCAD's Autodesk.AutoCAD.Geometry namespace: the 4x4 transformation matrix.
namespace Autodesk.AutoCAD.Geometry
{
    public struct Matrix3d
    {
        /// <summary>
        /// The default struct here has no array, so ToArray on it throws, whereas AutoCAD's default
        /// Matrix3d holds sixteen zeros.
        /// </summary>
        private readonly double[] _m; // row-major

        public Matrix3d(double[] data) { _m = (double[])data.Clone(); }

        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        /// <summary>leftSide * this.</summary>
        public Matrix3d PreMultiplyBy(Matrix3d leftSide)
        {
            double[] r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += leftSide._m[i * 4 + k] * _m[k * 4 + j];
            return new Matrix3d(r);
        }

        public double[] ToArray() { return (double[])_m.Clone(); }
    }
}
