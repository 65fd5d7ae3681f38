using DorviTro.Data.Imaging; 

namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Class to save request allocation flags.
    /// </summary>
    public class RequestAllocation
    {
        private bool requestAllocNeeded;

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestAllocation"/> class.
        /// </summary>
        public RequestAllocation()
        {
            // Starts false, so no reallocation is pending until Needed is set to true.
            this.requestAllocNeeded = false;
        }

        /// <summary>
        /// Is allocation needed?
        /// </summary>
        /// <value>
        /// 	<c>true</c> if needed; otherwise, <c>false</c>.
        /// </value>
        public bool Needed
        {
            get { return requestAllocNeeded; }
            set  { requestAllocNeeded = value; }
        }
    }
}
