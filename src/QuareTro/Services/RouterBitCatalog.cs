/*
 * Supplies the built-in router bits: four fixed diameters from 1/8" to 1/2", none marked
 * user-added, with the 1/4" compression bit carrying the default id.
 */
using System.Collections.Generic;
using QuareTro.Models;

namespace QuareTro.Services;

public static class RouterBitCatalog
{
    public const string DefaultBitId = "bit-1-4";

    /// <summary>
    /// Each call builds a new list of new RouterBit objects, in ascending diameter order.
    /// </summary>
    public static IReadOnlyList<RouterBit> CreateDefaults() =>
        new List<RouterBit>
        {
            new RouterBit { Id = "bit-1-8", Name = "1/8\" spiral", DiameterInches = .125, IsUserAdded = false },
            new RouterBit { Id = DefaultBitId, Name = "1/4\" compression", DiameterInches = .250, IsUserAdded = false },
            new RouterBit { Id = "bit-3-8", Name = "3/8\" spiral", DiameterInches = .375, IsUserAdded = false },
            new RouterBit { Id = "bit-1-2", Name = "1/2\" compression", DiameterInches = .500, IsUserAdded = false }
        };
}
