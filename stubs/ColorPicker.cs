// Stand-in for the ColorPicker of Xceed's WPF toolkit (Extended.Wpf.Toolkit is not served by
// NuGet here): a drop-down of the named WPF colours, each shown on its own colour, with the
// SelectedColor and SelectedColorText ("#AARRGGBB") that AddServerWindow uses.
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit {
    public class ColorPicker : ComboBox {
        public ColorPicker() {
            foreach (PropertyInfo colour in typeof(Colors).GetProperties()) {
                AddColour(colour.Name, (Color)colour.GetValue(null));
            }
        }

        /// <summary>
        /// A colour that is not one of the named ones is added to the list, so a stored colour
        /// stays selectable.
        /// </summary>
        public Color? SelectedColor {
            get { return (SelectedItem as ComboBoxItem)?.Tag as Color?; }
            set {
                ComboBoxItem item = Items.Cast<ComboBoxItem>().FirstOrDefault(i => (Color)i.Tag == value);
                if (item == null && value != null) {
                    item = AddColour(value.ToString(), value.Value);
                }
                SelectedItem = item;
            }
        }

        public string SelectedColorText {
            get { return SelectedColor?.ToString(); }
        }

        private ComboBoxItem AddColour(string name, Color colour) {
            ComboBoxItem item = new ComboBoxItem {
                Content = name,
                Tag = colour,
                Background = new SolidColorBrush(colour)
            };
            Items.Add(item);
            return item;
        }
    }
}
