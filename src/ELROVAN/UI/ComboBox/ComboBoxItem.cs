using System.Windows.Forms;

namespace ELROVAN.UI.ComboBox
{
	/// <summary>
	/// helper class for combobox controls
	/// </summary>
	public class ComboBoxItem<TValueType>
	{
		public ComboBoxItem(string text)
		{
			Text = text;
		}
		public ComboBoxItem(string text, TValueType value)
		{
			Text = text;
			Value = value;
		}
		public string Text { get; set; }
		public TValueType Value { get; set; }

		public override string ToString()
		{
			return Text;
		}

		/// <summary>Set the combo box's currently selected item to the Item with the given value</summary>
		public static void SetSelected(System.Windows.Forms.ComboBox comboBox, TValueType selectedValue)
		{
			var selectedIndex = 0;

			foreach (ComboBoxItem<TValueType> item in comboBox.Items)
			{
				if (item.Value.Equals(selectedValue))
					break;
				selectedIndex++;
			}

			comboBox.SelectedIndex = selectedIndex;
		}

		/// <summary>Returns the currently selected value</summary>
		public static TValueType GetSelected(System.Windows.Forms.ComboBox comboBox)
		{
			var selected = (ComboBoxItem<TValueType>)comboBox.SelectedItem;
			return selected.Value;
		}
	}
}
