/*
 * Takes the first or last length characters of a string, throwing if the string is shorter, and
 * parses text in a given base.
 */
using System;

internal static class HexHelper
{
    public static string Left(string value, int length) => value.Substring(0, length);

    public static string Right(string value, int length) => value.Substring(value.Length - length);

    public static int ToInt32(string value, int fromBase) => Convert.ToInt32(value, fromBase);

    public static long ToInt64(string value, int fromBase) => Convert.ToInt64(value, fromBase);
}
