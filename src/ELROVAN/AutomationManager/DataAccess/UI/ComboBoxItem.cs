using System.Windows.Forms;

namespace ELROVAN.AutomationManager.DataAccess.UI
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
		public static void SetSelected(ComboBox comboBox, TValueType selectedValue)
		{
			var selectedIndex = 0;

			foreach (ComboBoxItem<TValueType> item in comboBox.Items)
			{
				if (item.Value.Equals(selectedValue))
					break;
				selectedIndex++;
			}

			if (selectedIndex == comboBox.Items.Count)
				selectedIndex = -1;

			comboBox.SelectedIndex = selectedIndex;
		}

		/// <summary>Returns the currently selected value</summary>
		public static TValueType GetSelected(ComboBox comboBox)
		{
			var selected = (ComboBoxItem<TValueType>)comboBox.SelectedItem;
			return selected.Value;
		}
	}
}
