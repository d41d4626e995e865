/*
 * Holds one circumference measurement with a two-sided tolerance band, and writes it to and reads
 * it from a stream as a tagged, length-prefixed JSON block. The constructor fills the inherited
 * result fields. Serialize and Deserialize share one layout: this type's magic number, a 4-byte
 * byte count, the JSON magic number, a character count, then the JSON characters. Draw renders
 * nothing for this result.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using ScanDataLib;
using static ScanDataLib.MagicNumberUtil;

namespace TorveTra
{
	[JsonObject(MemberSerialization.OptIn)]
	public class CircumferenceProcessingResult : ProcessingResult
	{
		public const string RESULT_TYPE = "CircumferenceProcessingResult";
		/// <summary>
		/// This is computed per instance rather than being const. It has no JsonProperty attribute,
		/// so opt-in serialization leaves it out of the JSON.
		/// </summary>
		public int CIRCUMFERENCE_RESULT_MAGIC_NUMBER = B("CCOR");

		public CircumferenceProcessingResult(){ }

		public CircumferenceProcessingResult(MeasurementType measurement_type, string name, double nominal, float magnitude, float[] waveform, double limit_1_low, double limit_2_low, double limit_1_high, double limit_2_high, int region_index, string region_name)
		{
			m_magnitude = magnitude;
			m_name = name;
			m_sensor_number = 2;
			// NaN in both fields means the result has no angular or radial position on the scan.
			m_x_location = Double.NaN;
			m_y_location = Double.NaN;
			m_nominal = nominal;
			m_limit_1_low = limit_1_low;
			m_limit_2_low = limit_2_low;
			m_limit_1_high = limit_1_high;
			m_limit_2_high = limit_2_high;
			m_processing_result_type = RESULT_TYPE;
			m_waveform = waveform;
			m_region_index = region_index;
			m_region_name = region_name;
			m_harmonics = null;
			m_measurement_type = measurement_type;
		}

		public override void Serialize(Stream s)
		{
			BinaryWriter writer = new BinaryWriter(s);
			writer.Write(CIRCUMFERENCE_RESULT_MAGIC_NUMBER);

			// The stream must be seekable, because the placeholder reserved next is written over
			// once the body size is known.
			var length_pos = s.Position;
			s.Seek(4, SeekOrigin.Current); //reserve space in the file for the length

			long data_start_pos = s.Position;

			char[] c_array = JsonConvert.SerializeObject(this).ToCharArray();
			writer.Write(JSON_MAGIC_NUMBER);
			writer.Write(c_array.Length); //length of the regular string
			writer.Write(c_array);

			long data_end_pos = s.Position;
			// This counts bytes, not characters: 100 ASCII JSON characters give 4 + 4 + 100 = 108.
			long length = data_end_pos - data_start_pos;

			s.Seek(length_pos, SeekOrigin.Begin);
			writer.Write((Int32)length);
			s.Seek(data_end_pos, SeekOrigin.Begin);
		}

		public override void Deserialize(Stream s)
		{
			BinaryReader reader = new BinaryReader(s);

			int magic = reader.ReadInt32();
			if (magic != CIRCUMFERENCE_RESULT_MAGIC_NUMBER)
			{
				throw new Exception("Recipe magic number does not match");
			}

			var read_length = reader.ReadInt32();

			int json_check = reader.ReadInt32();
			if (json_check != JSON_MAGIC_NUMBER)
			{
				throw new Exception("JSON data invalid or corrupt!");
			}

			int size = reader.ReadInt32();
			// ReadChars takes a character count, so the end of the JSON is found without the byte
			// count read above.
			string json = new string(reader.ReadChars(size));

			JsonConvert.PopulateObject(json, this);
		}

		public override void Draw(IProcessingResultDraw draw, ScanData scan, int count, bool flipped, bool selected)
		{
		}
	}
}
