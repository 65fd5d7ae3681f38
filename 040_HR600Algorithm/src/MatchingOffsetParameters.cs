namespace HR600Algorithm
{
    using System.IO;

    using DorviTro.Core.Parameters;
    using DorviTro.Core.Utils;

    /// <summary>Parameter class for matching offset</summary>
    public class MatchingOffsetParameters : ParameterCollection
    {
        #region Static Fields and Constants
        /// <summary>Defines the names of all parameters.</summary>
        public struct ParameterNames
        {
            /// <summary>X Translation in pixel</summary>
            public const string TranslationX = "TranslationX";

            /// <summary>Y Translation in pixel</summary>
            public const string TranslationY = "TranslationY";

            /// <summary>Rotation around the currently selected center in degree</summary>
            public const string RotationAngle = "RotationAngle";

            /// <summary>Rotation center x-value</summary>
            public const string RotationCenterX = "RotationCenterX";

            /// <summary>Rotation center y-value</summary>
            public const string RotationCenterY = "RotationCenterY";
        }

        #endregion Static Fields and Constants

        #region Constructors and Destructors
        /// <summary>Default constructor</summary>
        public MatchingOffsetParameters()
        {
            // Defaults must be double literals. The getters unbox with a double cast, so a stored
            // int would throw InvalidCastException.
            this.Parameters.Add(MatchingOffsetParameters.ParameterNames.TranslationX, 0.0d);
            this.Parameters.Add(MatchingOffsetParameters.ParameterNames.TranslationY, 0.0d);
            this.Parameters.Add(MatchingOffsetParameters.ParameterNames.RotationAngle, 0.0d);
            this.Parameters.Add(MatchingOffsetParameters.ParameterNames.RotationCenterX, 0.0d);
            this.Parameters.Add(MatchingOffsetParameters.ParameterNames.RotationCenterY, 0.0d);
        }

        #endregion Constructors and Destructors

        #region Public Properties
        /// <summary>Gets or sets the x translation in pixel.</summary>
        public double TranslationX
        {
            get
            {
                // This throws if a value of another type was stored under this name.
                return (double)this.Parameters[MatchingOffsetParameters.ParameterNames.TranslationX];
            }

            set
            {
                this.UpdateParameter(MatchingOffsetParameters.ParameterNames.TranslationX, value);
            }
        }

        /// <summary>Gets or sets the y translation in pixel.</summary>
        public double TranslationY
        {
            get
            {
                return (double)this.Parameters[MatchingOffsetParameters.ParameterNames.TranslationY];
            }

            set
            {
                this.UpdateParameter(MatchingOffsetParameters.ParameterNames.TranslationY, value);
            }
        }

        /// <summary>Gets or sets the rotation angle in degree.</summary>
        public double RotationAngle
        {
            get
            {
                return (double)this.Parameters[MatchingOffsetParameters.ParameterNames.RotationAngle];
            }

            set
            {
                this.UpdateParameter(MatchingOffsetParameters.ParameterNames.RotationAngle, value);
            }
        }

        /// <summary>Gets or sets the rotation center x-value.</summary>
        public double RotationCenterX
        {
            get
            {
                return (double)this.Parameters[MatchingOffsetParameters.ParameterNames.RotationCenterX];
            }

            set
            {
                this.UpdateParameter(MatchingOffsetParameters.ParameterNames.RotationCenterX, value);
            }
        }

        /// <summary>Gets or sets the rotation center y-value.</summary>
        public double RotationCenterY
        {
            get
            {
                return (double)this.Parameters[MatchingOffsetParameters.ParameterNames.RotationCenterY];
            }

            set
            {
                this.UpdateParameter(MatchingOffsetParameters.ParameterNames.RotationCenterY, value);
            }
        }
        #endregion Public Properties

        #region Methods

        /// <summary>Saves the parameters to the specified path</summary>
        /// <param name="path">Path of the cfg file</param>
        public void Save(string path)
        {
            // FileInfo turns a relative path into a full path based on the current directory, so
            // the file location depends on the working directory.
            var file = new FileInfo(path);
            // The values are written into the document root and only reach the file when doc.Save
            // runs.
            var doc = new CfgDocument(file.FullName);

            // write the values to xml node
            this.Save(doc.RootNode);

            // well, save it
            doc.Save();
        }

        /// <summary>Loads all parameters from file</summary>
        public void Load(string path)
        {
            var file = new FileInfo(path);
            var doc = new CfgDocument(file.FullName);
            // The file must be read before the root node holds any values to apply.
            doc.Load();

            // set the values from xml node
            this.Load(doc.RootNode);
        }
        #endregion Methods
    }
}
