/*
 * Binds a DefaultSidewallFilter to a WPF settings panel with wobble, bulge, dent and LRO sections.
 * LoadFilterValues copies the filter's stored values into the controls, converting lengths to
 * display units through GenericUnitConverter. UpdateFilterValues parses the controls back into the
 * filter, stops at the first value it cannot convert and reports that value in error_message. When
 * the harmonics box loses focus, its count is clamped and the exclusion list is kept in step with
 * it. Pressing Return or Tab runs the filter's own validation.
 */
using System;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using PluginUtil;
using Xceed.Wpf.Toolkit;
using Util;

namespace TorveTra
{
    /// <summary>
    /// Interaction logic for DefaultSidewallFilterSettings.xaml
    /// </summary>
    public partial class DefaultSidewallFilterSettings : UserControl
    {
        /// <summary>
        /// Filter edited in place: LoadFilterValues reads its fields directly and
        /// UpdateFilterValues writes them directly.
        /// </summary>
        DefaultSidewallFilter m_filter;

        GenericUnitConverter m_unit_converter;
        /// <summary>
        /// When true, the bulge and dent radius boxes are shown and parsed in degrees instead of
        /// the converter's units.
        /// </summary>
        bool m_filter_use_degree;

        public DefaultSidewallFilterSettings(DefaultSidewallFilter filter, string units, bool filter_use_degree, int sensor_index)
        {
            // Must run before LoadFilterValues, which writes into the controls this call creates.
            InitializeComponent();
            m_filter = filter;
            m_filter_use_degree = filter_use_degree;

            m_unit_converter = new GenericUnitConverter(units);
            LoadFilterValues();

            // Sensor index 1 gets no wobble checkbox, but UpdateFilterValues still writes the
            // hidden box's state back to the filter.
            if (sensor_index == 1) { 
                this.wobble_filter_chkbx.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        public void LoadFilterValues()
        {
            // Midpoint of the test region's radial span; for example, start 10000 and end 20000
            // give 15000. It is passed to the degree conversion of each radius.
            double radial_position = (m_filter.m_test_region_location.m_radial_start + m_filter.m_test_region_location.m_radial_end) / 2.0;

            this.txtFilterName.Text = m_filter.GetFilterName();
            this.wobble_filter_chkbx.IsChecked = m_filter.m_wb_filter_enabled; 

            this.chkBulgeEnable.IsChecked = m_filter.m_bulge_filter_enabled;
            this.txtBulgeFilterName.Text = m_filter.m_bulge_filter_name;

            // In degree mode the stored radius is converted using the midpoint radius and labelled
            // degree. Otherwise it goes through ConvertToNoUnit and is labelled with the
            // converter's current measurement type.
            if (m_filter_use_degree)
            {
                this.txtBulgeFilterRadius.Text = m_unit_converter.ConvertToDegreesFromMicrons(radial_position, m_filter.m_bulge_filter_radius).ToString();
                this.txtBulgeFilterRadiusUnit.Text = "degree";
            }
            else
            {
                this.txtBulgeFilterRadius.Text = m_unit_converter.ConvertToNoUnit(m_filter.m_bulge_filter_radius).ToString();
                this.txtBulgeFilterRadiusUnit.Text = m_unit_converter.m_current_measurement_type;
            }
            // Limits always go through ConvertTo, whatever the degree setting.
            this.txtBulgeLimit1.Text = m_unit_converter.ConvertTo(m_filter.m_bulge_filter_limit_1).ToString();
            this.txtBulgeLimit2.Text = m_unit_converter.ConvertTo(m_filter.m_bulge_filter_limit_2).ToString();


            this.chkDentEnable.IsChecked = m_filter.m_dent_filter_enabled;
            this.txtDentFilterName.Text = m_filter.m_dent_filter_name;

            if (m_filter_use_degree)
            {
                this.txtDentFilterRadius.Text = m_unit_converter.ConvertToDegreesFromMicrons(radial_position, m_filter.m_dent_filter_radius).ToString();
                this.txtDentFilterRadiusUnit.Text = "degree";
            }
            else
            {
                this.txtDentFilterRadius.Text = m_unit_converter.ConvertToNoUnit(m_filter.m_dent_filter_radius).ToString();
                this.txtDentFilterRadiusUnit.Text = m_unit_converter.m_current_measurement_type;
            }
            this.txtDentLimit1.Text = m_unit_converter.ConvertTo(m_filter.m_dent_filter_limit_1).ToString();
            this.txtDentLimit2.Text = m_unit_converter.ConvertTo(m_filter.m_dent_filter_limit_2).ToString();

            this.chkLROEnable.IsChecked = m_filter.m_lro_filter_enabled;
            this.txtLROFilterName.Text = m_filter.m_lro_comp_filter_name;
            this.txtLROFilterHarmonics.Text = m_filter.m_lro_num_harmonics.ToString();
            this.cbLROFilterExcludeHarmonics.MaxDropDownHeight = 100;

            // Items are the harmonic numbers 1 to m_lro_num_harmonics, so 4 harmonics give the
            // list 1, 2, 3, 4.
            for (int i = 1; i < m_filter.m_lro_num_harmonics + 1; i++)
            {
                cbLROFilterExcludeHarmonics.Items.Add(i);
            }
            // Stored exclusions are zero-based positions in that list, so each is shifted up by
            // one to select the matching item: stored 0 and 2 select harmonics 1 and 3.
            if (m_filter.m_lro_excluded_harmonics.Length != 0) 
            {
                int[] selected_harmonics = new int[m_filter.m_lro_excluded_harmonics.Length];
                for (int i = 0; i < m_filter.m_lro_excluded_harmonics.Length; i++)
                {
                    selected_harmonics[i] = m_filter.m_lro_excluded_harmonics[i] + 1;
                }
                cbLROFilterExcludeHarmonics.SelectedItemsOverride = selected_harmonics;
            }

            this.txtLROLimit1.Text = m_unit_converter.ConvertTo(m_filter.m_lro_filter_limit_1).ToString();
            this.txtLROLimit2.Text = m_unit_converter.ConvertTo(m_filter.m_lro_filter_limit_2).ToString();
        }

        public bool UpdateFilterValues(out string error_message)
        {
            // Same midpoint as in LoadFilterValues, so a radius shown in degrees converts back at
            // the same radius it was displayed with.
            double radial_position = (m_filter.m_test_region_location.m_radial_start + m_filter.m_test_region_location.m_radial_end) / 2.0;
            double value = -1;
            error_message = String.Empty;

            // Fields are written to the filter in panel order, and the method returns false at the
            // first bad value. Every field before that value has already taken its new value.
            m_filter.SetFilterName(txtFilterName.Text);
            m_filter.m_wb_filter_enabled = this.wobble_filter_chkbx.IsChecked.Value;
            m_filter.m_bulge_filter_enabled = chkBulgeEnable.IsChecked.Value;
            m_filter.m_bulge_filter_name = this.txtBulgeFilterName.Text;

            bool valid_bulge_value_conversion = false;
            if (m_filter_use_degree == true)
                valid_bulge_value_conversion = m_unit_converter.ConvertFromDegreesToUnit(radial_position, txtBulgeFilterRadius.Text, ref value);
            else
                valid_bulge_value_conversion = m_unit_converter.ConvertFrom(txtBulgeFilterRadius.Text, out value);

            // The converted radius is truncated to an int, so 12.7 becomes 12.
            if (valid_bulge_value_conversion == true)
                m_filter.m_bulge_filter_radius = (int)value;
            else
            {
                error_message = "Check Bulge Radius Value.";
                return false;
            }

            if (m_unit_converter.ConvertFrom(txtBulgeLimit1.Text, out value))
                m_filter.m_bulge_filter_limit_1 = value;
            else
            {
                error_message = "Check Bulge Limit 1 Value.";
                return false;
            }


            if (m_unit_converter.ConvertFrom(txtBulgeLimit2.Text, out value))
                m_filter.m_bulge_filter_limit_2 = value;
            else
            {
                error_message = "Check Bulge Limit 2 Value.";
                return false;
            }
            m_filter.m_dent_filter_enabled = chkDentEnable.IsChecked.Value;
            m_filter.m_dent_filter_name = this.txtDentFilterName.Text;


            bool valid_dent_value_conversion = false;
            if (m_filter_use_degree == true)
                valid_dent_value_conversion = m_unit_converter.ConvertFromDegreesToUnit(radial_position, txtDentFilterRadius.Text, ref value);
            else
                valid_dent_value_conversion = m_unit_converter.ConvertFrom(txtDentFilterRadius.Text, out value);

            if (valid_dent_value_conversion == true)
                m_filter.m_dent_filter_radius = (int)value;
            else
            {
                error_message = "Check Dent Radius Value.";
                return false;
            }

            if (m_unit_converter.ConvertFrom(txtDentLimit1.Text, out value))
                m_filter.m_dent_filter_limit_1 = value;
            else
            {
                error_message = "Check Dent Limit 1 Value.";
                return false;
            }


            if (m_unit_converter.ConvertFrom(txtDentLimit2.Text, out value))
                m_filter.m_dent_filter_limit_2 = value;
            else
            {
                error_message = "Check Dent Limit 2 Value.";
                return false;
            }

            m_filter.m_lro_filter_enabled = chkLROEnable.IsChecked.Value;

            m_filter.m_lro_comp_filter_name = txtLROFilterName.Text;


            int harmonics;
            // The harmonic count is parsed as a plain integer with no unit conversion and no range
            // check here; the LostFocus handler is what clamps it.
            if (Int32.TryParse(txtLROFilterHarmonics.Text, out harmonics))
                m_filter.m_lro_num_harmonics = harmonics;
            else
            {
                error_message = "Check LRO Number of Harmonics.";
                return false;
            }

            // Each selected item is turned back into its zero-based position in the item list, the
            // inverse of the +1 in LoadFilterValues; harmonic 3 is stored as 2.
            int[] harmonic_array = new int[cbLROFilterExcludeHarmonics.SelectedItems.Count];
            for (int i = 0; i < cbLROFilterExcludeHarmonics.SelectedItems.Count; i++)
            {

                harmonic_array[i] = cbLROFilterExcludeHarmonics.Items.IndexOf(cbLROFilterExcludeHarmonics.SelectedItems[i]);
            }

            // Sorting and then reversing leaves the positions in descending order, so {0, 3, 1}
            // becomes {3, 1, 0}.
            Array.Sort(harmonic_array);
            Array.Reverse(harmonic_array);
            m_filter.m_lro_excluded_harmonics = harmonic_array;

            if (m_unit_converter.ConvertFrom(txtLROLimit1.Text, out value))
                m_filter.m_lro_filter_limit_1 = value;
            else
            {
                error_message = "Check LRO Limit 1 Value.";
                return false;
            }


            if (m_unit_converter.ConvertFrom(txtLROLimit2.Text, out value))
                m_filter.m_lro_filter_limit_2 = value;
            else
            {
                error_message = "Check LRO Limit 2 Value.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Upper bound applied to the harmonic count entered in the panel.
        /// </summary>
        private int MAX_HARMONICS = 32;
        /// <summary>
        /// Ensure number of harmonics is within acceptable bounds.
        /// </summary>
        private void txtLROFilterHarmonics_LostFocus(object sender, RoutedEventArgs e)
        {
            int temp_value;

            // Non-numeric text is reported in a message box and replaced by 1 before clamping.
            if (Int32.TryParse(txtLROFilterHarmonics.Text, out temp_value) == false)
            {
                System.Windows.MessageBox.Show("Check Number of Harmonics." + Environment.NewLine + "Value will be reset to 1.");

                temp_value = 1;
            }

            //check against maximum harmonics
            if (temp_value > MAX_HARMONICS)
                temp_value = MAX_HARMONICS;
            else if (temp_value < 1)
                temp_value = 1;
            // After clamping, 40 becomes 32 and 0 or -5 becomes 1, and the box is rewritten with
            // the clamped value.
            txtLROFilterHarmonics.Text = temp_value.ToString();

            //if the list no longer matches the count, reset excluded harmonics list
            if (cbLROFilterExcludeHarmonics.Items.Count != temp_value)
            {
                // The list is rebuilt only when its length differs from the new count. All
                // selections, the selection override and the filter's stored exclusions are
                // cleared, so earlier choices are not carried over.
                cbLROFilterExcludeHarmonics.SelectedItems.Clear();
                cbLROFilterExcludeHarmonics.Items.Clear();
                cbLROFilterExcludeHarmonics.SelectedItemsOverride = null;
                for (int i = 1; i < temp_value + 1; i++)
                {
                    cbLROFilterExcludeHarmonics.Items.Add(i);
                }
                Array.Clear(m_filter.m_lro_excluded_harmonics, 0, m_filter.m_lro_excluded_harmonics.Length);
            }
        }
        /// <summary>
        /// Validate the filter configuration when Return or Tab is pressed.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Runs in the preview phase, before the focused control handles the key. The event is
            // not marked handled, so Return and Tab still reach that control.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                string filter_error_msg;
                // The text boxes are not copied into the filter first, so this check sees whatever
                // UpdateFilterValues last wrote.
                if(m_filter.ValidateUserConfig(out filter_error_msg) == false)
                {
                    System.Windows.MessageBox.Show(filter_error_msg);
                }
            }
        }
    }
}
