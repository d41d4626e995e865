/*
 * Holds one bulge finding from a sidewall scan. The constructor copies the peak swing, its source
 * waveform, sensor, angle and radial position, two upper limits and region data into the inherited
 * ProcessingResult fields. Draw then places a marker for it on a scan view. Nominal and both lower
 * limits are set to NaN, so only the high limits carry values.
 */
using ScanDataLib;
using Newtonsoft.Json;

namespace TorveTra
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BulgeProcessingResult : ProcessingResult
    {
        /// <summary>
        /// Tag stored in m_processing_result_type by the constructor, marking which kind of result
        /// this is.
        /// </summary>
        public const string RESULT_TYPE = "BulgeProcessingResult";
        public BulgeProcessingResult() { }
        public BulgeProcessingResult(MeasurementType measurement_type, string name, double angle_pos, double radial_pos, float magnitude, float[] waveform, double limit_1, double limit_2, int sensor_number, int region_index, string region_name)
        {
            m_magnitude = magnitude;                                        //max swing from averaged waveform
            m_waveform = waveform;                                          //waveform that was used to calculate this magnitude
            m_sensor_number = sensor_number;
            m_name = name;
            m_x_location = angle_pos;
            m_y_location = radial_pos;
            m_nominal = double.NaN;
            m_limit_1_high = limit_1;                                       //values of limit for bounds checking
            m_limit_2_high = limit_2;
            m_processing_result_type = RESULT_TYPE;
            m_region_index = region_index;
            m_region_name = region_name;
            // No harmonics are attached to a bulge result, unlike the LRO and wobble results.
            m_harmonics = null;
            m_limit_1_low = double.NaN;
            m_limit_2_low = double.NaN;
            m_measurement_type = measurement_type;
        }

        /// <summary>
        /// Marks the result at its angle and radius. When flipped, the angle is mirrored as 360
        /// minus itself, so 90 becomes 270 and 0 becomes 360.
        /// </summary>
        public override void Draw(IProcessingResultDraw draw, ScanData scan, int count, bool flipped, bool selected)
        {
            double result_x = m_x_location;
            if (flipped == true)
            {
                result_x = -result_x + 360;
            }
            draw.AddResultIndicator(result_x, m_y_location, selected);
        }
    }
}
