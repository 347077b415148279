using System.IO;
using System.Resources;

namespace EasyScreenshot_2._3.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx, as the resource designer writes it.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("EasyScreenshot_2._3.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The shutter sound played after a capture.
        /// </summary>
        internal static UnmanagedMemoryStream camera
        {
            get { return ResourceManager.GetStream("camera"); }
        }
    }
}
