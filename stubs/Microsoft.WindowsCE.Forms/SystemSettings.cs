// Stand-in for the device's screen orientation (Microsoft.WindowsCE.Forms.SystemSettings). This host
// does not turn its screen: the orientation set is kept and read back.
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public static class SystemSettings
    {
        static ScreenOrientation orientation = ScreenOrientation.Angle0;

        public static ScreenOrientation ScreenOrientation
        {
            get { return orientation; }
            set { orientation = value; }
        }
    }
}
