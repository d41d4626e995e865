/*
 * Edits a DefaultTreadFilter in a WPF panel, writing straight into the filter's public fields. The
 * constructor hides the circumference group when motors are off and fills every control through
 * LoadFilterValues, converting stored lengths to display units with GenericUnitConverter.
 * UpdateFilterValues reads the controls back in a fixed order, converting from display units, and
 * returns false with a message at the first value that fails. Fields written before that point
 * keep their new values. Leaving the harmonics box clamps its count and rebuilds the exclusion
 * list to match.
 */
using System;
using System.Windows.Controls;
using System.Windows;

using System.IO.MemoryMappedFiles;
using Util;
using ScanDataLib;
using Newtonsoft.Json;
using Xceed.Wpf.Toolkit;

namespace TorveTra
{
    /// <summary>
    /// Interaction logic for DefaultTreadFilterSettings.xaml
    /// </summary>
    public partial class DefaultTreadFilterSettings : UserControl
    {
        DefaultTreadFilter m_filter;
        private GenericUnitConverter m_unit_converter;
        /// <summary>
        /// When true, the tread bump radius is shown and entered in degrees rather than in length
        /// units.
        /// </summary>
        private bool m_filter_use_degree;
        public DefaultTreadFilterSettings(DefaultTreadFilter tread_filter, string units, bool filter_use_degree, bool motion)
        {
            InitializeComponent();

            if (motion == false)
            {
                Circumference_GrpBox.Visibility = Visibility.Collapsed;
            }

            m_filter = tread_filter;
            m_filter_use_degree = filter_use_degree;
            m_unit_converter = new GenericUnitConverter(units);

            LoadFilterValues();
        }

        /// <summary>
        /// This upper bound is enforced only when the harmonics box loses focus; UpdateFilterValues
        /// accepts any integer.
        /// </summary>
        private int MAX_HARMONICS = 32;

        public void LoadFilterValues()
        {
            // Filter
            txtFilterName.Text = m_filter.GetFilterName();

            // Enable
            tread_rejection_chkbx.IsChecked = m_filter.m_tread_rejection_enabled;

            // RRO
            chkRROEnable.IsChecked = m_filter.m_rro_filter_enabled;
            // The box shows the composite result name, and the first-harmonic name is not edited
            // in this panel.
            txtRROFilterName.Text = m_filter.m_rro_comp_filter_name;
            txtRROFilterHarmonics.Text = m_filter.m_rro_num_harmonics.ToString();

            // Items are the harmonics 1..n, so an item's index equals its harmonic minus one.
            for (int i = 1; i < m_filter.m_rro_num_harmonics + 1; i++)
            {
                cbRROFilterExcludeHarmonics.Items.Add(i);
            }

            cbRROFilterExcludeHarmonics.MaxDropDownHeight = 100;

            // Stored zero-based indices are shifted up to select the matching items; for example,
            // stored [3,1] selects harmonics 4 and 2.
            if (m_filter.m_rro_excluded_harmonics.Length > 0)
            {
                int[] numbers = new int[m_filter.m_rro_excluded_harmonics.Length];
                for (int i = 0; i < m_filter.m_rro_excluded_harmonics.Length; i++)
                {
                    numbers[i] = m_filter.m_rro_excluded_harmonics[i] + 1; //Harmonics start at 1
                }
                cbRROFilterExcludeHarmonics.SelectedItemsOverride = numbers;
            }

            // Limits are stored in the filter's base unit and converted only for display.
            txtRROLimit1.Text = m_unit_converter.ConvertTo(m_filter.m_rro_filter_limit_1).ToString();
            txtRROLimit2.Text = m_unit_converter.ConvertTo(m_filter.m_rro_filter_limit_2).ToString();

            // Circumference
            chkCEnable.IsChecked = m_filter.m_circumference_filter_enabled;
            txtCFilterName.Text = m_filter.m_circumference_filter_name;
            txtCFilterNominal.Text = m_unit_converter.ConvertTo(m_filter.m_circumference_filter_nominal).ToString();
            txtCLimit1Low.Text = m_unit_converter.ConvertTo(m_filter.m_circumference_filter_limit_1_low).ToString();
            txtCLimit2Low.Text = m_unit_converter.ConvertTo(m_filter.m_circumference_filter_limit_2_low).ToString();
            txtCLimit1High.Text = m_unit_converter.ConvertTo(m_filter.m_circumference_filter_limit_1_high).ToString();
            txtCLimit2High.Text = m_unit_converter.ConvertTo(m_filter.m_circumference_filter_limit_2_high).ToString();

            // Tread Bump
            chkTBEnable.IsChecked = m_filter.m_tread_bump_filter_enabled;
            txtTBFilterName.Text = m_filter.m_tread_bump_filter_name;
            if (m_filter_use_degree == true)
            {
                // In degree mode, the radius is shown in degrees at the tread spindle offset, and
                // UpdateFilterValues converts it back to microns at the same position.
                txtTBFilterRadius.Text = m_unit_converter.ConvertToDegreesFromMicrons(m_filter.m_test_region_location.m_tread_spindle_offset, m_filter.m_tread_bump_filter_radius).ToString();
                txtTBFilterRadiusUnit.Text = "degree";
            }
            else
            {
                txtTBFilterRadius.Text = m_unit_converter.ConvertToNoUnit(m_filter.m_tread_bump_filter_radius).ToString();
                txtTBFilterRadiusUnit.Text = m_unit_converter.m_current_measurement_type;
            }
            txtTBLimit1.Text = m_unit_converter.ConvertTo(m_filter.m_tread_bump_filter_limit_1).ToString();
            txtTBLimit2.Text = m_unit_converter.ConvertTo(m_filter.m_tread_bump_filter_limit_2).ToString();
        }

