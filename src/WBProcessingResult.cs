/*
 * Holds a wobble result computed for both sensors together, with its waveform and harmonics stored
 * in the base ProcessingResult fields. Serialize and Deserialize use the same block layout as the
 * LRO result, under the wobble tag: tag, filled-in block length, JSON tag, character count and
 * JSON text. Draw is empty, so this result adds nothing to the scan view.
 */
using ScanDataLib;
using Newtonsoft.Json;
using System;

namespace TorveTra
{
    [JsonObject(MemberSerialization.OptIn)]
    public class WBProcessingResult: ProcessingResult
    {
        public const string RESULT_TYPE = "WBProcessingResult";

        /// <summary>
        /// magic number identifying a serialized wobble result
        /// </summary>
        public int WB_RESULT_MAGIC_NUMBER = MagicNumberUtil.B("WBPR");

        public WBProcessingResult() { }
        public WBProcessingResult(MeasurementType measurement_type, string name, double angle_pos, double radial_pos, float magnitude, float[] runout_waveform, double limit_1, double limit_2, int region_index, string region_name, Harmonic[] harmonics)
        {
            m_magnitude = magnitude;
            m_name = name;
            m_limit_1_high = limit_1;                                       //values of limit for bounds checking
            m_limit_2_high = limit_2;
            m_processing_result_type = RESULT_TYPE;
            m_waveform = runout_waveform;                                  //waveform of the filter
            m_sensor_number = 0;                                            //The filter is for both sensors so we are not adding a sensor specifier--nothing magic about 0 here
            m_region_index = region_index;
            m_region_name = region_name;
            m_harmonics = harmonics;
            m_x_location = angle_pos;
            m_y_location = radial_pos;
            m_limit_1_low = double.NaN;
            m_limit_2_low = double.NaN;
            m_nominal = double.NaN;
            m_measurement_type = measurement_type;
        }

        /// <summary>
        /// Keep in step with Deserialize below; any change to the field order breaks reading of
        /// blocks written the other way.
        /// </summary>
        public override void Serialize(System.IO.Stream s)
        {
            // The length slot is reserved and the JSON written, then the writer seeks back to fill
            // in the length and forward again to the end, so the stream must support seeking.
            var dump = new System.IO.BinaryWriter(s);

            dump.Write(WB_RESULT_MAGIC_NUMBER);                         //We will write the block size after writing, to signal the data length
            var blockstart_position = s.Position;
            s.Seek(4, System.IO.SeekOrigin.Current);
            var jsonstart_position = s.Position;
            var jsondata = Newtonsoft.Json.JsonConvert.SerializeObject(this).ToCharArray();
            dump.Write(MagicNumberUtil.JSON_MAGIC_NUMBER);
            dump.Write(jsondata.Length);
            dump.Write(jsondata);

            var blockend_position = s.Position;
            // Example: a 100-character ASCII JSON string gives 4 + 4 + 100 = 108.
            var block_length = (int)(blockend_position - jsonstart_position);

            s.Seek(blockstart_position, System.IO.SeekOrigin.Begin);
            dump.Write(block_length);

            s.Seek(blockend_position, System.IO.SeekOrigin.Begin);

        }
        public override void Deserialize(System.IO.Stream s)
        {
            var reader = new System.IO.BinaryReader(s);

            // Checks both tags before reading. The JSON is read by its character count, and
            // PopulateObject overwrites the opted-in members of this instance.
            if (reader.ReadInt32() != WB_RESULT_MAGIC_NUMBER)
            {
                throw new Exception("Recipe magic number does not match");
            }

            var result_length = reader.ReadInt32();

            //Check our magic number as a reality check
            if (reader.ReadInt32() != MagicNumberUtil.JSON_MAGIC_NUMBER)
            {
                throw new Exception("JSON data invalid or corrupt!");
            }
            var json_length = reader.ReadInt32();
            Newtonsoft.Json.JsonConvert.PopulateObject(new string(reader.ReadChars(json_length)), this);
        }

        public override void Draw(IProcessingResultDraw draw, ScanData scan, int count, bool flipped, bool selected)
        {
        }

    }
}
