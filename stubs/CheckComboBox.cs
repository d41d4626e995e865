// Stand-in for the WPF toolkit's CheckComboBox (NuGet does not serve the toolkit): a multi-select
// list with the members the settings controls use.
using System.Collections;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class CheckComboBox : ListBox
    {
        private IEnumerable m_selected_items_override;

        public CheckComboBox()
        {
            SelectionMode = SelectionMode.Multiple;
        }

        public double MaxDropDownHeight
        {
            get { return MaxHeight; }
            set { MaxHeight = value; }
        }

        /// <summary>
        /// Setting it selects those of the items that the list holds; null clears the selection.
        /// </summary>
        public IEnumerable SelectedItemsOverride
        {
            get { return m_selected_items_override; }
            set
            {
                m_selected_items_override = value;
                SelectedItems.Clear();
                if (value == null)
                {
                    return;
                }
                foreach (object item in value)
                {
                    if (Items.Contains(item))
                    {
                        SelectedItems.Add(item);
                    }
                }
            }
        }
    }
}
