/*
 * Code-behind for a logo control that only loads its XAML content.
 */
using System.Windows.Controls;

namespace QuareTro.Builder;

public partial class BrandLogo : UserControl
{
    public BrandLogo() => InitializeComponent();
}
