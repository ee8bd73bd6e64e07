using System;
using System.Globalization;
using System.Windows.Data;
using QuareTro.Services;
using QuareTro.Wpf.Services;
using QuareTro.Wpf.ViewModels;

namespace QuareTro.Wpf.Converters;

/// <summary>
/// Unit-aware converter between a stored working measurement in
/// inches and its display representation. Two-way because the
/// dimensions panel binds <c>TextBox.Text</c> directly to the
/// underlying inches value.
///
/// Two bindings (so the dimensions panel can re-format when the
/// tape toggle changes without rebinding the value):
///
/// <list type="bullet">
///   <item>Working inches (<c>double</c>)</item>
///   <item><see cref="DimensionDisplayMode"/> from
///         <c>MainViewModel.DimensionDisplayMode</c></item>
/// </list>
///
/// Forward direction reads both bindings and emits a string.
/// Backward direction parses the string into inches and leaves
/// the display mode binding untouched.
/// </summary>
public sealed class WorkingUnitsConverter : IMultiValueConverter
{
    // The last display mode seen by Convert; ConvertBack uses it
    // to pick the unit for numbers typed without a unit suffix.
    private DimensionDisplayMode _lastMode = DimensionDisplayMode.ImperialFraction64;

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Fewer than two values means the multi-binding is incomplete; show empty text instead of
        // indexing out of range.
        if (values is null || values.Length < 2) return string.Empty;
        // A missing or non-double value formats as zero rather than failing the binding.
        double inches = values[0] is double d ? d : 0;
        if (values[1] is DimensionDisplayMode mode)
        {
            // Only a real mode updates the cache; an unset or wrong-typed mode binding keeps
            // formatting with the previous mode.
            _lastMode = mode;
        }
        return DimensionFormatter.Format(inches, _lastMode);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        // Returning Binding.DoNothing for the mode means the
        // converter doesn't try to write back to the
        // DimensionDisplayMode property. The inches value flows through.
        var noOp = new object[] { Binding.DoNothing, Binding.DoNothing };
        if (value is not string text || string.IsNullOrWhiteSpace(text)) return noOp;

        // A parse failure returns DoNothing for both bindings, so the stored inches keep their
        // last good value.
        if (!WoodworkingPhraseParser.TryParse(text, out double n, out MeasurementUnit unit))
        {
            // Malformed: abort the commit.
            return noOp;
        }

        // If the text parsed without an explicit unit suffix, bare
        // numbers adopt the unit of the last display mode: millimeters
        // for the metric tape, inches otherwise.
        if (unit == MeasurementUnit.Unspecified)
        {
            // A bare number's meaning depends on the mode the last Convert saw, so the same text
            // can store different inches after the tape toggle changes.
            unit = DefaultUnitFor(_lastMode);
        }

        double inches = WoodworkingPhraseParser.ToInches(n, unit);
        return new object[] { inches, Binding.DoNothing };
    }

    /// <summary>
    /// Every mode other than Metric falls back to inches, including any mode added later.
    /// </summary>
    private static MeasurementUnit DefaultUnitFor(DimensionDisplayMode mode) => mode switch
    {
        DimensionDisplayMode.Metric => MeasurementUnit.Millimeters,
        _ => MeasurementUnit.Inches,
    };
}
