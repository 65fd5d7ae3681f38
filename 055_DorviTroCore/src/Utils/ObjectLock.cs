namespace DorviTro.Core.Utils
{
	/// <summary>
	/// Class to allow locking of a generic value
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class ObjectLock<T>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectLock{T}"/> class.
		/// </summary>
		public ObjectLock()
			: this(default(T))
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectLock{T}"/> class.
		/// </summary>
		/// <param name="value">The value.</param>
		public ObjectLock(T value)
		{
			this.value = value;
		}

        private object lockObject = new object();
		private T value;

		/// <summary>
		/// Reads the wrapped object.
		/// </summary>
		/// <returns>Wrapped object</returns>
		public T Get()
		{
			T result;

		lock (this.lockObject)
		{
			result = this.value;
		}

            return result;
		}

		/// <summary>
		/// Sets the wrapped value.
		/// </summary>
		/// <param name="value">The value.</param>
		public void Set(T value)
		{
			lock (this.lockObject)
			{
				this.value = value;
			}
		}

		/// <summary>
		/// Gets the wrapped value and sets the internal value to default.
		/// </summary>
		/// <returns>Wrapped object</returns>
		public T Pop()
		{
			T result;

			lock (this.lockObject)
			{
				result = this.value;
				this.value = default(T);
			}

			return result;
		}


        public T Replace(T newValue)
        {
            T result;

            lock (this.lockObject)
            {
                result = this.value;
                this.value = newValue;
            }

            return result;
        }
	}
}
