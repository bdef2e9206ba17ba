/*
 * Loads and saves a DataSet as XML with its schema embedded. Each method reports success as a bool
 * and logs any exception instead of letting it reach the caller.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

namespace Util
{
	public class DataSetHelper
	{
		private static readonly Log m_log = LogManager.GetLogger("Util.DataSetHelper");

		public static bool ReadDataSetFromFile(ref DataSet dataset, string filepath)
		{
			try
			{
				var file = new FileStream(filepath, FileMode.Open, FileAccess.Read);
				// The reader refuses DTDs and has no resolver, so it fetches no external entities
				// or documents named in the file.
				var reader = new XmlTextReader(file)
				{
					DtdProcessing = DtdProcessing.Prohibit,
					XmlResolver = null
				};
				// ReadSchema builds the tables and columns from the inline schema that
				// WriteDataSetToFile writes with WriteSchema.
				dataset.ReadXml(reader, XmlReadMode.ReadSchema);
				reader.Close();
				return true;
			}
			catch (Exception ex)
			{
				m_log.Error("DataSetHelper.ReadDataSetFromFile", string.Format("Failed to read dataset from file {0}.", filepath), ex);
			}
			// Reached after any exception, such as a missing file or malformed XML, which has
			// already been logged.
			return false;
		}
		public static bool WriteDataSetToFile(DataSet dataset, string filepath)
		{
            try
            {
                var file = new FileStream(filepath, FileMode.Create);
                // Encoding.Unicode writes the file as UTF-16, indented for readability.
                var writer = new XmlTextWriter(file, Encoding.Unicode)
                {
                    Formatting = Formatting.Indented
                };

                dataset.WriteXml(writer, XmlWriteMode.WriteSchema);
                writer.Close();
				return true;
			}
			catch (Exception ex)
			{
                m_log.Error("DataSetHelper.WriteDataSetToFile", string.Format("Failed to write dataset to file {0}.", filepath), ex);
			}
			return false;
		}
	}
}
