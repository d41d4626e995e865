// Stand-in for the host's ScanDataLib.ProcessingResult: the fields every result stores and the
// block layout they are stored in (magic, Int32 length, JSON magic, char count, chars).
using System;
using System.IO;
using Newtonsoft.Json;

namespace ScanDataLib
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class ProcessingResult : IProcessingResult
    {
        public static readonly int RESULT_MAGIC_NUMBER = MagicNumberUtil.B("PRES");

        [JsonProperty]
        public float m_magnitude;
        [JsonProperty]
        public float[] m_waveform;
        [JsonProperty]
        public int m_sensor_number;
        [JsonProperty]
        public string m_name;
        [JsonProperty]
        public double m_x_location;
        [JsonProperty]
        public double m_y_location;
        [JsonProperty]
        public double m_nominal;
        [JsonProperty]
        public double m_limit_1_low;
        [JsonProperty]
        public double m_limit_2_low;
        [JsonProperty]
        public double m_limit_1_high;
        [JsonProperty]
        public double m_limit_2_high;
        [JsonProperty]
        public string m_processing_result_type;
        [JsonProperty]
        public int m_region_index;
        [JsonProperty]
        public string m_region_name;
        [JsonProperty]
        public Harmonic[] m_harmonics;
        [JsonProperty]
        public MeasurementType m_measurement_type;

        public virtual void Serialize(Stream s)
        {
            BinaryWriter writer = new BinaryWriter(s);
            writer.Write(RESULT_MAGIC_NUMBER);

            long length_pos = s.Position;
            s.Seek(sizeof(int), SeekOrigin.Current); //filled in once the length is known
            long data_start_pos = s.Position;

            char[] json = JsonConvert.SerializeObject(this).ToCharArray();
            writer.Write(MagicNumberUtil.JSON_MAGIC_NUMBER);
            writer.Write(json.Length);
            writer.Write(json);

            long data_end_pos = s.Position;
            s.Seek(length_pos, SeekOrigin.Begin);
            writer.Write((Int32)(data_end_pos - data_start_pos));
            s.Seek(data_end_pos, SeekOrigin.Begin);
        }

        public virtual void Deserialize(Stream s)
        {
            BinaryReader reader = new BinaryReader(s);
            if (reader.ReadInt32() != RESULT_MAGIC_NUMBER)
            {
                throw new Exception("Result magic number does not match");
            }
            reader.ReadInt32(); //length
            if (reader.ReadInt32() != MagicNumberUtil.JSON_MAGIC_NUMBER)
            {
                throw new Exception("JSON data invalid or corrupt!");
            }
            int count = reader.ReadInt32();
            JsonConvert.PopulateObject(new string(reader.ReadChars(count)), this);
        }

        public abstract void Draw(IProcessingResultDraw draw, ScanData scan, int count, bool flipped, bool selected);
    }
}
