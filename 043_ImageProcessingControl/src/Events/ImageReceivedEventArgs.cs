using System;
using System.Collections.Generic;
using ImageProcessingControl.Interfaces;

namespace ImageProcessingControl.Events
{
    /// <summary>
    /// Ereignismeldung um <see cref="IImage"/> schnittstelle zu verschicken.
    /// </summary>
    public class ImageReceivedEventArgs : EventArgs
    {
        private readonly IImage _image;
        /// <summary>
        /// Each event args instance starts with an empty dictionary.
        /// </summary>
        private Dictionary<string, DateTime> _timeStamps = new Dictionary<string, DateTime>();
        public ImageReceivedEventArgs(IImage image)
        {
            _image = image;
        }

        /// <summary>
        /// result Image
        /// </summary>
        public IImage Image
        {
            get { return _image; }
        }
        /// <summary>
        /// TimeStamps dictionary contains keys of type <see cref="string"/> and value set of type <see cref="DateTime"/>.
        /// </summary>
        public Dictionary<string, DateTime> TimeStamps
        {
            // This returns the live dictionary, so entries added through it skip the duplicate
            // check in AddTimeStamp.
            get
            {
                return _timeStamps;
            }
        }
        /// <summary>
        /// Add timestamp to <see cref="TimeStamps"/> dictionary. Key must be a uniqe, otherwise an exception will throw.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public void AddTimeStamp(string key, DateTime time)
        {
            if (_timeStamps.ContainsKey(key))
            {
                throw new ArgumentException("Cannot add timestamp to ImageReceivedEventArgs. Key already exist");
               
            }
            if (key == null)
            {
                throw new ArgumentNullException("Cannot add timestamp to ImageRecievedEventArgs, key is null");
            }

            // Duplicates are rejected above, so this only ever adds a new key.
            _timeStamps[key] = time;
        }
        /// <summary>
        /// Add timestamp <see cref="DateTime.Now"/> to <see cref="TimeStamps"/> dictionary.
        /// Key must be a uniqe, otherwise an exception will throw.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public void AddTimeStamp(string key)
        {
           // The time is local DateTime.Now. Both catches rethrow unchanged, so callers see the
           // same exceptions as with the two-argument overload.
           try
            {
                AddTimeStamp(key, DateTime.Now);
            }
            catch (ArgumentNullException)
            {
                
                throw;
            }
            catch(ArgumentException)
           {
                throw;
           }
        }
    }
}
