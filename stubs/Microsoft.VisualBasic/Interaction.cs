// Stand-in for the .NET Framework's Microsoft.VisualBasic assembly, which Debian's Mono
// does not ship at run time: only the member SumGrid calls.
using System.Windows.Forms;

namespace Microsoft.VisualBasic
{
    public static class Interaction
    {
        public static void MsgBox(string prompt)
        {
            MessageBox.Show(prompt);
        }
    }
}
