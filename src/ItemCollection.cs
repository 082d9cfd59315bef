/*
 * An ordered, index-addressable list of Record items, adding nothing to Collection's behavior.
 */
using System.Collections.ObjectModel;

internal class ItemCollection : Collection<Record>
{
}
