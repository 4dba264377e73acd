using System.Drawing;

namespace _100.My.Resources
{
    internal static class Resources
    {
        // grid.ico is a blank placeholder: the original art is missing.
        internal static Icon grid
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("_100.grid.ico"))
                    return new Icon(stream);
            }
        }
    }
}
