/*
 * Runs the sidewall analysis for one test region of one sensor scan and emits bulge, dent,
 * low-order runout and wobble results, with its thresholds held in JSON-serialized fields. The
 * constructor copies settings into those fields and fills two tables that map a detection
 * algorithm index to a bulge or dent routine on ScanData. SetTestRegion must be called before
 * Process. Process cuts the region's rows out of the scan, median filters, row-reduces and mean
 * filters them, then runs each enabled detector on the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using BytewiseSetting;
using Newtonsoft.Json;
using OtsuFiltering;
using ScanDataLib;
using static Util.Util;

namespace TorveTra
{
	[JsonObject(MemberSerialization.OptIn)]
	public class DefaultSidewallFilter : IFilter
	{
		public const int DEFAULT_MAGIC_NUMBER = 1145389637;

		/// <summary>
		/// Not serialized. Process reads the sidewall filter level from it, and GetUserConfig reads
		/// the filter window from it.
		/// </summary>
		private readonly BytewiseSettingsTemplateImp m_settings;

		[JsonProperty]
		public bool m_wb_filter_enabled;

		[JsonProperty]
		public string m_filter_name = "Sidewall Parameter";

		[JsonProperty]
		public bool m_bulge_filter_enabled = true;

		[JsonProperty]
		public bool m_dent_filter_enabled = true;

		[JsonProperty]
		public bool m_lro_filter_enabled = true;

		[JsonProperty]
		public int m_bulge_filter_radius = 20000;

		[JsonProperty]
		public int m_dent_filter_radius = 20000;

		[JsonProperty]
		public string m_units = "mm";

		[JsonProperty]
		public string m_bulge_filter_name = "Bulge";

		[JsonProperty]
		public string m_dent_filter_name = "Dent";

		[JsonProperty]
		public string m_lro_comp_filter_name = "LRO Composite";

		[JsonProperty]
		public string m_lro_filter_name = "LRO 1H";

		[JsonProperty]
		public string m_wb_filter_name = "Wobble";

		/// <summary>
		/// Both tables are keyed 1 to 5 by m_detection_algorithm_index. Each routine returns the
		/// magnitude in Item1 and the hit column in Item2, which Process converts to an angle;
		/// Item3 is not read here.
		/// </summary>
		private Dictionary<int, Func<ScanData, int, Tuple<float, int, int>>> m_bulge_filters = new Dictionary<int, Func<ScanData, int, Tuple<float, int, int>>>();

		private Dictionary<int, Func<ScanData, int, Tuple<float, int, int>>> m_dent_filters = new Dictionary<int, Func<ScanData, int, Tuple<float, int, int>>>();

		[JsonProperty]
		public int m_detection_algorithm_index = 1;

		[JsonProperty]
		public double m_bulge_filter_limit_1 = 500.0;

		[JsonProperty]
		public double m_bulge_filter_limit_2 = 1000.0;

		[JsonProperty]
		public double m_dent_filter_limit_1 = 500.0;

		[JsonProperty]
		public double m_dent_filter_limit_2 = 1000.0;

		[JsonProperty]
		public double m_lro_filter_limit_1 = 500.0;

		[JsonProperty]
		public double m_lro_filter_limit_2 = 1000.0;

		[JsonProperty]
		public double m_wb_filter_limit_1 = 1000.0;

		[JsonProperty]
		public double m_wb_filter_limit_2 = 2000.0;

		[JsonProperty]
		public int m_lro_num_harmonics = 4;

		[JsonProperty]
		public int[] m_lro_excluded_harmonics = new int[0];

		[JsonProperty]
		public int m_num_tracks = 1;

		private IDebug m_debug;

		private DefaultSidewallFilterSettings m_sidewall_filter_settings_control;

		/// <summary>
		/// Must be set through SetTestRegion before Process runs, because Process reads its radial
		/// bounds without a check.
		/// </summary>
		public TestRegionLocation m_test_region_location;

		public DefaultSidewallFilter(BytewiseSettingsTemplateImp settings)
		{
			m_settings = settings;
			m_detection_algorithm_index = settings.DetectionAlgorithm;
			m_bulge_filter_radius = settings.BulgeFilterRadius;
			m_dent_filter_radius = settings.DentFilterRadius;
			m_bulge_filter_limit_1 = settings.BulgeLimit1;
			m_bulge_filter_limit_2 = settings.BulgeLimit2;
			m_dent_filter_limit_1 = settings.DentLimit1;
			m_dent_filter_limit_2 = settings.DentLimit2;
			m_lro_num_harmonics = settings.LROHarmonics;
			m_lro_filter_limit_1 = settings.LROLimit1;
			m_lro_filter_limit_2 = settings.LROLimit2;
			m_wb_filter_limit_1 = settings.WBLimit1;
			m_wb_filter_limit_2 = settings.WBLimit2;
			// Dictionary.Add throws on a repeated key, so calling Filters a second time on the
			// same instance throws ArgumentException.
			Filters();
			m_units = settings.Units;
		}

		public void Filters()
		{
			m_bulge_filters.Add(1, (ScanData sd, int radius) => sd.BulgeFilterShortSide(radius));
			// Algorithm 2 maps both tables to PeakToPeakFilter, so bulge and dent then differ only
			// by the radius each one passes.
			m_bulge_filters.Add(2, (ScanData sd, int radius) => sd.PeakToPeakFilter(radius));
			m_bulge_filters.Add(3, (ScanData sd, int radius) => sd.BulgeFilter7030(radius));
			m_bulge_filters.Add(4, (ScanData sd, int radius) => sd.BulgeFilter5050(radius));
			m_bulge_filters.Add(5, (ScanData sd, int radius) => sd.BulgeFilterLine(radius));

			m_dent_filters.Add(1, (ScanData sd, int radius) => sd.DentFilterShortSide(radius));
			m_dent_filters.Add(2, (ScanData sd, int radius) => sd.PeakToPeakFilter(radius));
			m_dent_filters.Add(3, (ScanData sd, int radius) => sd.DentFilter7030(radius));
			m_dent_filters.Add(4, (ScanData sd, int radius) => sd.DentFilter5050(radius));
			m_dent_filters.Add(5, (ScanData sd, int radius) => sd.DentFilterLine(radius));
		}

		public void Process(List<IProcessingResult> results, 
			ScanData[] data, int sensor_number, int region_index, string region_name,
			IExtraSharedData extra_data)
		{
			ScanData waveform_scan = data[sensor_number];
			double radial_end = m_test_region_location.m_radial_end;
			double radial_start = m_test_region_location.m_radial_start;
			// Midpoint of the region: bounds of 100 and 140 give 120. It is used for the filter
			// radius conversion and reported as the bulge and dent radial position.
			double avg_radius = (radial_start + radial_end) / 2.0;

			// The first row comes from radial_end and the row count below is row_end - row_start +
			// 1, so this conversion must give the smaller row; rows 10 and 40 give a 31-row slice.
			int row_start = (int)waveform_scan.ConvertRadialPosToRow(radial_end);
			int row_end = (int)waveform_scan.ConvertRadialPosToRow(radial_start);

			int filter_size;
			// The level is compared case-insensitively. Any unrecognized level falls back to 5,
			// the same as medium, and a null level throws here.
			var level = m_settings.SidewallFilterLevel.ToLowerInvariant();
			switch (level)
			{
			case "low":
				filter_size = 3;
				break;
			case "medium":
				filter_size = 5;
				break;
			case "high":
				filter_size = 7;
				break;
			default:
				filter_size = 5;
				break;
			}
			//pull out the data we need
			using (ScanData region_scan = waveform_scan.CreateSubData(row_start, row_end - row_start + 1, 0, waveform_scan.Columns))
			{
				// Plots each row of the unfiltered region with its sign inverted, one debug trace
				// per row.
				if (m_debug!=null)
				{
					double[] x = new double[region_scan.Columns];
					float[] y = new float[region_scan.Columns];
					for (int i = 0; i < region_scan.Rows; i++)
					{
						y = new float[region_scan.Columns];
						for (int column = 0; column < region_scan.Columns; column++)
						{
							y[column] = region_scan.GetDataPoint(i, column) * -1;
							x[column] = column;
						}
						m_debug.ShowDebugData("Region Waveform Data Track: "+i, x, y);
					}
				}
				
				//med filter
				m_debug?.ShowDebugScan("Before Median", region_scan);
				region_scan.MedianFilterRows(filter_size);
				region_scan.MedianFilter(filter_size);
				m_debug?.ShowDebugScan("After Median", region_scan);

				// Integer division: 30 rows give 30 with one track and 7 with four tracks, and an
				// m_num_tracks of 0 throws DivideByZeroException.
				using (ScanData row_reduced_data = region_scan.RowReduction(region_scan.Rows / m_num_tracks))
				{
					//mean filter
					row_reduced_data.MeanFilterRowsInPlaceWrap(3);

					//FLAT FILL INVALIDS WILL NOT BAD COLUMNS GOING WHERE THEY ARE GOING!
					row_reduced_data.FlatFillInvalids();

					//flip data
					if (sensor_number == 0)
					{
						// Only sensor 0 is sign-inverted, so every result and waveform from it has
						// the opposite sign to the raw scan.
						row_reduced_data.ScaleInPlace(-1);
					}

					// Captured after the flip, and the same array is passed to the bulge, dent and
					// both LRO results.
					float[] waveform = row_reduced_data.GetWaveformData();

					//bulge
					if (m_bulge_filter_enabled)
					{
						// An index outside 1 to 5 throws KeyNotFoundException. The configured
						// radius is converted to encoder ticks at avg_radius before the call.
						Tuple<float, int, int> results_bulge = m_bulge_filters[m_detection_algorithm_index](row_reduced_data,
							ConvertFilterRadiusToEncoderTicks(avg_radius, m_bulge_filter_radius));

						BulgeProcessingResult bulge = new BulgeProcessingResult(
							MeasurementType.Bulge,
							m_bulge_filter_name,
							row_reduced_data.ConvertColumnToAnglePos(results_bulge.Item2), 
							avg_radius,
							results_bulge.Item1, waveform, 
							m_bulge_filter_limit_1,
							m_bulge_filter_limit_2,
							sensor_number, 
							region_index, region_name);

						results.Add(bulge);
					}


					//dent
					if (m_dent_filter_enabled)
					{
						Tuple<float, int, int> results_dent = m_dent_filters[m_detection_algorithm_index](row_reduced_data,
							ConvertFilterRadiusToEncoderTicks(avg_radius, m_dent_filter_radius));

						DentProcessingResult dent = new DentProcessingResult(
							MeasurementType.Dent,
							m_dent_filter_name,
							row_reduced_data.ConvertColumnToAnglePos(results_dent.Item2), avg_radius,
							results_dent.Item1, waveform, m_dent_filter_limit_1, m_dent_filter_limit_2,
							sensor_number, region_index, region_name);

						results.Add(dent);
					}


					//lro
					if (m_lro_filter_enabled)
					{
						List<int> harmonics_list = new List<int>();
						for (int i = 0; i < m_lro_num_harmonics; i++) { harmonics_list.Add(i + 1); }
						// Entries in m_lro_excluded_harmonics are positions in the list, not
						// harmonic numbers, and each removal shifts the later ones. With 4
						// harmonics the list is [1,2,3,4], and excluding {1} leaves [1,3,4]. A
						// position past the end throws ArgumentOutOfRangeException.
						foreach (var index in m_lro_excluded_harmonics) { harmonics_list.RemoveAt(index); }

						//calculate the lro using the configured harmonics
						ScanData.HarmonicInfo lro_harmonic_info;
						LROProcessingResult lro_results;
						{
							// The single LRO result uses harmonic 1 alone and passes null
							// harmonics and false. The composite below passes the configured
							// list's harmonics and true.
							lro_harmonic_info = row_reduced_data.HarmonicFilter(new[] { 1 });
							lro_results = new LROProcessingResult(
									MeasurementType.LRO,
									m_lro_filter_name,
									row_reduced_data.ConvertColumnToAnglePos(lro_harmonic_info.max_value_index),
									row_reduced_data.ConvertRowToRadialPos(lro_harmonic_info.max_value_track),
									lro_harmonic_info.max_value, lro_harmonic_info.waveform, waveform,
									m_lro_filter_limit_1, m_lro_filter_limit_2,
									sensor_number, region_index, region_name, null, false);
						}

						ScanData.HarmonicInfo lro_comp_harmonic_info;
						LROProcessingResult lro_comp_results;
						{
							lro_comp_harmonic_info = row_reduced_data.HarmonicFilter(harmonics_list.ToArray());

							lro_comp_results = new LROProcessingResult(
								MeasurementType.LRO_COMP,
								m_lro_comp_filter_name,
								row_reduced_data.ConvertColumnToAnglePos(lro_comp_harmonic_info.max_value_index),
								row_reduced_data.ConvertRowToRadialPos(lro_comp_harmonic_info.max_value_track),
								lro_comp_harmonic_info.max_value, lro_comp_harmonic_info.waveform, waveform,
								m_lro_filter_limit_1, m_lro_filter_limit_2,
								sensor_number, region_index, region_name, lro_comp_harmonic_info.harmonics, true);
						}

						// Both LRO results share m_lro_filter_limit_1 and m_lro_filter_limit_2;
						// the single result is added first, then the composite.
						results.Add(lro_results);
						results.Add(lro_comp_results);
					}

					// Wobble is off by default and runs only for sensor 0. It reads data[1], so
					// data must hold at least two scans.
					if (m_wb_filter_enabled && sensor_number == 0)
					{
						// The slice uses the row_start and row_end computed from sensor 0's scan,
						// with no fresh conversion for this scan.
						ScanData data2 = data[1];

						// Rebuilt from the unfiltered sensor 1 scan with only the 2D median, no
						// row median and no sign flip, then subtracted from the processed data.
						using (ScanData waveform_data = data2.CreateSubData(row_start, row_end - row_start + 1, 0, data2.Columns))
						{
							//med filter
							waveform_data.MedianFilter(filter_size);

							using (ScanData waveform_data_2 = waveform_data.RowReduction(waveform_data.Rows / m_num_tracks))
							{
								//mean filter
								waveform_data_2.MeanFilterRowsInPlaceWrap(3);

								//FLAT FILL INVALIDS WILL NOT BAD COLUMNS GOING WHERE THEY ARE GOING!
								waveform_data_2.FlatFillInvalids();

								waveform_data_2.FlatFillInvalids();

								// Subtracts the rebuilt sensor 1 data from sensor 0's processed
								// data. The first harmonic of the difference gives the wobble
								// magnitude, and positions are converted through row_reduced_data.
								using (ScanData variablewidth_subtracted = row_reduced_data.SubtractData(waveform_data_2))
								{
									ScanData.HarmonicInfo wobble_harmonic_info =
										variablewidth_subtracted.HarmonicFilter(new[] { 1 });

									// This result takes no sensor number, unlike the other results
									// built here.
									WBProcessingResult wb_results = new WBProcessingResult(
											MeasurementType.WB,
											m_wb_filter_name,
											row_reduced_data.ConvertColumnToAnglePos(wobble_harmonic_info.max_value_index),
											row_reduced_data.ConvertRowToRadialPos(wobble_harmonic_info.max_value_track),
											wobble_harmonic_info.max_value, wobble_harmonic_info.waveform,
											m_wb_filter_limit_1, m_wb_filter_limit_2,
											region_index, region_name, null);

									results.Add(wb_results);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Passing null turns the debug plots off. The return value is always true.
		/// </summary>
		public bool SetDebug(IDebug debug)
		{
			m_debug = debug;
			return true;
		}

		public void SetTestRegion(TestRegionLocation loc)
		{
			m_test_region_location = loc;
		}

		public UserControl GetUserConfig(int sensor_index)
		{
			// Each call builds a new control, which replaces the one that ValidateUserConfig
			// reads.
			m_sidewall_filter_settings_control = new DefaultSidewallFilterSettings(this, m_units, m_settings.FilterWindowDegree, sensor_index);
			return m_sidewall_filter_settings_control;
		}

		public bool ValidateUserConfig(out string message)
		{
			// Validation goes through the most recent control from GetUserConfig; before any such
			// call it returns false with a message.
			if (m_sidewall_filter_settings_control != null)
			{
				return m_sidewall_filter_settings_control.UpdateFilterValues(out message);
			}
			else
			{
				message = "Fitler config not intialized";
				return false;
			}
		}

		public void Serialize(Stream s)
		{
			// Uses the same stream layout as the result types: own magic number, 4-byte byte
			// count, JSON magic number, character count, characters. The byte count covers
			// everything after itself.
			string json = JsonConvert.SerializeObject(this);
			char[] c_array = json.ToCharArray();

			BinaryWriter writer = new BinaryWriter(s);
			writer.Write(DEFAULT_MAGIC_NUMBER);

			var length_pos = s.Position;
			s.Seek(4, SeekOrigin.Current); //reserve space in the file for the length

			long data_start_pos = s.Position;

			writer.Write(MagicNumberUtil.JSON_MAGIC_NUMBER);
			writer.Write(c_array.Length); //length of the regular string
			writer.Write(c_array);

			long data_end_pos = s.Position;
			long length = data_end_pos - data_start_pos;

			s.Seek(length_pos, SeekOrigin.Begin);
			// The length is truncated to 32 bits, and the stream must be seekable for this write
			// back.
			writer.Write((Int32)length);
			s.Seek(data_end_pos, SeekOrigin.Begin);
		}

		public void Deserialize(Stream s)
		{
			BinaryReader reader = new BinaryReader(s);

			int magic = reader.ReadInt32();
			if (magic != DEFAULT_MAGIC_NUMBER)
			{
				throw new Exception("Recipe magic number does not match");
			}

			// Read only to move past the byte count; the JSON is located by the character count
			// instead.
			var length = reader.ReadInt32(); //length

			int json_check = reader.ReadInt32();
			if (json_check != MagicNumberUtil.JSON_MAGIC_NUMBER)
			{
				throw new Exception("JSON data invalid or corrupt!");
			}

			int size = reader.ReadInt32();
			string json = new string(reader.ReadChars(size));
			// PopulateObject overwrites only the JsonProperty fields. The settings object, the
			// algorithm tables and the test region keep their values.
			JsonConvert.PopulateObject(json, this);
		}

		public string GetFilterName()
		{
			return m_filter_name;
		}

		public void SetFilterName(string filter_name)
		{
			m_filter_name = filter_name;
		}

		public string GetFilterType()
		{
			return DefaultSidewallFilterFactory.m_filter_type;
		}

		/// <summary>
		/// This function gives back the maximum number of results that this filter
		/// pack could give back. This allows the filters to display custom results
		/// that don't relate to the default sidewall results
		/// </summary>
		/// <returns></returns>
		public int GetNumOfProcessingResults()
		{
			// Matches the most results Process can add in one call: bulge, dent, the two LRO
			// results and wobble.
			return 5;
		}

		public static IProcessingResult GetProcessingResult(string name)
		{
			if (name == "LROProcessingResult")
			{
				return new LROProcessingResult();
			}
			else if (name == "BulgeProcessingResult")
			{
				return new BulgeProcessingResult();
			}
			else if (name == "DentProcessingResult")
			{
				return new DentProcessingResult();
			}
			else if (name == "WBProcessingResult")
			{
				return new WBProcessingResult();
			}

			// Any name other than these four gives null.
			return null;
		}
	}
}
