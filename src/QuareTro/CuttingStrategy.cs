namespace QuareTro
{
    public enum CuttingStrategy
    {
        SmartAuto,              // Automatically selects the best strategy
        RipFirstThenCrosscut,   // Rip parts to width first, then cut to length
        CrosscutFirstThenRip,   // Cut parts to length first, then rip to width
        GuillotineOnly,         // Only guillotine-style cuts across the whole sheet
        AdvancedNesting,
        CncNesting
    }

    public enum OptimizationPriority
    {
        MinimizeWaste,
        MinimizeCuts,
        FastestToExecute,
        Balanced
    }
}

namespace QuareTro.Models
{
    /// <summary>
    /// Tolerances used throughout the codebase.
    /// </summary>
    internal static class Tolerances
    {
        /// <summary>
        /// The geometry tolerance is 1/64, which is 0.015625 in the model's length units.
        /// </summary>
        public const double Geom = 1.0 / 64.0;
        /// <summary>
        /// This is tighter than Geom and is used for exact edge tests.
        /// </summary>
        public const double ClearCut = 0.001;    // for exact edge tests
        public const double Score = 0.0001;      // for scoring
    }

}
