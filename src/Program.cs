/*
 * Picks the form the process runs from its command-line arguments, and turns resources embedded in
 * the assembly into bitmaps.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

namespace EBL
{
    static class Program
    {
        [MTAThread]
        static void Main(String[] args)
        {
            if (args == null)
            {
                Application.Run(new main());
            }
            else
            {
                if (args.Length > 0)
                {
                    // Any argument switches to the Quick form, but only a second argument is
                    // passed on as its path, so a lone first argument gives an empty path.
                    if (args.Length == 1)
                    {
                        Application.Run(new Quick(String.Empty));
                    }
                    else
                    {
                        Application.Run(new Quick(args[1]));
                    }
                }
                else
                {
                    Application.Run(new main());
                }
            }
        }
    }

    public static class ResourceImagehandler
    {
        public static Bitmap getImage(String imagePath)
        {
            
            Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Resource names are the namespace plus the assets folder, so "logo.png" is looked up
            // as "EBL.assets.logo.png".
            Stream imageStream = assembly.GetManifestResourceStream("EBL.assets."+imagePath);
            return new Bitmap(imageStream);
        }
    }
}
