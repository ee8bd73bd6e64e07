/*
 * User control that edits a JobDetails object through text boxes and a date picker, syncing both
 * ways by hand. Setting Job loads the fields, and every edit writes back and saves through
 * JobDetailsStore. The _syncing flag stops the TextChanged events raised while loading from
 * committing half-loaded data. WireFields runs on Loaded and on every Job change, removing
 * handlers before adding them so they are never attached twice. ViewDetailLines is copied into a
 * text block whenever it changes.
 */
using System.Windows;
using System.Windows.Controls;
using QuareTro.Builder.Core;
using QuareTro.Builder.Services;

namespace QuareTro.Builder;

public partial class JobDetailsSection : UserControl
{
    /// <summary>
    /// Changing Job reloads the fields and rewires handlers through OnJobChanged.
    /// </summary>
    public static readonly DependencyProperty JobProperty =
        DependencyProperty.Register(
            nameof(Job),
            typeof(JobDetails),
            typeof(JobDetailsSection),
            new PropertyMetadata(null, OnJobChanged));

    public JobDetails? Job
    {
        get => (JobDetails?)GetValue(JobProperty);
        set => SetValue(JobProperty, value);
    }

    /// <summary>
    /// Defaults to "—"; its callback does nothing because OnPropertyChanged pushes the value into
    /// the text block.
    /// </summary>
    public static readonly DependencyProperty ViewDetailLinesProperty =
        DependencyProperty.Register(
            nameof(ViewDetailLines),
            typeof(string),
            typeof(JobDetailsSection),
            new PropertyMetadata("—", (_, _) => { }));

    public string ViewDetailLines
    {
        get => (string)GetValue(ViewDetailLinesProperty);
        set => SetValue(ViewDetailLinesProperty, value);
    }

    /// <summary>
    /// True only while LoadFromJob writes into the controls.
    /// </summary>
    private bool _syncing;

    public JobDetailsSection()
    {
        InitializeComponent();
        // Wiring again on Loaded is harmless because WireFields unsubscribes first; with no Job it
        // does nothing.
        Loaded += (_, _) => WireFields();
    }

    private static void OnJobChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is JobDetailsSection section)
        {
            section.LoadFromJob();
            section.WireFields();
        }
    }

    private void WireFields()
    {
        if (Job == null)
        {
            return;
        }

        // Unsubscribing first keeps repeated calls from adding duplicate handlers, which would
        // save several times per keystroke.
        JobNameBox.TextChanged -= OnFieldChanged;
        SiteBox.TextChanged -= OnFieldChanged;
        CustomerBox.TextChanged -= OnFieldChanged;
        PreparedByBox.TextChanged -= OnFieldChanged;
        NotesBox.TextChanged -= OnFieldChanged;
        ReportDatePicker.SelectedDateChanged -= OnDateChanged;

        JobNameBox.TextChanged += OnFieldChanged;
        SiteBox.TextChanged += OnFieldChanged;
        CustomerBox.TextChanged += OnFieldChanged;
        PreparedByBox.TextChanged += OnFieldChanged;
        NotesBox.TextChanged += OnFieldChanged;
        ReportDatePicker.SelectedDateChanged += OnDateChanged;

        LoadFromJob();
        // Copies the current value, since ViewDetailLines may have been set before wiring
        // happened.
        ViewDetailsBlock.Text = ViewDetailLines;
    }

    public void RefreshFromJob() => LoadFromJob();

    private void LoadFromJob()
    {
        if (Job == null || _syncing)
        {
            return;
        }

        // Each Text assignment raises TextChanged, which reaches CommitToJob. Without this flag,
        // setting JobNameBox would save the job with the old SiteBox text written over
        // SiteAddress.
        _syncing = true;
        JobNameBox.Text = Job.JobName;
        SiteBox.Text = Job.SiteAddress;
        CustomerBox.Text = Job.Customer;
        PreparedByBox.Text = Job.PreparedBy;
        NotesBox.Text = Job.Notes;
        // ReportDate is a DateOnly; the picker gets it as midnight on that date.
        ReportDatePicker.SelectedDate = Job.ReportDate.ToDateTime(TimeOnly.MinValue);
        _syncing = false;
    }

    private void OnFieldChanged(object sender, TextChangedEventArgs e) => CommitToJob();

    /// <summary>
    /// Writes every field back and saves on each keystroke. A cleared date picker leaves the
    /// existing ReportDate unchanged.
    /// </summary>
    public void CommitToJob()
    {
        if (Job == null || _syncing)
        {
            return;
        }

        Job.JobName = JobNameBox.Text;
        Job.SiteAddress = SiteBox.Text;
        Job.Customer = CustomerBox.Text;
        Job.PreparedBy = PreparedByBox.Text;
        Job.Notes = NotesBox.Text;
        if (ReportDatePicker.SelectedDate is { } selectedDate)
        {
            Job.ReportDate = DateOnly.FromDateTime(selectedDate);
        }
        JobDetailsStore.Save(Job);
    }

    /// <summary>
    /// Saves only the date; clearing the picker does not clear the job's date.
    /// </summary>
    private void OnDateChanged(object sender, SelectionChangedEventArgs e)
    {
        if (Job == null || _syncing || ReportDatePicker.SelectedDate is not { } selectedDate)
        {
            return;
        }

        Job.ReportDate = DateOnly.FromDateTime(selectedDate);
        JobDetailsStore.Save(Job);
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // The null check covers property changes raised before the named text block exists.
        if (e.Property == ViewDetailLinesProperty && ViewDetailsBlock != null)
        {
            ViewDetailsBlock.Text = ViewDetailLines;
        }
    }
}
