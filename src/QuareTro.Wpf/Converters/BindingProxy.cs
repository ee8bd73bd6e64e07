/*
 * Exposes one Data dependency property on a Freezable that returns fresh instances of itself when
 * cloned.
 */
using System.Windows;

namespace QuareTro.Wpf.Converters;

public sealed class BindingProxy : Freezable
{
    /// <summary>
    /// Freezable cloning calls this, so it must return a new BindingProxy and not another Freezable
    /// type.
    /// </summary>
    protected override Freezable CreateInstanceCore() => new BindingProxy();

    public object Data
    {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register(nameof(Data), typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
}
