using System;

namespace QuareTro.Models
{
    [Serializable]
    public sealed class RouterBit
    {
        /// <summary>Extra CNC nest clearance added to the bit diameter by default, in inches.</summary>
        public const double DefaultClearanceInches = 0.0;

        /// <summary>Stable id.</summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");

        public string Name { get; set; } = string.Empty;

        /// <summary>Diameter in inches (cut width / tool bite).</summary>
        public double DiameterInches { get; set; }

        public bool IsUserAdded { get; set; }

        /// <summary>Display label for pickers (e.g. "Straight 1/4 (0.25")").</summary>
        public string Caption =>
            string.IsNullOrWhiteSpace(Name)
                ? $"{DiameterInches:0.####}\""
                : $"{Name} ({DiameterInches:0.####}\")";

        /// <summary>
        /// The copy keeps the same Id, so the original and the clone compare as the same bit
        /// wherever Id is the key.
        /// </summary>
        public RouterBit Clone() => new RouterBit
        {
            Id = Id,
            Name = Name,
            DiameterInches = DiameterInches,
            IsUserAdded = IsUserAdded
        };
    }
}
