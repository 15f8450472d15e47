using System;
using System.Windows.Forms;

namespace MiviVio
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new MainFrm());
        }
    }
}
