/*
 * Supplies the default garage size and builds wall and gable layout inputs for it. Door geometry,
 * the minimum wall length and the stagger all come from WallPanelLayout. Every input uses
 * horizontal hanging. WallInput and GableInput do not check their arguments; ValidateWallSize
 * returns the message a caller can show before building them. WallInput takes feet, while
 * GableInput converts feet to inches itself.
 */
using System.Collections.Generic;
using QuareTro.Builder.Core;

namespace QuareTro.Builder
{
    public static class GarageExampleLayout
    {
        public const double DefaultWallLengthFeet = 30;
        public const double DefaultWallHeightFeet = 8;
        public const double DefaultDoorWidthFeet = 10;

        public static IReadOnlyList<WallOpening> Openings(
            double wallLengthFeet,
            double wallHeightFeet,
            double doorWidthFeet = DefaultDoorWidthFeet,
            int doorCount = 2)
            => WallPanelLayout.GarageOpenings(wallLengthFeet, wallHeightFeet, doorWidthFeet, doorCount);

        /// <summary>Null when valid; otherwise a short error message.</summary>
        public static string? ValidateWallSize(
            double wallLengthFeet,
            double wallHeightFeet,
            double doorWidthFeet = DefaultDoorWidthFeet,
            int doorCount = 2)
        {
            // Checks run in order and the first failure wins; zero length with doorCount 3 reports
            // only the length message.
            if (wallLengthFeet <= 0 || wallHeightFeet <= 0)
            {
                return "Enter wall length and height greater than zero.";
            }

            if (doorCount is < 0 or > 2)
            {
                return "Door count must be 0, 1, or 2.";
            }

            if (doorCount > 0 && doorWidthFeet <= 0)
            {
                return "Enter each door width greater than zero.";
            }

            // With no doors there is no minimum length to enforce.
            if (doorCount == 0)
            {
                return null;
            }

            var minLength = WallPanelLayout.MinGarageWallLengthFeet(doorWidthFeet, doorCount);
            // A 0.01 ft tolerance lets a length a hair under the minimum, from floating-point
            // feet, still pass.
            if (wallLengthFeet + 0.01 < minLength)
            {
                var label = doorCount == 1 ? "one" : "two";
                return $"Wall length must be at least {minLength:0.#}′ for {label} {doorWidthFeet:0.#}′ door(s) (with jambs).";
            }

            return null;
        }

        /// <summary>
        /// The stagger comes from the stock preset's default for horizontal hanging rather than
        /// from the caller.
        /// </summary>
        public static WallLayoutInput WallInput(
            double wallLengthFeet,
            double wallHeightFeet,
            double doorWidthFeet = DefaultDoorWidthFeet,
            int doorCount = 2,
            PanelStockPreset stock = PanelStockPreset.Size4x8)
        {
            var openings = Openings(wallLengthFeet, wallHeightFeet, doorWidthFeet, doorCount);
            var stagger = WallPanelLayout.DefaultStaggerInches(stock, PanelHangDirection.Horizontal);
            return new WallLayoutInput(wallLengthFeet, wallHeightFeet, stock,
                PanelHangDirection.Horizontal, stagger, openings);
        }

        /// <summary>
        /// Index 1 and any unknown index fall back to 6-in-12. Index 3 is the 12/12 item of the
        /// pitch combos.
        /// </summary>
        public static RoofPitch PitchFromComboIndex(int index) => index switch
        {
            0 => RoofPitch.Common4,
            2 => RoofPitch.Common8,
            3 => RoofPitch.FromRisePer12(12),
            4 => RoofPitch.FromRisePer12(12),
            _ => RoofPitch.Common6
        };

        /// <summary>
        /// Converts feet to inches and passes length, ridge and eave in that order. The ridge
        /// height is computed over the full wall length as the span.
        /// </summary>
        public static GableLayoutInput GableInput(
            double wallLengthFeet,
            double wallHeightFeet,
            RoofPitch pitch,
            PanelStockPreset stock = PanelStockPreset.Size4x8)
        {
            var lengthInches = wallLengthFeet * 12.0;
            var eaveInches = wallHeightFeet * 12.0;
            var ridgeInches = pitch.RidgeHeightInches(lengthInches);
            var stagger = WallPanelLayout.DefaultStaggerInches(stock, PanelHangDirection.Horizontal);
            return new GableLayoutInput(lengthInches, ridgeInches, eaveInches, stock,
                PanelHangDirection.Horizontal, stagger);
        }
    }
}
