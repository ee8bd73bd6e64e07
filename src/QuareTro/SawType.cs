/*
 * Lists three saw types: standard table, sliding table and extended capacity.
 */
namespace QuareTro
{
    public enum SawType
    {
        StandardTableSaw,
        SlidingTableSaw,
        ExtendedCapacitySaw
    }


}