        public bool UpdateFilterValues(out string error_message)
        {
            // The same variable receives each converted value in turn.
            double tempValue = -1;
            error_message = string.Empty;

            // Filter
            m_filter.SetFilterName(txtFilterName.Text);

            // Enable
            m_filter.m_tread_rejection_enabled = tread_rejection_chkbx.IsChecked.Value;

            // RRO
            m_filter.m_rro_filter_enabled = chkRROEnable.IsChecked.Value;
            m_filter.m_rro_comp_filter_name = txtRROFilterName.Text;
            int harmonics;
            // The count is parsed here but not clamped.
            if (Int32.TryParse(txtRROFilterHarmonics.Text, out harmonics))
            {
                m_filter.m_rro_num_harmonics = harmonics;
            }
            else
            {
                error_message = "Check RRO Number of Harmonics.";
                return false;
            }

            // Each selected harmonic is stored as its item index. The sort and reverse leave the
            // indices descending, so Process can remove them in order without shifting the ones
            // still to come; for example, selecting 2 and 4 stores [3,1].
            int[] values = new int[cbRROFilterExcludeHarmonics.SelectedItems.Count];
            for (int i = 0; i < cbRROFilterExcludeHarmonics.SelectedItems.Count; i++)
            {
                values[i] = cbRROFilterExcludeHarmonics.Items.IndexOf(cbRROFilterExcludeHarmonics.SelectedItems[i]);
            }

            Array.Sort(values);
            Array.Reverse(values);
            m_filter.m_rro_excluded_harmonics = values;

            if (m_unit_converter.ConvertFrom(txtRROLimit1.Text, out tempValue))
            {
                m_filter.m_rro_filter_limit_1 = tempValue;
            }
            else
            {
                error_message = "Check RRO Limit 1 Value.";
                return false;
            }
            if (m_unit_converter.ConvertFrom(txtRROLimit2.Text, out tempValue))
            {
                m_filter.m_rro_filter_limit_2 = tempValue;
            }
            else
            {
                error_message = "Check RRO Limit 2 Value.";
                return false;
            }

            // Circumference
            m_filter.m_circumference_filter_enabled = this.chkCEnable.IsChecked.Value;
            m_filter.m_circumference_filter_name = txtCFilterName.Text;

            // The circumference values are truncated to whole numbers by the cast; for example,
            // 1755999.7 becomes 1755999. The RRO and bump limits keep their fractions.
            if (m_unit_converter.ConvertFrom(txtCFilterNominal.Text, out tempValue))
            {
                m_filter.m_circumference_filter_nominal = (int)tempValue;
            }
            else
            {
                error_message = "Check Circumference Nominal Value.";
                return false;
            }
            if (m_unit_converter.ConvertFrom(txtCLimit1Low.Text, out tempValue))
            {
                m_filter.m_circumference_filter_limit_1_low = (int)tempValue;
            }
            else
            {
                error_message = "Check Circumference Limit 1 Low Value.";
                return false;
            }
            if (m_unit_converter.ConvertFrom(txtCLimit1High.Text, out tempValue))
            {
                m_filter.m_circumference_filter_limit_1_high = (int)tempValue;
            }
            else
            {
                error_message = "Check Circumference Limit 1 High Value.";
                return false;
            }
            if (m_unit_converter.ConvertFrom(txtCLimit2Low.Text, out tempValue))
            {
                m_filter.m_circumference_filter_limit_2_low = (int)tempValue;
            }
            else
            {
                error_message = "Check Circumference Limit 2 Low Value.";
                return false;
            }
            if (m_unit_converter.ConvertFrom(txtCLimit2High.Text, out tempValue))
            {
                m_filter.m_circumference_filter_limit_2_high = (int)tempValue;
            }
            else
            {
                error_message = "Check Circumference Limit 2 High Value.";
                return false;
            }

            // Tread Bump
            m_filter.m_tread_bump_filter_enabled = chkTBEnable.IsChecked.Value;
            m_filter.m_tread_bump_filter_name = txtTBFilterName.Text;

            bool valid_tb_value_conversion = false;
            // In degree mode the text is converted back to length at the same spindle offset that
            // LoadFilterValues used for display.
            if (m_filter_use_degree == true)
                valid_tb_value_conversion = m_unit_converter.ConvertFromDegreesToUnit(m_filter.m_test_region_location.m_tread_spindle_offset, txtTBFilterRadius.Text, ref tempValue);
            else
                valid_tb_value_conversion = m_unit_converter.ConvertFrom(txtTBFilterRadius.Text, out tempValue);

            if (valid_tb_value_conversion == true)
            {
                // The radius field is an int, so the converted value is truncated.
                m_filter.m_tread_bump_filter_radius = (int)tempValue;
            }
            else
            {
                error_message = "Check Tread Bump Radius Value.";
                return false;
            }
            if (m_unit_converter.ConvertFrom(txtTBLimit1.Text, out tempValue))
            {
                m_filter.m_tread_bump_filter_limit_1 = tempValue;
            }
            else
            {
                error_message = "Check Tread Bump Limit 1 Value.";
                return false;
            }
            if (m_unit_converter.ConvertFrom(txtTBLimit2.Text, out tempValue))
            {
                m_filter.m_tread_bump_filter_limit_2 = tempValue;
            }
            else
            {
                error_message = "Check Tread Bump Limit 2 Value.";
                return false;
            }

            // Reached only when every conversion above has succeeded.
            return true;
        }

