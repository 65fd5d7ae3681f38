using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DorviTro.Core.Diagnostics;
using System.Runtime.Serialization;

namespace DorviTro.Core.Utils
{
	/// <summary>
	/// Class to read/write Csv-Files.
	/// Uses default of ';' as seperator.
	/// </summary>
	public class CsvFile : IEnumerable<string[]> , IDisposable
	{
		#region attributes
		private char delimiter;
		private readonly char DefaultDelimiter = ';';
		private readonly List<char> PossibleDelimiters = new List<char>() {';', ',' , '\t' , ' ' , ':'};
		private string filePath;
		private StreamReader textReader;
		private StreamWriter textWriter;
		private object threadLock = new object();
		#endregion attributes

		#region c'tors
		/// <summary>
		/// Initializes a new instance of the <see cref="CsvFile"/> class.
		/// </summary>
		public CsvFile(string filePath, char delimiter)
		{
			this.filePath = filePath;
			this.delimiter = delimiter;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CsvFile"/> class.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="delimiterSelection">The delimiter selection.</param>
		public CsvFile(string filePath, CsvDelimiterSelection delimiterSelection)
		{
			this.filePath = filePath;

            //the default delimiter is used
			if (delimiterSelection == CsvDelimiterSelection.Default)
			{
				this.delimiter = this.DefaultDelimiter;
			}
			else
			{
				//test file format
				char bestDelimiter = this.DefaultDelimiter;
				int maxFieldCount = 0;

				foreach (char testingDelimiter in this.PossibleDelimiters)
				{
					CsvFile file = new CsvFile(filePath, testingDelimiter);

					try
					{
						if (file.EndOfFileReading == true)
						{
							break;
						}
						string[] line0 = file.ReadLine();

						if (line0 == null || file.EndOfFileReading == true)
						{
							break;
						}

						string[] line1 = file.ReadLine();

						//this doesnt prove that all lines of the file has same length
						if (line0.Length != line1.Length)
						{
							continue;
						}

						if (line0.Length > maxFieldCount)
						{
							bestDelimiter = testingDelimiter;
							maxFieldCount = line0.Length;
						}
					}
					catch (CsvParsingException)
					{
						continue;
					}
					finally
					{
						file.Dispose();
					}
				}

				this.delimiter = bestDelimiter;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CsvFile"/> class.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		public CsvFile(string filePath):this(filePath, CsvDelimiterSelection.Default)
		{
		}

		~CsvFile()
		{
			this.Dispose(false);
		}
		#endregion c'tors

		#region public methods

		/// <summary>
		/// Gets or sets the file path.
		/// </summary>
		/// <value>
		/// The file path.
		/// </value>
		public string FilePath 
        {
			get { return filePath; }
			
            set
			{
				if (this.filePath != value)
				{
					this.filePath = value;
					Close();
				}
			} 
        }

		/// <summary>
		/// Gets a value indicating whether [end of file reading] (if file is fully readed).
		/// </summary>
		/// <value>
		/// <c>true</c> if [end of file reading]; otherwise, <c>false</c>.
		/// </value>
		public bool EndOfFileReading
		{
			get
			{
				return (this.textReader==null ) ? false : this.textReader.EndOfStream;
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
			return "CsvFile " + this.filePath;
		}

		/// <summary>
		/// Closes opend streams and readers.
		/// </summary>
		public void Close()
		{
			if (this.textReader != null)
			{
				this.textReader.Close();
				this.textReader = null;
			}

			if (this.textWriter != null)
			{
				this.textWriter.Close();
				this.textWriter = null;
			}
		}


		/// <summary>
		/// Writes one line to the file (when  line==null => line is ignored).
		/// </summary>
		/// <param name="line">The line of array of string.</param>
		public void WriteLine(string[] line)
		{
			if (line == null)
			{
				return;
			}

			lock (this.threadLock)
			{
				if (this.textWriter == null)
				{
					if (this.filePath == null)
					{
						throw new ArgumentException("Could not execute writing operation since the path is not specified!");
					}
					this.textWriter = new StreamWriter(this.filePath, false, Encoding.Default);
				}

				for (var i = 0; i < line.Length; i++)
				{
					if (line[i] == null)
					{
						line[i] = "\"\"";
					}
					else if (line[i].Contains("\""))
					{
						line[i] = line[i].Replace("\"", "\"\"");
						line[i] = "\"" + line[i] + "\"";
					}
					else if (line[i].Contains(this.delimiter.ToString()))
					{
						line[i] = "\"" + line[i] + "\"";
					}
					else if (string.IsNullOrEmpty(line[i]))
					{
						line[i] = "\"\"";
					}
				}

				this.textWriter.WriteLine(string.Join(this.delimiter.ToString(), line));
				//wegen der Spezialfälle wie Debuggen oder das Auftreten eines Fehlers zwischenKonstruktor- und Dekonstruktor, soll die Datei aktuell gehalten werden.
				this.textWriter.Flush();
			}
		}

        /// <summary>
        /// Reads all lines of the file
        /// </summary>
        /// <returns>All lines of the file</returns>
        public IEnumerable<string[]> ReadAll()
		{
			foreach (var line in this)
			{
				yield return line;
			}
		}

		/// <summary>
		/// Reads one line from the file
		/// </summary>
		/// <returns>One line of the file</returns>
		public string[] ReadLine()
		{
			lock (this.threadLock)
			{
				if (this.textReader == null)
				{
					if (this.filePath == null)
					{
						throw new ArgumentException("Could not execute reading operation since the path is not specified!");
					}

					this.textReader = new StreamReader(this.filePath);
				}

				//gibt die Zeile(n) bis zum ersten Vorkommen von '\r', '\n', or "\r\n",
				String line = this.textReader.ReadLine();

				if (line == null)
				{
					return null;
				}

				var items = new List<string>();

				int quoteFreeStart = 0;

				// '"' characters position list
				var quotationMarks = new List<int>();
				if (line.Length > 0)
				{
					char[] searchedChars = new[] { '"', this.delimiter };

					//finds the first position of a quote or the delimiter
					int currentIndex = line.IndexOfAny(searchedChars);
					while (currentIndex<line.Length)
					{
						if (currentIndex < 0)
						{
							//this means, there is no more delimiter or quote in the line
							if (quoteFreeStart >= line.Length)
							{
								items.Add(string.Empty);
								break;
							}
							if (line[line.Length - 1] == this.delimiter)
							{
								items.Add(line.Substring(quoteFreeStart, line.Length - 1 - quoteFreeStart));
								items.Add(string.Empty);
								break;
							}
							items.Add(line.Substring(quoteFreeStart, line.Length - quoteFreeStart));
							break;
						}


                        //any match with the delimiter
						if (line[currentIndex] == this.delimiter)
						{
							if (quotationMarks.Count % 2 == 0)
							{
								//add the quote free substring until the delimiter
							items.Add(line.Substring(quoteFreeStart, currentIndex - quoteFreeStart));
							quoteFreeStart = currentIndex + 1;
							}
						}
						else
						{
							//collects '"' character positions
							quotationMarks.Add(currentIndex);
						}
						//find the next quote or delimiter
						currentIndex = line.IndexOfAny(searchedChars, currentIndex + 1);
					}
				}
				else
				{
					items.Add(string.Empty);
				}

				for (var i = 0; i < items.Count; i++)
				{
					if (items[i].StartsWith("\"", System.StringComparison.Ordinal))
					{
						if (items[i].EndsWith("\"", System.StringComparison.Ordinal))
						{
							items[i] = items[i].Substring(1, items[i].Length - 2);
						}
						else
						{
							throw new CsvParsingException("ERROR in " + this.filePath + ": field starts with \", but doesn't end with \"");
						}
					}

					if (items[i].Length > 0)
					{
						int pos = items[i].IndexOf('"', 0, items[i].Length - 1);
						while (pos > 0)
						{
							if (items[i][++pos] != '"')
							{
								throw new CsvParsingException("ERROR in " + this.filePath + ": found single quote in field");
							}
							pos = items[i].IndexOf('"', pos + 1, items[i].Length - pos - 1);
						}

						items[i] = items[i].Replace("\"\"", "\"");
					}

				}
				return items.ToArray();
			}
		}
		#endregion public methods

		#region IEnumerable Members

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator<string[]> GetEnumerator()
		{
			return new CsvFileEnumerator(this);
		}

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
		/// </returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// free managed resources
				this.Close();
			}
		}

		#endregion IDisposable Members

		#region CsvFileEnumerator
		/// <summary>
		/// Enumerator for the content of one csv-file
		/// </summary>
		private class CsvFileEnumerator : IEnumerator<string[]>
		{
			#region classattributes
			private CsvFile file;
			private string[] currentLine;
			#endregion classattributes

			#region c'tors
			/// <summary>
			/// Initializes a new instance of the <see cref="CsvFileEnumerator"/> class.
			/// </summary>
			/// <param name="file">The file.</param>
			public CsvFileEnumerator(CsvFile file)
			{
				this.file = file;
			}
			#endregion c'tors

			#region IEnumerator<string[]> Members

			/// <summary>
			/// Gets the element in the collection at the current position of the enumerator.
			/// </summary>
			/// <returns>
			/// The element in the collection at the current position of the enumerator.
			/// </returns>
			public string[] Current
			{
				get { return this.currentLine; }
			}
			#endregion

			#region IEnumerator<string[]> Members

			public bool MoveNext()
			{
				if (this.file.EndOfFileReading == true)
				{
					//rewind, so that the file can be enumerated again
					this.file.textReader.Close();
					this.file.textReader = null;
					return false;
				}
				
				this.currentLine = this.file.ReadLine();

				if (this.currentLine == null)
				{
					return false;
				}


				return true;
			}

			public void Reset()
			{
				this.file.Close();
			}

			#endregion

			#region IDisposable Members

			void IDisposable.Dispose()
			{
			}

			#endregion

			#region IEnumerator Members

			object System.Collections.IEnumerator.Current
			{
				get { return this.Current; }
			}

			#endregion
		}
		#endregion CsvFileEnumerator
	}

	[Serializable]
	public class CsvParsingException : IOException
	{
		public CsvParsingException() 
		{ 
		}

		public CsvParsingException(string message) : base(message) 
		{ 
		}

		public CsvParsingException(string message, Exception innerException) : base(message, innerException) 
		{ 
		}

		protected CsvParsingException(SerializationInfo info, StreamingContext context) : base(info, context) 
		{ 
		}
	}
}
