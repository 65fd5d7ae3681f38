/*
 * Collects delimiter-joined rows in memory, appends them to Outfile in batches, and can split such
 * a file back into fields. Write and WriteLine both cache one joined row. WriteLine also counts
 * rows and saves once the count reaches WriteLinesToFile, while Flush saves whatever is cached.
 * Outfile must be set before the first save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace GarneVo.Basic {
  public class CsvWriter {
    #region Ab-und zumie√üende Member
    public string Outfile { get; set; }
    public string Delimiter { get; set; }
    public int WriteLinesToFile { get; set; }

    List<string> Cache { get; set; }
    int LineCounter { get; set; }
    const int DefaultLineCount = 10;
    const string DefaultDelimater = ";";
    #endregion

    #region Singleton
    private static CsvWriter _instance;

    public static CsvWriter Instance {
      get {
        if (_instance != null) {
          return _instance;
        } else {
          return _instance = new CsvWriter();
        }
      }
    }
    #endregion

    #region Konstruktor
    public CsvWriter() {
      Outfile = string.Empty;
      Delimiter = DefaultDelimater;
      WriteLinesToFile = DefaultLineCount;

      Cache = new List<string>();
      LineCounter = 0;
    }

    public CsvWriter(string outfile) {
      Outfile = outfile;
      Delimiter = DefaultDelimater;
      WriteLinesToFile = DefaultLineCount;

      Cache = new List<string>();
      LineCounter = 0;
    }

    public CsvWriter(string outfile, string delimiter) {
      Outfile = outfile;
      Delimiter = delimiter;
      WriteLinesToFile = DefaultLineCount;

      Cache = new List<string>();
      LineCounter = 0;
    }
    #endregion

    /// <summary>
    /// Returns to the parameterless-constructor state, and cached rows not yet saved are discarded.
    /// </summary>
    public void ResetWriter() {
      Outfile = string.Empty;
      Delimiter = DefaultDelimater;
      WriteLinesToFile = DefaultLineCount;

      Cache.Clear();
      LineCounter = 0;
    }

    /// <summary>
    /// The entry is still saved as its own line, but it does not advance LineCounter, so it does
    /// not bring the automatic save closer.
    /// </summary>
    public void Write(params object[] value) {
      Cache.Add(ConvertToCsvString(value));
    }

    public void WriteLine(params object[] value) {
      Cache.Add(ConvertToCsvString(value));
      ++LineCounter;
      if (LineCounter == WriteLinesToFile) {
        SaveFile();
      }
    }

    /// <summary>
    /// Appends each value plus the delimiter, then trims the last delimiter. For example, (1, "a",
    /// null) with ";" builds "1;a;;" and returns "1;a;", since null becomes an empty field.
    /// </summary>
    private string ConvertToCsvString(params object[] value) {
      StringBuilder line = new StringBuilder();
      foreach (var s in value) {
        line.Append(Convert.ToString(s) + Delimiter);
      }
      string result = line.ToString();
      if (result.EndsWith(Delimiter)) {
        result = result.Substring(0, result.Length - Delimiter.Length);
      }
      return result;
    }

    public void Flush() {
      var LineCount = WriteLinesToFile;
      WriteLinesToFile = Cache.Count;
      SaveFile();
      WriteLinesToFile = LineCount;
    }

    /// <summary>
    /// Opens Outfile in append mode, creating it if missing. The cache and counter are reset only
    /// after the writer closes.
    /// </summary>
    private void SaveFile() {
      // Append
      var writer = new StreamWriter(Outfile, true);
      for (var lineNumber = 0; lineNumber < Cache.Count; lineNumber++) {
        writer.WriteLine(Cache[lineNumber]);
      }
      writer.Close();

      Cache.Clear();
      LineCounter = 0;
    }

    /// <summary>
    /// Splits each line on any single character of Delimiter, with no quote handling. Any
    /// exception, such as a missing file, yields null instead of a list.
    /// </summary>
    public List<string[]> ParseCsv(string file) {
      List<String[]> result = new List<string[]>();

      try {
        using (StreamReader sr = new StreamReader(file)) {
          String line;
          while ((line = sr.ReadLine()) != null) {
            string[] values = line.Split(Delimiter.ToCharArray());
            result.Add(values);
          }
        }
      } catch (Exception) {
        return null;
      }

      return result;
    }
  }
}
