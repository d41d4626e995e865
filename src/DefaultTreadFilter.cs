/*
 * Measures a tread region of one sensor's scan and adds circumference, first-harmonic RRO,
 * composite RRO and tread bump results to a shared list, and saves its own settings as a tagged
 * JSON block. The constructor copies limits from the global settings. SetTestRegion must supply
 * the region before Process runs, and Deserialize may then overwrite the JSON-marked fields.
 * Process can swap the raw scan for a tread surface cached in the shared extra data, cuts out the
 * region rows, reduces them and runs each enabled measurement on copies of that reduced scan.
 * GetUserConfig builds an editor panel that ValidateUserConfig later reads back into this object.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.IO;
using ScanDataLib;
using Util;
using Newtonsoft.Json;
using BytewiseSetting;
using System.IO.MemoryMappedFiles;
using OtsuFiltering;

namespace TorveTra
{
    /// <summary>
    /// With opt-in serialization only the [JsonProperty] fields are written, so the settings
    /// object, test region location, motion flag, debug sink and magic number are never part of the
    /// JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DefaultTreadFilter : IFilter
    {
        private BytewiseSettingsTemplateImp m_settings;
        [JsonProperty]
        public bool m_tread_rejection_enabled;
        [JsonProperty]
        public int m_rro_num_harmonics;
        [JsonProperty]
        public bool m_tread_bump_filter_enabled;
        /// <summary>
        /// Key under which the tread surface is cached in the shared extra data, so later calls
        /// given the same extra data reuse it instead of searching again.
        /// </summary>
        const string m_extra_data_tread_surface = "DefaultTreadFilter.TreadSurface";

        /// <summary>
        /// Written first by Serialize and compared first by Deserialize, which throws on a
        /// mismatch.
        /// </summary>
        public int TREAD_MAGIC_NUMBER = MagicNumberUtil.B("TRFL");

        [JsonProperty]
        public string m_filter_name = "Tread Parameter";

        [JsonProperty]
        public bool m_rro_filter_enabled = true;
        [JsonProperty]
        public string m_rro_filter_name = "RRO 1H";
        [JsonProperty]
        public string m_rro_comp_filter_name = "RRO Composite";
        [JsonProperty]
        public double m_rro_filter_limit_1 = 1000;
        [JsonProperty]
        public double m_rro_filter_limit_2 = 2000;
        /// <summary>
        /// Zero-based indices into the harmonic list 1..m_rro_num_harmonics. The settings panel
        /// stores them in descending order so that Process can remove them one after another.
        /// </summary>
        [JsonProperty]
        public int[] m_rro_excluded_harmonics = new int[] { };

        [JsonProperty]
        public string m_tread_bump_filter_name = "T_Bump";
        [JsonProperty]
        public double m_tread_bump_filter_limit_1 = 1000;
        [JsonProperty]
        public double m_tread_bump_filter_limit_2 = 2000;
        [JsonProperty]
        public int m_tread_bump_filter_radius = 20000;

        [JsonProperty]
        public bool m_circumference_filter_enabled = true;
        [JsonProperty]
        public string m_circumference_filter_name = "Circumference";
        [JsonProperty]
        public double m_circumference_filter_nominal = 1756000;
        [JsonProperty]
        public double m_circumference_filter_limit_1_low = 2000;
        [JsonProperty]
        public double m_circumference_filter_limit_2_low = 4000;
        [JsonProperty]
        public double m_circumference_filter_limit_1_high = 2000;
        [JsonProperty]
        public double m_circumference_filter_limit_2_high = 4000;
        [JsonProperty]
        public string m_units = "mm";

        /// <summary>
        /// Set through SetTestRegion. Process reads its radial range and the settings panel reads
        /// its spindle offset, so it must be set before either of them runs.
        /// </summary>
        public TestRegionLocation m_test_region_location;
        private bool m_motion;
        private IDebug m_debug;
        /// <summary>
        /// Values from the settings object replace the field defaults here, and JSON fields
        /// restored later by Deserialize replace these values in turn.
        /// </summary>
        public DefaultTreadFilter(BytewiseSettingsTemplateImp settings)
        {
            m_settings = settings;
            m_units = settings.Units;
            m_motion = settings.EnableMotors;

            // Load Filter Values
            m_rro_filter_limit_1 = settings.RROLimit1;
            m_rro_filter_limit_2 = settings.RROLimit2;
            m_rro_num_harmonics = settings.RROHarmonics;
            m_tread_bump_filter_limit_2 = settings.TBLimit2;
            m_tread_bump_filter_limit_1 = settings.TBLimit1;
            m_tread_bump_filter_radius = settings.TBRadius;
            m_circumference_filter_limit_1_low = settings.C_Limit1_Low;
            m_circumference_filter_limit_2_low = settings.C_Limit2_Low;
            m_circumference_filter_limit_1_high = settings.C_Limit1_High;
            m_circumference_filter_limit_2_high = settings.C_Limit2_High;
        }

        public int GetNumOfProcessingResults()
        {
            // Process adds at most four results: circumference, RRO 1H, RRO Composite and tread
            // bump.
            return 4;
        }

        public void Process(List<IProcessingResult> results, ScanData[] data, int sensor_number, int region_index, string region_name, IExtraSharedData extra_data)
        {
            ScanData org_data = data[sensor_number];

            // The radial end gives the start row and the radial start the end row; the row span
            // below assumes e_row is not less than s_row.
            double radial_end = m_test_region_location.m_radial_end;
            double radial_start = m_test_region_location.m_radial_start;
            // Used as the radial position of the tread bump result, which has no track of its own.
            double mid_radius = (radial_start + radial_end) / 2;

            //Convert to the tread region radial start/end position from it's test region
            int s_row = (int)org_data.ConvertRadialPosToRow(radial_end);
            int e_row = (int)org_data.ConvertRadialPosToRow(radial_start);

            int sensitivity;
            // Maps the configured level, ignoring case, to the sensitivity passed to the tread
            // surface search: low gives 1, medium 3 and high 5, and any other text falls back to
            // 3.
            switch (m_settings.TreadFilterLevel.ToLowerInvariant())
            {
                case "low":
                    sensitivity = 1;
                    break;
                case "medium":
                    sensitivity = 3;
                    break;
                case "high":
                    sensitivity = 5;
                    break;
                default:
                    sensitivity = 3;
                    break;
            }

            ScanData tread_surface_data;
            if (m_tread_rejection_enabled)
            {
                // reduce by a factor of 4
                tread_surface_data = ((ScanData)extra_data.GetData(m_extra_data_tread_surface));
                // Only the first call with a given extra data object runs the search. A found
                // surface is stored there for later calls, while a failed search falls back to the
                // raw scan and is tried again on the next call.
                if (tread_surface_data == null)
                {
                    ScanData reduced = org_data.RowReduction(4);
                    tread_surface_data = OtsuFiltering.OtsuFiltering.FindTreadSurface(reduced, sensitivity, m_debug);
                    if (tread_surface_data == null)
                        tread_surface_data = org_data;
                    else
                        extra_data.SetData(m_extra_data_tread_surface, tread_surface_data);
                    // The reduced scan is disposed whichever branch was taken, since only the
                    // search result is kept.
                    reduced.Dispose();
                }
            }
            else
                tread_surface_data = org_data;

            // The rows are computed again against the scan that is actually sliced, because a
            // row-reduced surface may map radial positions to different rows than the raw scan.
            s_row = (int)tread_surface_data.ConvertRadialPosToRow(radial_end);
            e_row = (int)tread_surface_data.ConvertRadialPosToRow(radial_start);

            // The slice takes rows s_row through e_row inclusive across all columns; for example,
            // s_row 10 and e_row 19 give 10 rows.
            using (ScanData region_scan = tread_surface_data.CreateSubData(s_row, e_row - s_row + 1, 0, org_data.Columns))
            {
                List<int> rro_filter_harmonics = new List<int>();
                float[] r_wavedata;

                // For example, 5 harmonics build [1,2,3,4,5]. Excluded indices [3,1] first remove
                // index 3 (harmonic 4) and then index 1 (harmonic 2), leaving [1,3,5]; descending
                // order keeps each removal from shifting the next one.
                for (int i = 0; i < m_rro_num_harmonics; i++)
                {
                    rro_filter_harmonics.Add(i + 1);
                }
                foreach (var harmonic in m_rro_excluded_harmonics)
                {
                    rro_filter_harmonics.RemoveAt(harmonic);
                }

                region_scan.FlatFillInvalids();
                // The row argument is 65% of the region rows, truncated; for example, 10 rows give
                // 6.
                using (ScanData reduced_scan = region_scan.SingleRowReduction((int)(region_scan.Rows * 0.65)))
                using (ScanData reduced_scan_copy = reduced_scan.Clone())
                {
                    // The average goes into both RRO results and is also used to convert the bump
                    // radius into encoder ticks.
                    float average = reduced_scan_copy.Average();
                    r_wavedata = reduced_scan_copy.GetWaveformData(); // 1H contour wavedata

                    if (m_circumference_filter_enabled && m_motion)
                    {
                        // This runs only when motors are enabled; the settings panel hides this
                        // group in the same case.
                        Tuple<float, float[]> circum = reduced_scan_copy.CalculateCircumference(3);
                        CircumferenceProcessingResult circum_result = new CircumferenceProcessingResult(
                            MeasurementType.CIRCUMMFERENCE, m_circumference_filter_name,
                            m_circumference_filter_nominal, circum.Item1, circum.Item2, m_circumference_filter_limit_1_low,
                            m_circumference_filter_limit_2_low, m_circumference_filter_limit_1_high,
                            m_circumference_filter_limit_2_high, region_index, region_name);
                        results.Add(circum_result);
                    }

                    // The clone is taken before either RRO filter runs. When RRO is enabled, row 0
                    // is overwritten with the composite waveform; otherwise the bump search sees
                    // the reduced data as cloned.
                    using (ScanData extrema_scan = reduced_scan_copy.Clone())
                    {
                        if (m_rro_filter_enabled)
                        {
                            ScanData.HarmonicInfo rro_result;
                            // Only the first harmonic is used for this result. Its column and
                            // track are converted to an angle and a radius through region_scan.
                            rro_result = reduced_scan_copy.TreadRROFilter(new int[] { 1 });

                            RROProcessingResult rro_proc = new RROProcessingResult(
                            MeasurementType.RRO,
                            m_rro_filter_name,
                            region_scan.ConvertColumnToAnglePos(rro_result.max_value_index),
                            region_scan.ConvertRowToRadialPos(rro_result.max_value_track),
                            rro_result.max_value, average, rro_result.waveform, r_wavedata,
                            m_rro_filter_limit_1, m_rro_filter_limit_2, region_index, region_name, null, false);
                            results.Add(rro_proc);

                            // Tread Surface Profile

                            ScanData.HarmonicInfo harmonics_result;
                            harmonics_result = reduced_scan_copy.TreadRROFilter(rro_filter_harmonics.ToArray());

                            // make a copy of the waveform data
                            for (int i = 0; i < reduced_scan_copy.Columns; i++)
                            {
                                // One waveform value per column goes into row 0 of the extrema
                                // scan, so the bump search measures the composite contour.
                                extrema_scan.SetDataPoint(0, i, harmonics_result.waveform[i]);
                            }

                            RROProcessingResult rro_proc_comp = new RROProcessingResult(
                            MeasurementType.RRO_COMP,
                            m_rro_comp_filter_name,
                            region_scan.ConvertColumnToAnglePos(harmonics_result.max_value_index),
                            region_scan.ConvertRowToRadialPos(harmonics_result.max_value_track),
                            harmonics_result.max_value, average, harmonics_result.waveform, r_wavedata,
                            m_rro_filter_limit_1, m_rro_filter_limit_2, region_index, region_name, harmonics_result.harmonics, true);
                            results.Add(rro_proc_comp);
                        }

                        if (m_tread_bump_filter_enabled)
                        {
                            // The bump radius is converted to encoder ticks using the scan average
                            // before the peak-to-peak search. Item1 is the reported value and
                            // Item2 the column that is turned into an angle.
                            Tuple<float, int, int> p2p = extrema_scan.PeakToPeakFilter(Util.Util.ConvertFilterRadiusToEncoderTicks(average, m_tread_bump_filter_radius));
                            TreadBumpProcessingResult p2p_proc = new TreadBumpProcessingResult(
                            MeasurementType.TREAD_BUMP,
                            m_tread_bump_filter_name,
                            extrema_scan.ConvertColumnToAnglePos(p2p.Item2),
                            mid_radius,
                            p2p.Item1,
                            r_wavedata,
                            m_tread_bump_filter_limit_1,
                            m_tread_bump_filter_limit_2,
                            region_index,
                            region_name);
                            results.Add(p2p_proc);
                        }
                    }
                }
            }
        }

        public void SetTestRegion(TestRegionLocation loc)
        {
            m_test_region_location = loc;
        }

        public string GetFilterType()
        {
            return DefaultTreadFilterFactory.m_filter_type;
        }

        public bool SetDebug(IDebug debug)
        {
            m_debug = debug;
            return true;
        }

        DefaultTreadFilterSettings m_tread_filter_settings_control;
        public System.Windows.Controls.UserControl GetUserConfig(int sensor_index)
        {
            // A new control is built on each call, and ValidateUserConfig reads from the latest
            // one, so GetUserConfig must have been called first.
            m_tread_filter_settings_control = new DefaultTreadFilterSettings(this, m_units,
                m_settings.FilterWindowDegree, m_motion);

            return m_tread_filter_settings_control;
        }

        public bool ValidateUserConfig(out string message)
        {
            return m_tread_filter_settings_control.UpdateFilterValues(out message);
        }

        public void Serialize(Stream s)
        {
            // The layout is the tread magic number, an int byte size, the JSON magic number, the
            // char count and then the chars.
            string json_serialized = JsonConvert.SerializeObject(this);
            char[] json = json_serialized.ToCharArray();

            BinaryWriter bin = new BinaryWriter(s);
            bin.Write(TREAD_MAGIC_NUMBER);

            // Serialize json characters
            long size_pos = s.Position;
            s.Seek(sizeof(int), SeekOrigin.Current);
            long begin_pos = s.Position;

            bin.Write(MagicNumberUtil.JSON_MAGIC_NUMBER);
            bin.Write(json.Length);
            bin.Write(json);
            long end_pos = s.Position;

            long data_size = end_pos - begin_pos;

            s.Seek(size_pos, SeekOrigin.Begin);
            bin.Write((int)data_size);

            // The stream is left at the end of the block so that the next writer appends after it.
            s.Seek(end_pos, SeekOrigin.Begin);
        }

        public void Deserialize(Stream s)
        {
            BinaryReader bin = new BinaryReader(s);
            if (bin.ReadInt32() != TREAD_MAGIC_NUMBER)
            {
                throw new System.Exception("Recipe magic number does not match");
            }

            // The stored size is skipped, and reading relies on the char count instead.
            bin.ReadInt32(); // json size
            if (bin.ReadInt32() != MagicNumberUtil.JSON_MAGIC_NUMBER)
            {
                throw new System.Exception("JSON data invalid or corrupt!");
            }

            int len = bin.ReadInt32();
            string json = new string(bin.ReadChars(len));
            // PopulateObject overwrites only the properties present in the JSON, so any others
            // keep their constructor values.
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

        /// <summary>
        /// Maps a stored result type name to an empty instance. The name "BulgeProcessingResult"
        /// yields a TreadBumpProcessingResult, and any unknown name returns null.
        /// </summary>
        public static IProcessingResult GetProcessingResult(string name)
        {
                if (name == "RROProcessingResult")
                {
                    return new RROProcessingResult();
                }
                else if (name == "CircumferenceProcessingResult")
                {
                    return new CircumferenceProcessingResult();
                }
                else if (name == "BulgeProcessingResult")
                {
                    return new TreadBumpProcessingResult();
                }

                return null;
        }
    }
}
