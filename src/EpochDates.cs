/*
 * Holds the Unix epoch in UTC, from which timestamps in seconds are counted.
 */
using System;

internal static class EpochDates
{
    public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
}
