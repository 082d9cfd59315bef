/*
 * A FilterBase subclass that holds a list of name strings through a property.
 */
using System.Collections.Generic;

internal class SymbolFilter : FilterBase
{
    private List<string> _names;
    public List<string> Names {
        get
        {
            return _names;
        }
        set
        {
            // The caller's list reference is kept as is, so later changes to that list appear
            // here.
            _names = value;
        }
    }
}
