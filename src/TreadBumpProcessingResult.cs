/*
 * Stores a tread bump measurement with a position, a one-sided upper tolerance and its waveform,
 * and draws nothing.
 */
using System;
using Newtonsoft.Json;
using ScanDataLib;

namespace TorveTra
{
	[JsonObject(MemberSerialization.OptIn)]
	public class TreadBumpProcessingResult : ProcessingResult
	{
		/// <summary>
		/// This is the same string that DefaultSidewallFilter.GetProcessingResult maps to a new
		/// BulgeProcessingResult.
		/// </summary>
		public const string RESULT_TYPE = "BulgeProcessingResult";

		public TreadBumpProcessingResult() { }

		public TreadBumpProcessingResult(MeasurementType measurement_type, string name, double angle_pos, double radial_pos, float magnitude, float[] waveform, double limit_1, double limit_2, int region_index, string region_name)
		{
			m_magnitude = magnitude;
			m_waveform = waveform;
			m_name = name;
			m_x_location = angle_pos;
			m_y_location = radial_pos;
			// The sensor number is always 2 whatever the input, and the nominal and lower limits
			// are NaN.
			m_sensor_number = 2;
			m_nominal = Double.NaN;
			m_limit_1_low = Double.NaN;
			m_limit_2_low = Double.NaN;
			m_limit_1_high = limit_1;
			m_limit_2_high = limit_2;
			m_processing_result_type = RESULT_TYPE;
			m_region_index = region_index;
			m_region_name = region_name;
			m_harmonics = null;
			m_measurement_type = measurement_type;
		}

		public override void Draw(IProcessingResultDraw draw, ScanData scan, int count, bool flipped, bool selected)
		{
		}
	}
}
