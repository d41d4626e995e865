// Stand-in for the maker's Util library: filter radii as encoder ticks, and the unit conversions
// of the settings controls. Values inside the filters are microns.
using System;

namespace Util
{
    public static class Util
    {
        /// <summary>
        /// Encoder ticks per revolution, so the number of columns of a scan.
        /// </summary>
        public const int ENCODER_TICKS_PER_REVOLUTION = 1024;

        /// <summary>
        /// A filter radius (arc length, microns) at a radial position (microns) as encoder ticks.
        /// </summary>
        public static int ConvertFilterRadiusToEncoderTicks(double avg_radius, double radius)
        {
            return (int)Math.Round(radius / (2 * Math.PI * avg_radius) * ENCODER_TICKS_PER_REVOLUTION);
        }
    }

    /// <summary>
    /// Converts microns to and from the shown unit, "mm" or "inch".
    /// </summary>
    public class GenericUnitConverter
    {
        public string m_current_measurement_type;

        public GenericUnitConverter(string units)
        {
            m_current_measurement_type = units;
        }

        private double MicronsPerUnit()
        {
            return m_current_measurement_type == "inch" ? 25400.0 : 1000.0;
        }

        public double ConvertTo(double microns)
        {
            return microns / MicronsPerUnit();
        }

        public double ConvertToNoUnit(double microns)
        {
            return ConvertTo(microns);
        }

        /// <summary>
        /// Parses text in the shown unit; false when it is not a number.
        /// </summary>
        public bool ConvertFrom(string text, out double microns)
        {
            double value;
            bool valid = double.TryParse(text, out value);
            microns = value * MicronsPerUnit();
            return valid;
        }

        public double ConvertFrom(string text)
        {
            return double.Parse(text) * MicronsPerUnit();
        }

        /// <summary>
        /// The degrees that an arc of that many microns spans at the radial position.
        /// </summary>
        public double ConvertToDegreesFromMicrons(double radial_position, double microns)
        {
            return microns * 360.0 / (2 * Math.PI * radial_position);
        }

        /// <summary>
        /// Parses degrees and gives the microns of that arc at the radial position; false when the
        /// text is not a number.
        /// </summary>
        public bool ConvertFromDegreesToUnit(double radial_position, string text, ref double microns)
        {
            double degrees;
            if (!double.TryParse(text, out degrees))
            {
                return false;
            }
            microns = degrees / 360.0 * 2 * Math.PI * radial_position;
            return true;
        }
    }
}
