namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    /// <summary>
    /// Holds a material's full name; the value is fixed at construction and exposed read-only.
    /// </summary>
    internal class Material
    {

        private string m_MaterialFullName;

        /// <summary>
        /// Initializes a new instance of the <see cref="Material" /> class.
        /// </summary>
        /// <param name="materialFullName">Full name of the material.</param>
        public Material(string materialFullName)
        {
            this.m_MaterialFullName = materialFullName;
        }


        public string MaterialFullName
        {
            get
            {
                return m_MaterialFullName;
            }
        }

    }

}
