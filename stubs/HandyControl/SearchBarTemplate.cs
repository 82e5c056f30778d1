// Stand-in for HandyControl: the SearchBar's look (Themes/Generic.xaml: PART_TextBox, PART_ClearButton,
// PART_Placeholder, as the Shell's list views read them), the clear button, and the MessageBox type name.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]

namespace HandyControl.Controls
{
    public partial class SearchBar
    {
        static SearchBar() => DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchBar), new FrameworkPropertyMetadata(typeof(SearchBar)));

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_ClearButton") is Button clear) clear.Click += (s, e) => Clear();
        }
    }

    public partial class MessageBox : Window
    {
    }
}
