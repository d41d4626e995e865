/*
 * Holds a runout result with a one-sided upper limit and its runout waveform, and draws that
 * waveform as a ring in a polar view. Serialize and Deserialize use the tagged, length-prefixed
 * JSON layout with this type's magic number. The three extra fields here are marked for JSON, so
 * they round-trip with the inherited ones. Draw does anything only when the result was built to
 * draw its waveform and has one.
 */
using System;
using System.Drawing;
using System.IO;
using Newtonsoft.Json;
using ScanDataLib;
using static ScanDataLib.MagicNumberUtil;

namespace TorveTra
{
	[JsonObject(MemberSerialization.OptIn)]
	public class RROProcessingResult : ProcessingResult
	{
		public const string RESULT_TYPE = "RROProcessingResult";
		public int RRO_RESULT_MAGIC_NUMBER = B("RROR");

		[JsonProperty]
		private float[] m_runout_waveform;

		[JsonProperty]
		private double m_avg_radius;

		[JsonProperty]
		private bool m_draw_waveform_result;

		public RROProcessingResult() { }

		public RROProcessingResult(MeasurementType measurement_type, string name, double angle_pos, double radial_pos, float magnitude, double avg_radius, float[] runout_waveform, float[] waveform, double limit_1, double limit_2, int region_index, string region_name, Harmonic[] harmonics, bool draw_waveform_result)
		{
			m_magnitude = magnitude;
			m_runout_waveform = runout_waveform;
			m_name = name;
			m_x_location = angle_pos;
			m_y_location = radial_pos;
			m_sensor_number = 2;
			// No nominal or lower limit applies, so NaN fills those fields.
			m_nominal = Double.NaN;
			m_limit_1_high = limit_1;
			m_limit_2_high = limit_2;
			m_limit_1_low = Double.NaN;
			m_limit_2_low = Double.NaN;
			m_processing_result_type = RESULT_TYPE;
			m_waveform = waveform;
			m_avg_radius = avg_radius;
			m_region_index = region_index;
			m_region_name = region_name;
			m_harmonics = harmonics;
			m_draw_waveform_result = draw_waveform_result;
			m_measurement_type = measurement_type;
		}

		public override void Serialize(Stream s)
		{
			BinaryWriter writer = new BinaryWriter(s);
			writer.Write(RRO_RESULT_MAGIC_NUMBER);

			var length_pos = s.Position;
			s.Seek(4, SeekOrigin.Current); //reserve space in the file for the length

			long data_start_pos = s.Position;

			char[] c_array = JsonConvert.SerializeObject(this).ToCharArray();
			writer.Write(JSON_MAGIC_NUMBER);
			writer.Write(c_array.Length); //length of the regular string
			writer.Write(c_array);

			long data_end_pos = s.Position;
			long length = data_end_pos - data_start_pos;

			s.Seek(length_pos, SeekOrigin.Begin);
			writer.Write((Int32)length);
			s.Seek(data_end_pos, SeekOrigin.Begin);
		}

		public override void Deserialize(Stream s)
		{
			BinaryReader reader = new BinaryReader(s);

			int magic = reader.ReadInt32();
			if (magic != RRO_RESULT_MAGIC_NUMBER)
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
			string json = new string(reader.ReadChars(size));

			JsonConvert.PopulateObject(json, this);
		}

		public override void Draw(IProcessingResultDraw draw, ScanData scan, int count, bool flipped, bool selected)
		{
			if (m_draw_waveform_result)
			{
				double avg_radius = draw.GetAverageRadius();
				double full_scale_outside_radius = avg_radius * 1.0;
				// The waveform is drawn in a band from 80% to 100% of the view's average radius,
				// centred on 90%.
				double full_scale_inside_radius = avg_radius * 0.8;

				draw.DrawDashedCircle(Color.FromArgb(255, 233, 22, 43), 1, full_scale_outside_radius);
				draw.DrawDashedCircle(Color.FromArgb(255, 233, 22, 43), 1, full_scale_inside_radius);

				double full_scale_diameter_st = full_scale_outside_radius - full_scale_inside_radius;
				double full_scale_diameter_2H = m_limit_2_high * 2.0;

				// Maps plus and minus m_limit_2_high onto the band edges. With radius 100 the band
				// is 20 wide and centred on 90; a limit of 0.5 gives a scale of 20, so 0.5 plots
				// at 100 and -0.5 at 80.
				double full_scale_scale = full_scale_diameter_st / full_scale_diameter_2H;
				double full_scale_middle_radius = (full_scale_outside_radius + full_scale_inside_radius) / 2.0;

				double pos_angle = m_x_location;
				double angle_range = 360.0;
				if (flipped == true)
				{
					// Flipped views mirror the angle, as for the other result types.
					pos_angle = -pos_angle + 360;
					// A negative range steps the samples the other way round the circle, and a
					// result at 90 degrees is marked at 270.
					angle_range = -360.0;
				}

				if (m_runout_waveform != null)
				{
					for (int i = 0; i < m_runout_waveform.Length - 1; i++)
					{
						float value_1 = m_runout_waveform[i];
						// Samples are spread evenly over the full turn, so with 360 samples each
						// step is 1 degree. The loop joins each sample to the next, drawing Length
						// - 1 segments.
						double angle_1 = (angle_range / m_runout_waveform.Length) * (i);
						double point_1_radius = value_1 * full_scale_scale + full_scale_middle_radius;

						float value_2 = m_runout_waveform[i + 1];
						double angle_2 = (angle_range / m_runout_waveform.Length) * (i + 1);
						double point_2_radius = value_2 * full_scale_scale + full_scale_middle_radius;

						draw.DrawLine(Color.FromArgb(255, 233, 22, 43), 1, angle_1, point_1_radius, angle_2, point_2_radius);
					}

					// The column comes from the unflipped angle and must fall inside the runout
					// waveform. The marker uses the flipped angle and that sample's plotted
					// radius.
					int result_column = (int)scan.ConvertAnglePosToColumn(m_x_location);
					double y_intercept = m_runout_waveform[result_column] * full_scale_scale + full_scale_middle_radius;
					draw.AddResultIndicator(pos_angle, y_intercept, selected);
				}
			}
		}
	}
}
