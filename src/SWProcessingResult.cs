using System;
using System.IO;

using Newtonsoft.Json;

using ScanDataLib;


namespace TorveTra
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SWProcessingResult : ProcessingResult
    {
        /// <summary>
        /// Compared against the first int of the stream on Deserialize, so the tag must stay the
        /// same for stored data to load.
        /// </summary>
        public int SW_RESULT_MAGIC_NUMBER = MagicNumberUtil.B("SWPR");
        public const string RESULT_TYPE = "SWProcessingResult";

        public SWProcessingResult()
        {
        }

        public SWProcessingResult( MeasurementType measurement_type
                        ,string name
                        ,double nominal
                        ,float magnitude
                        ,double limit_1_high
                        ,double limit_2_high
                        ,double limit_1_low
                        ,double limit_2_low )
        {
            m_magnitude = magnitude;
            m_name = name;
            m_limit_1_high = limit_1_high;
            m_limit_2_high = limit_2_high;
            m_limit_1_low = limit_1_low;
            m_limit_2_low = limit_2_low;
            m_nominal = nominal;
            m_processing_result_type = RESULT_TYPE;
            m_measurement_type = measurement_type;
        }

        /// <summary>
        /// Layout: magic number, int32 size, "JSON" tag, int32 char count, then the chars. The size
        /// covers everything from the tag through the last char and is backfilled once it is known.
        /// </summary>
        public override void Serialize(Stream s)
        {
            BinaryWriter writer = new BinaryWriter (s);

            //write the magic number to the start of the stream
            writer.Write(SW_RESULT_MAGIC_NUMBER);

            //store the offset to the size
            long size_offset = s.Position;

            //seek forward past where we are going to put the size value
            //we will come back and fill this in later
            s.Seek(sizeof(int),SeekOrigin.Current);

            //store the offset to where the JSON blob will start
            long start_offset = s.Position;

            //Serialize the JSON Object
            string value = JsonConvert.SerializeObject(this);
            // BinaryWriter encodes the chars as UTF-8. The count written is the char count, which
            // ReadChars consumes on the reading side, so the two sides match by chars rather than
            // bytes.
            char []value_ascii = value.ToCharArray();

            //write the data type, length and data
            writer.Write(MagicNumberUtil.JSON_MAGIC_NUMBER);
            writer.Write(value_ascii.Length);
            writer.Write(value_ascii);

            //store where we are now
            long end_offset = s.Position;

            //calculate the size
            long data_size = end_offset - start_offset;

            //seek back to data size field
            s.Seek(size_offset, SeekOrigin.Begin);

            //write the size int
            writer.Write((Int32)data_size);
            
            //seek back to end
            s.Seek(end_offset, SeekOrigin.Begin);

            return;
        }

        public override void Deserialize(Stream s)
        {
            BinaryReader reader = new BinaryReader (s);

            int magic_number_temp = reader.ReadInt32();

            if (magic_number_temp != SW_RESULT_MAGIC_NUMBER) throw new Exception("Recipe magic number does not match");

            // The size is read only to advance past its field; the char count below drives the
            // read.
            int size = reader.ReadInt32();

            int json_magic_temp = reader.ReadInt32();

            if (json_magic_temp != MagicNumberUtil.JSON_MAGIC_NUMBER) throw new Exception("JSON data invalid or corrupt!");

            int count_temp = reader.ReadInt32();

            //convert to string
            string buffer = new string (reader.ReadChars(count_temp));

            // Fields are populated onto this existing instance, so members absent from the JSON
            // keep their current values.
            JsonConvert.PopulateObject(buffer, this);

        }

        /// <summary>
        /// Intentionally draws nothing for this result type.
        /// </summary>
        public override void Draw(  IProcessingResultDraw draw
                                     ,ScanData scan
                                     ,int count
                                     ,bool flipped
                                     ,bool selected)
        {
            
        }
    }
}
