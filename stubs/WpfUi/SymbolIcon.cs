// Stand-in for the WPF-UI library (package WPF-UI), which NuGet does not serve here.
// Only what the launcher uses: SymbolIcon with its Symbol property, and the XAML namespace.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]

namespace Wpf.Ui.Controls
{
    /// <summary>
    /// The symbols the launcher's title bar uses.
    /// </summary>
    public enum SymbolRegular
    {
        Info24,
        Subtract48,
        Square48,
        SquareMultiple48,
        Dismiss48,
    }

    /// <summary>
    /// Shows the glyph of its symbol from the Windows icon font.
    /// </summary>
    public class SymbolIcon : TextBlock
    {
        public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register(
            nameof(Symbol), typeof(SymbolRegular), typeof(SymbolIcon),
            new PropertyMetadata(SymbolRegular.Info24, (d, e) => ((SymbolIcon)d).Text = GlyphOf((SymbolRegular)e.NewValue)));

        public SymbolIcon()
        {
            FontFamily = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets");
            Text = GlyphOf(Symbol);
        }

        public SymbolRegular Symbol
        {
            get => (SymbolRegular)GetValue(SymbolProperty);
            set => SetValue(SymbolProperty, value);
        }

        private static string GlyphOf(SymbolRegular symbol)
        {
            switch (symbol)
            {
                case SymbolRegular.Subtract48: return "\uE921";
                case SymbolRegular.Square48: return "\uE922";
                case SymbolRegular.SquareMultiple48: return "\uE923";
                case SymbolRegular.Dismiss48: return "\uE8BB";
                default: return "\uE946";
            }
        }
    }
}
