namespace EvdeNo.Common
{
    using System;
    using System.IO;
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    using log4net;

    /// <summary>
    /// Simple implementation of <see cref="IPridanexDocument"/> interface.
    /// </summary>
    public class PridanexDocument : IPridanexDocument
    {
        #region public members

        /// <summary>
        /// Gets or sets the GUID.
        /// </summary>
        /// <value>The GUID.</value>
        public string Guid { get; set; }

        /// <summary>
        /// Gets or sets the type of the document.
        /// </summary>
        /// <value>The type of the document.</value>
        public PridanexDocumentType DocType { get; set; }

        /// <summary>
        /// Gets or sets the document.
        /// </summary>
        /// <value>The document.</value>
        public Stream Document { get; set; }

        /// <summary>
        /// Gets or sets the name of the document.
        /// </summary>
        /// <value>The name of the document.</value>
        public string DocName { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the time stamp of document.
        /// </summary>
        /// <value>The time stamp.</value>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IPridanexDocument"/> is valid.
        /// </summary>
        /// <value><c>true</c> if valid; otherwise, <c>false</c>.</value>
        public bool HasValidData
        {
            get
            {
                // Logs name and type at Debug level on every read.
                _logger.Debug($"DocName='{this.DocName ?? "[null]"}', DocType={this.DocType}");
                // Valid needs a non-empty DocName and a DocType other than Undefined. A name of
                // only whitespace still passes.
                var retVal = !string.IsNullOrEmpty(this.DocName);
                retVal = retVal && !(this.DocType == PridanexDocumentType.Undefined);

                return retVal;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Returns null when DocName is not set.
            return this.DocName;
        }


        #endregion public members

        /// <summary>Logging db object</summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
