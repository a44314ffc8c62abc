using System.Threading;
using System.Globalization;

using BELLERO.Util;

#if WINDOWS || LINUX || MONOMAC
namespace org.flixel
{
    /// <summary>
    /// The main class 
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Setup culture
            BELLERO.Util.Utility.OriginalCulture        = CultureInfo.CurrentUICulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = BELLERO.Util.Utility.DefaultCulture;
            Thread.CurrentThread.CurrentCulture = BELLERO.Util.Utility.DefaultCulture;
 
            using (FlxFactory _flixelfactory = new FlxFactory(args))
                _flixelfactory.Run();
        }
    }
}
#endif
