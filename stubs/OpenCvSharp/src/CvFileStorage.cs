// Stand-in for OpenCvSharp 2.x's CvFileStorage (XML/YAML persistence), written by OpenCvSharp4's FileStorage.
extern alias cv4;
using System;
using Cv4 = cv4::OpenCvSharp;

namespace OpenCvSharp
{
    /// <summary>An XML or YAML file (format from the extension) that named matrices are written to.</summary>
    public class CvFileStorage : IDisposable
    {
        static CvFileStorage()
        {
            NativeLibrary.Preload();
        }

        private readonly Cv4.FileStorage storage;

        public CvFileStorage(string fileName, CvMemStorage memstorage, FileStorageMode flags)
        {
            storage = new Cv4.FileStorage(Interop.NativePath(fileName), (Cv4.FileStorage.Modes)(int)flags);
        }

        public void Write(string name, CvMat mat)
        {
            storage.Write(name, mat.Arr);
        }

        public void Dispose()
        {
            storage.Release();
            storage.Dispose();
        }
    }
}
