/*
 * Looks up the gold price for an extension count in a fixed table of 57 prices. The count is
 * 1-based, and any count past the end of the table costs 0.
 */
using System.Collections.Generic;

public class ExtensionCost
{

    /// <summary>
    /// The count is used as a 1-based index: 10 reads GOLD_PRICE[9] = 5000, and 57 reads the last
    /// entry. Counts 1 to 9 cost 0, and 58 or more returns 0 through the guard.
    /// </summary>
    public static long GoldPriceFor(int numExtension)
    {
        // Values beyond the list length cost nothing instead of throwing.
        if (numExtension > GOLD_PRICE.Count)
        {
            return 0;
        }
        return GOLD_PRICE[numExtension - 1];
    }

    /// <summary>
    /// The later entries, such as 3000000000, go past the range of int, so the table holds long
    /// values.
    /// </summary>
    private static readonly List<long> GOLD_PRICE = new List<long>
    {
        0,
        0,
        0,
        0,
        0,
        0,
        0,
        0,
        0,
        5000,
        50000,
        75000,
        100000,
        125000,
        250000,
        375000,
        500000,
        1000000,
        1000000,
        1000000,
        1250000,
        1250000,
        2500000,
        3750000,
        5000000,
        6250000,
        7500000,
        7500000,
        10000000,
        12500000,
        17500000,
        25000000,
        32500000,
        35000000,
        40000000,
        50000000,
        62500000,
        75000000,
        75000000,
        75000000,
        75000000,
        250000000,
        375000000,
        500000000,
        500000000,
        500000000,
        1000000000,
        2000000000,
        3000000000,
        4000000000,
        5000000000,
        6000000000,
        7000000000,
        8000000000,
        9000000000,
        10000000000,
        10000000000
    };

}
