/*
 * Reads a delimited text file into a list of string arrays, one array per line, and writes such a
 * list back out. Failures come back as an Error value instead of an exception. Each shorter
 * overload fills in the default encoding's web name and a comma, then calls the four-argument
 * version.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace PrinterCalibration
{
    class CCsv
    {
        public enum Error
        {
            OK = 0,
            CsvReadFailure,
            CsvWriteFailure
        }

        public Error ReadCsvFile(out List<string[]> dataList, string src)
        {
            return this.ReadCsvFile(out dataList, src, System.Text.Encoding.Default.WebName, ",");
        }

        public Error ReadCsvFile(out List<string[]> dataList, string src, string encoding)
        {
            return this.ReadCsvFile(out dataList, src, encoding, ",");
        }

        /// <summary>
        /// dataList is assigned before the try, so the out parameter is set on every path. After a
        /// failure it holds the rows read before the error.
        /// </summary>
        public Error ReadCsvFile(out List<string[]> dataList, string src, string encoding, string delimiter)
        {
            dataList = new List<string[]>();
            StreamReader sr = null;

            try
            {
                sr = new StreamReader(src, Encoding.GetEncoding(encoding));

                string line = String.Empty;
                // Each character of delimiter splits on its own, so "; " breaks a line at either a
                // semicolon or a space. Quotes get no special handling, so a quoted field holding
                // the delimiter is split too.
                char[] delimiterChar = delimiter.ToCharArray();
                while ((line = sr.ReadLine()) != null)
                {
                    string[] lines = line.Split(delimiterChar);
                    dataList.Add(lines);
                }
            }
            catch
            {
                // Any exception, such as a missing file or an unknown encoding name, becomes
                // CsvReadFailure.
                return Error.CsvReadFailure;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }

            return Error.OK;
        }

        public Error WriteCsvFile(List<string[]> dataList, string dst)
        {
            return this.WriteCsvFile(dataList, dst, System.Text.Encoding.Default.WebName, ",");
        }

        public Error WriteCsvFile(List<string[]> dataList, string dst, string encoding)
        {
            return this.WriteCsvFile(dataList, dst, encoding, ",");
        }

        public Error WriteCsvFile(List<string[]> dataList, string dst, string encoding, string delimiter)
        {
            StreamWriter sw = null;

            try
            {
                // false makes an existing file at dst be overwritten rather than appended to.
                sw = new StreamWriter(dst, false, Encoding.GetEncoding(encoding));
                
                for (int lines = 0; lines < dataList.Count; lines++)
                {
                    string line = String.Empty;
                    // The whole delimiter string goes between columns but not after the last one.
                    // So {"a","b","c"} with "," writes "a,b,c", and an empty row writes an empty
                    // line.
                    for (int column = 0; column < dataList[lines].Length; column++)
                    {
                        line += dataList[lines][column];
                        if (column != dataList[lines].Length - 1)
                        {
                            line += delimiter;
                        }
                    }
                    sw.WriteLine(line);
                }
            }
            catch
            {
                return Error.CsvWriteFailure;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }

            return Error.OK;
        }
    }
}
