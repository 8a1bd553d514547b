using System.Drawing;
using System.Reflection;

namespace zalvitia.Properties
{
    /// <summary>
    /// Images shipped in the add-in assembly (embedded resources zalvitia.Images.*).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The medium-size product icon (zalvitia.Images.rennetor_medium.png).
        /// </summary>
        internal static Bitmap rennetor_medium
        {
            get
            {
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("zalvitia.Images.rennetor_medium.png"))
                using (var image = new Bitmap(stream))
                {
                    // A copy, so the bitmap does not depend on the stream after it is closed.
                    return new Bitmap(image);
                }
            }
        }
    }
}
