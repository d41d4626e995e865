/*
 * Holds a runout result that, besides the shared ProcessingResult fields, keeps the runout
 * waveform, its harmonics and a flag deciding whether it is drawn. Serialize writes it as a
 * length-prefixed block wrapping the JSON of its opted-in members. Deserialize reads the same
 * layout back and fills this instance from the JSON, so the two methods must change together. Draw
 * plots the runout waveform as a band between two dashed circles and marks the result's own angle
 * on it.
 */
using ScanDataLib;
using Newtonsoft.Json;
using System;

namespace TorveTra
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LROProcessingResult : ProcessingResult
    {
        public const string RESULT_TYPE = "LROProcessingResult";

        /// <summary>
        /// magic number identifying a serialized LRO result
        /// </summary>
        public int LRO_RESULT_MAGIC_NUMBER = MagicNumberUtil.B("LROR");

        /// <summary>
        /// Runout trace plotted by Draw, one sample per equal angle step; it is kept separately
        /// from m_waveform.
        /// </summary>
        [JsonProperty]
        private float[] m_runout_waveform;
        /// <summary>
        /// When false, Draw produces nothing for this result.
        /// </summary>
        [JsonProperty]
        private bool m_draw_waveform_result;

        public LROProcessingResult() { }
        public LROProcessingResult(MeasurementType measurement_type, string name, double angle_pos, double radial_pos, float magnitude, float[] runout_waveform, float[] waveform, double limit_1, double limit_2, int sensor_number, int region_index, string region_name, Harmonic[] harmonics, bool draw_waveform_result)
        {
            m_magnitude = magnitude;
            m_runout_waveform = runout_waveform;
            m_name = name;
            m_sensor_number = sensor_number;
            m_x_location = angle_pos;
            m_y_location = radial_pos;
            m_limit_1_high = limit_1;                                       //values of limit for bounds checking
            m_limit_2_high = limit_2;
            m_processing_result_type = RESULT_TYPE;
            m_waveform = waveform;                                          
            m_region_index = region_index;
            m_region_name = region_name;
            m_harmonics = harmonics;
            m_limit_1_low = double.NaN;
            m_limit_2_low = double.NaN;
            m_nominal = double.NaN;
            m_draw_waveform_result = draw_waveform_result;
            m_measurement_type = measurement_type;
        }

        public override void Serialize(System.IO.Stream s)
        {
            // Layout is tag, 4-byte block length, JSON tag, JSON character count, then JSON
            // characters. The stream must be seekable because the length is filled in afterwards.
            var dump = new System.IO.BinaryWriter(s);

            dump.Write(LRO_RESULT_MAGIC_NUMBER);                        //We will write the block size after writing, to signal the data length
            var blockstart_position = s.Position;
            // Skips the 4 length bytes, which are filled in once the block's size is known.
            s.Seek(4, System.IO.SeekOrigin.Current);
            var jsonstart_position = s.Position;
            var jsondata = Newtonsoft.Json.JsonConvert.SerializeObject(this).ToCharArray();
            dump.Write(MagicNumberUtil.JSON_MAGIC_NUMBER);
            dump.Write(jsondata.Length);
            dump.Write(jsondata);

            var blockend_position = s.Position;
            // The block length counts everything after the length field: the JSON tag, the count
            // and the encoded characters, that is 8 plus the encoded byte count.
            var block_length = (int)(blockend_position - jsonstart_position);

            // Seeks back to write the length, then returns to the block end so the next writer
            // continues after this block.
            s.Seek(blockstart_position, System.IO.SeekOrigin.Begin);
            dump.Write(block_length);

            s.Seek(blockend_position, System.IO.SeekOrigin.Begin);

        }
        public override void Deserialize(System.IO.Stream s)
        {
            var reader = new System.IO.BinaryReader(s);

            // Reads the same layout. The JSON is read by its character count and merged into this
            // instance's existing fields by PopulateObject.
            if (reader.ReadInt32() != LRO_RESULT_MAGIC_NUMBER)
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
            if (m_draw_waveform_result)
            {
                double radius_outer = scan.Y1;
                // Both trace circles are set from the outer radius, at 80% and 60% of it.
                double radius_outer_mid = radius_outer * 0.8;
                double radius_inner_mid = radius_outer * 0.6;

                //draw two circles to show boundaries of this result
                draw.DrawDashedCircle(System.Drawing.Color.FromArgb(255, 233, 22, 43), 1, radius_outer_mid);
                draw.DrawDashedCircle(System.Drawing.Color.FromArgb(255, 233, 22, 43), 1, radius_inner_mid);

                // The band between the circles is 20% of the outer radius wide and spans plus and
                // minus m_limit_2_high, so result_ratio maps a waveform value to a radius. With Y1
                // = 100 and limit 2 = 5: width 20, height 10, ratio 2, mid 70, so 5 lands on the
                // 80 circle and -5 on the 60 circle.
                double result_width = radius_outer_mid - radius_inner_mid;
                double result_height = m_limit_2_high * 2;
                double result_ratio = result_width / result_height;

                double pos_angle = m_x_location;
                double angle_range = 360;

                if (flipped == true)
                {
                    pos_angle = -pos_angle + 360;
                    // Flipping mirrors the marker angle and makes the trace run the other way
                    // round by using a negative angle range.
                    angle_range = -360;
                }
                double result_mid = (radius_outer_mid + radius_inner_mid) / 2;
                //************* DRAW LRO RESULT
                if (m_runout_waveform != null)
                {
                    // Joins each sample to the next. Stopping one short means no segment runs from
                    // the last sample back to the first. With 360 samples each step is 1 degree.
                    for (int i = 0; i < m_runout_waveform.Length - 1; i++)
                    {
                        double pt1_radius = m_runout_waveform[i];
                        double pt1_angle = angle_range / m_runout_waveform.Length * (i);
                        double pt1_end = pt1_radius * result_ratio + result_mid;

                        double pt2_radius = m_runout_waveform[i + 1];
                        double pt2_angle = angle_range / m_runout_waveform.Length * (i + 1);
                        double pt2_end = pt2_radius * result_ratio + result_mid;

                        draw.DrawLine(System.Drawing.Color.FromArgb(255, 233, 22, 43), 1, pt1_angle, pt1_end, pt2_angle, pt2_end);
                    }
                    //draw little indicator at the point on the result that we correspond to
                    var lro_result_pt_y = m_runout_waveform[(int)scan.ConvertAnglePosToColumn(m_x_location)] * result_ratio + result_mid;
                    // The marker's height comes from the sample at the column the scan maps the
                    // unflipped m_x_location to, while its angle uses the possibly mirrored
                    // pos_angle.
                    draw.AddResultIndicator(pos_angle, lro_result_pt_y, selected);
                }
            }

        }

    }

}
