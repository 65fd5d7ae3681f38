// Stand-in support for OpenCvSharp 2.x: loads OpenCvSharp4's native library (libOpenCvSharpExtern.so) from the program's folder, also when a test runner has shadow-copied the assemblies elsewhere.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace OpenCvSharp
{
    internal static class NativeLibrary
    {
        private const string FileName = "libOpenCvSharpExtern.so";
        private const int RtldNow = 2, RtldGlobal = 0x100;
        private static bool loaded;

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        /// <summary>
        /// Opens the native library by its full path once, so that OpenCvSharp4's calls find it already loaded: Mono looks
        /// for it beside the calling assembly, which a shadow copy has moved away from the library.
        /// </summary>
        internal static void Preload()
        {
            if (loaded || Environment.OSVersion.Platform != PlatformID.Unix)
            {
                return;
            }
            loaded = true;
            // The native library brings GTK 3 into the process; Mono's WinForms would then start GTK 2 for its desktop
            // colours and abort. With a non-GNOME desktop session it does not start GTK.
            Environment.SetEnvironmentVariable("DESKTOP_SESSION", "KDE");
            string[] folders =
            {
                Path.GetDirectoryName(new Uri(typeof(NativeLibrary).Assembly.CodeBase).LocalPath),
                AppDomain.CurrentDomain.BaseDirectory
            };
            foreach (string folder in folders)
            {
                string path = Path.Combine(folder, FileName);
                if (File.Exists(path))
                {
                    dlopen(path, RtldNow | RtldGlobal);
                    return;
                }
            }
        }
    }
}
