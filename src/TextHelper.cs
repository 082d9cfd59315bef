/// <summary>
/// Extension method that cuts a string to at most maxLength characters, returning null unchanged.
/// </summary>
internal static class TextHelper
{
    public static string Truncate(this string value, int maxLength)
    {
        if (value != null) return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        else return value;
    }
}
