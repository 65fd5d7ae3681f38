// Stand-in for the exceptions of OpenCvSharp 2.x (OpenCvSharpException, OpenCVException).
using System;

namespace OpenCvSharp
{
    /// <summary>An error in the wrapper or in OpenCV.</summary>
    [Serializable]
    public class OpenCvSharpException : Exception
    {
        internal OpenCvSharpException(string message)
            : base(message)
        {
        }

        internal OpenCvSharpException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>An error that OpenCV itself reported (function, source file, line and message).</summary>
    [Serializable]
    public class OpenCVException : OpenCvSharpException
    {
        internal OpenCVException(string message)
            : base(message)
        {
        }

        internal OpenCVException(string funcName, string fileName, int line, string errMsg, Exception innerException)
            : base(string.Format("{0} in {1}, {2}:{3}", errMsg, funcName, fileName, line), innerException)
        {
        }
    }
}
