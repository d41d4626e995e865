/*
 * Measures one aggregate value from a pair of scans and carries its limits and its editing
 * control. Process reduces the first two scans to single columns, takes each column's maximum, and
 * adds one SWProcessingResult whose magnitude is the absolute gap between the two maxima. Units
 * and limits are copied from the settings at construction. GetUserConfig builds a settings control
 * bound to this filter, and ValidateUserConfig writes that control's fields back, so GetUserConfig
 * has to run first. Serialize and Deserialize store the opted-in fields as a JSON blob behind a
 * magic-number and size header.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;

using Newtonsoft.Json;
using System.Diagnostics;

using ScanDataLib;
using CalibrationUtil;
using Util;
using BytewiseSetting;

namespace TorveTra
{
    /// <summary>
    /// With OptIn, only fields marked [JsonProperty] go into the JSON; the magic number, test
    /// region location, settings, debug sink and control are left out.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DefaultAggregateFilter : IFilter
    {
        /// <summary>
        /// Serialize writes this first and Deserialize checks it first, so a mismatch throws before
        /// any field changes.
        /// </summary>
        public int AGGREGATE_MAGIC_NUMBER = MagicNumberUtil.B("AGFL");

        //For serialization, fields that are to be serialized mark them with attribute
        [JsonProperty]
        public string m_filter_name = "Aggregate Parameter";
        [JsonProperty]
        public bool m_sw_filter_enabled = true;
        [JsonProperty]
        public string m_sw_filter_name = "Section Width";
        [JsonProperty]
        public double m_sw_nominal = 1000;
        [JsonProperty]
        public double m_sw_filter_limit_1_high = 1000; //this is coming from settings
        [JsonProperty]
        public double m_sw_filter_limit_2_high = 2000; //this is coming from settings
        [JsonProperty]
        public double m_sw_filter_limit_1_low = 1000; //this is coming from settings
        [JsonProperty]
        public double m_sw_filter_limit_2_low = 2000; //this is coming from settings
        [JsonProperty]
        public string m_units = "mm";

        public TestRegionLocation m_test_region_location;

        /// <summary>
        /// Static, so every instance shares it and each new construction replaces the value for all
        /// of them.
        /// </summary>
        private static BytewiseSettingsTemplateImp m_settings;
        private IDebug m_debug;
        private DefaultAggregateFilterSettings m_aggregate_filter_settings_control;

        /// <summary>
        /// Copies the units and the four limits once, so later changes to settings do not reach
        /// this instance; Deserialize can still overwrite them.
        /// </summary>
        public DefaultAggregateFilter(BytewiseSettingsTemplateImp settings)
        {

            m_settings = settings;
            m_units = settings.Units;
            m_sw_filter_limit_1_high = settings.SW_Limit1_High;
            m_sw_filter_limit_2_high = settings.SW_Limit2_High;
            m_sw_filter_limit_1_low = settings.SW_Limit1_Low;
            m_sw_filter_limit_2_low = settings.SW_Limit2_Low;
            
        }

        /// <summary>
        /// Matches Process, which adds exactly one result per call.
        /// </summary>
        public int GetNumOfProcessingResults()
        {
            //SW filter result is always 1
            return 1;
        }

        /// <summary>
        /// data needs at least two entries; only indices 0 and 1 are read, and the remaining
        /// parameters are not used here.
        /// </summary>
        public void Process(List<IProcessingResult> results, ScanData[] data, int sensor_number, int region_index, string region_name, IExtraSharedData extra_data)
        {
            ScanData scanDataRLaser = data[0];
            ScanData scanDataGLaser = data[1];

            // The using blocks dispose both reduced copies once the result is built; the input
            // scans themselves are not disposed here.
            using (ScanData SCRLaser = scanDataRLaser.SingleColumnReduction())
            using (ScanData SCGLaser = scanDataGLaser.SingleColumnReduction())
            {
                Tuple<int, float> max_sw_value_RLaser = SCRLaser.CalculateSingleColumnMaxValue();
                Tuple<int, float> max_sw_value_GLaser = SCGLaser.CalculateSingleColumnMaxValue();
                // Item2 is the maximum value; e.g. maxima 12.5 and 10.0 give 2.5, and swapping the
                // two scans gives the same value.
                float magnitude = Math.Abs(max_sw_value_RLaser.Item2 - max_sw_value_GLaser.Item2);

                SWProcessingResult sw_res = new SWProcessingResult
                                                                       (MeasurementType.Aggregative
                                                                       , m_sw_filter_name
                                                                       , m_sw_nominal
                                                                       , magnitude
                                                                       , m_sw_filter_limit_1_high
                                                                       , m_sw_filter_limit_2_high
                                                                       , m_sw_filter_limit_1_low
                                                                       , m_sw_filter_limit_2_low
                                                                       );
                // Appends rather than replaces, so results already in the list stay.
                results.Add(sw_res);
            }
        }

        public void SetTestRegion(TestRegionLocation loc)
        {
            m_test_region_location = loc;
        }

        public string GetFilterType()
        {
            // Uses the factory's static string, so a filter and its factory report the same type.
            return DefaultAggregateFilterFactory.m_filter_type;
        }

        public bool SetDebug(IDebug debug)
        {
            m_debug = debug;
            return true;
        }

        public UserControl GetUserConfig(int sensor_index)
        {
            // A new control on each call, filled from the current field values; the field keeps
            // the latest one for ValidateUserConfig.
            m_aggregate_filter_settings_control = new DefaultAggregateFilterSettings(this, m_units);
            return m_aggregate_filter_settings_control;
        }

        public bool ValidateUserConfig(out string message)
        {
            // The field is null until GetUserConfig has run, so that call must come first.
            return m_aggregate_filter_settings_control.UpdateFilterValues(out message);
        }

        public void Serialize(Stream s)
        {
            string recStr = JsonConvert.SerializeObject(this);
            char[] recASCII = recStr.ToCharArray();

            BinaryWriter writer = new BinaryWriter(s);

            //Magic number
            writer.Write(AGGREGATE_MAGIC_NUMBER);

            //Mark a spot with the size
            long recOffsetPos = s.Position;
            // Reserves four bytes for the size, which is known only after the body is written; the
            // stream must support Position and Seek.
            s.Seek(sizeof(int), SeekOrigin.Current); //Fill later

            long startOffset = s.Position;

            writer.Write(MagicNumberUtil.JSON_MAGIC_NUMBER); //essentially the data type
            writer.Write(recASCII.Length);
            // BinaryWriter.Write(char[]) encodes with the writer's default UTF-8, so the count
            // written above is in chars, not bytes.
            writer.Write(recASCII);

            long endOffset = s.Position;

            //Go back and write the serialized data size
            s.Seek(recOffsetPos, SeekOrigin.Begin);
            // The size covers the JSON magic, the count and the encoded chars; e.g. 100 ASCII
            // chars give 4 + 4 + 100 = 108.
            writer.Write((Int32)(endOffset - startOffset));

            //Go back to the end
            s.Seek(endOffset, SeekOrigin.Begin);

            // The stream is left after this record so the next record can follow; the BinaryWriter
            // is not disposed, which would close s.
            return;
        }

        public void Deserialize(Stream s)
        {
            BinaryReader reader = new BinaryReader(s);

            // Reads in the same order that Serialize writes; either magic mismatch throws.
            int magic_number_temp = reader.ReadInt32();
            if (magic_number_temp != AGGREGATE_MAGIC_NUMBER)
                throw new Exception("Recipe magic number does not match");

            // The size is read only to move past it; the body is read by the char count instead.
            int size = reader.ReadInt32(); //This is the size of the JSON object

            int json_magic_number = reader.ReadInt32();

            if (json_magic_number != MagicNumberUtil.JSON_MAGIC_NUMBER)
                throw new Exception("JSON data invalid or corrupt!");

            //Read entire JSON Object 
            int count = reader.ReadInt32();
            // ReadChars decodes count characters with UTF-8, matching the writer, so multi-byte
            // characters come back whole.
            string buffer = new string(reader.ReadChars(count)); //Convet to a string
            // PopulateObject sets only the properties present in the JSON and leaves the other
            // fields as they were.
            JsonConvert.PopulateObject(buffer, this);
        }

        public string GetFilterName()
        {
            return this.m_filter_name;
        }

        public void SetFilterName(string filter_name)
        {
            this.m_filter_name = filter_name;
        }

        public static IProcessingResult GetProcessingResult(string name)
        {
            // This name equals SWProcessingResult.RESULT_TYPE, which the full constructor stores
            // as the result type; any other name gets null.
            if (name == "SWProcessingResult")
            {
                return new SWProcessingResult();
            }
            return null;
        }
    }

    /// <summary>
    /// Interaction logic for DefaultAggregateFilterSettings.xaml
    /// </summary>
    public partial class DefaultAggregateFilterSettings : UserControl
    {
        private DefaultAggregateFilter m_filter;
        private GenericUnitConverter m_unit_converter;

        public DefaultAggregateFilterSettings(DefaultAggregateFilter filter, String units)
        {
            // Runs before LoadFilterValues so the named controls exist when they are filled.
            InitializeComponent();
            this.m_filter = filter;
            this.m_unit_converter = new GenericUnitConverter(units);
            LoadFilterValues();
        }

        /// <summary>
        /// Only the nominal and the two high limits are shown. They pass through ConvertTo for
        /// display, and UpdateFilterValues converts them back with ConvertFrom.
        /// </summary>
        public void LoadFilterValues()
        {
            this.txtFilterName.Text = m_filter.GetFilterName();
            //Load SW Values
            this.chkSWEnable.IsChecked = m_filter.m_sw_filter_enabled;
            this.txtSWFilterName.Text = m_filter.m_sw_filter_name;
            this.txtSWNominal.Text = m_unit_converter.ConvertTo(m_filter.m_sw_nominal).ToString();
            this.txtSWLimit1.Text = m_unit_converter.ConvertTo(m_filter.m_sw_filter_limit_1_high).ToString();
            this.txtSWLimit2.Text = m_unit_converter.ConvertTo(m_filter.m_sw_filter_limit_2_high).ToString();

        }

        /// <summary>
        /// Fields are written in order and the method stops at the first unparsable value, so
        /// fields already written keep their new values.
        /// </summary>
        public bool UpdateFilterValues(out String error_message)
        {
            error_message = string.Empty;
            m_filter.SetFilterName(this.txtFilterName.Text);
            //Saving SW Settings
            m_filter.m_sw_filter_enabled = chkSWEnable.IsChecked.Value;
            
            m_filter.m_sw_filter_name = this.txtSWFilterName.Text;
            double desired;
            if(m_unit_converter.ConvertFrom(this.txtSWNominal.Text,out desired))
            {
                // The cast truncates toward zero, e.g. 999.7 becomes 999.
                m_filter.m_sw_nominal = (int)desired;
            }
            else
            {
                error_message = "Check Section Width Nominal Value.";
                return false;
            }
            
            if (m_unit_converter.ConvertFrom(this.txtSWLimit1.Text, out desired))
            {
                m_filter.m_sw_filter_limit_1_high = desired;
            }
            else
            {
                error_message = "Check Section Width Limit 1 Value.";
                return false;
            } 
            
            if (m_unit_converter.ConvertFrom(this.txtSWLimit2.Text, out desired))
            {
                m_filter.m_sw_filter_limit_2_high = desired;
            }
            else
            {
                error_message = "Check Section Width Limit 2 Value.";
                return false;
            }
            
            m_filter.m_sw_nominal = m_unit_converter.ConvertFrom(this.txtSWNominal.Text);
            return true;
        }
    }
}