        private void txtRROFilterHarmonics_LostFocus(object sender, RoutedEventArgs e)
        {
            int harmonics;
            // Text that is not a number is reported and then reset to 1.
            if (!Int32.TryParse(txtRROFilterHarmonics.Text, out harmonics))
            {
                System.Windows.MessageBox.Show("Check Number of Harmonics." + Environment.NewLine + "Value will be reset to 1.");
                harmonics = 1; //Set the default value
            }

            // Zero and negative values become 1.
            if (harmonics > MAX_HARMONICS)
            {
                // Larger counts are capped; for example, 40 becomes 32.
                harmonics = MAX_HARMONICS;
            }
            else if (harmonics < 1)
            {
                harmonics = 1;
            }
            txtRROFilterHarmonics.Text = harmonics.ToString();

            // The exclusion list is rebuilt only when the count differs from the listed one, so
            // old indices can't point past the new list.
            if (cbRROFilterExcludeHarmonics.Items.Count != harmonics)
            {
                // Clear
                cbRROFilterExcludeHarmonics.Items.Clear();
                cbRROFilterExcludeHarmonics.SelectedItems.Clear();
                cbRROFilterExcludeHarmonics.SelectedItemsOverride = null;

                for (int i = 1; i < harmonics + 1; i++)
                {
                    cbRROFilterExcludeHarmonics.Items.Add(i);
                }
                // The stored exclusions on the filter are cleared along with the list selection,
                // and UpdateFilterValues rebuilds the array from the list.
                Array.Clear(m_filter.m_rro_excluded_harmonics, 0, m_filter.m_rro_excluded_harmonics.Length);
            }
        }
    }
}
