/*
 * Compares objects by identity: == on object compares references, and RuntimeHelpers.GetHashCode
 * ignores any overridden GetHashCode.
 */
using System.Collections.Generic;

namespace RacingLeagueTools.SharedLibrary.Utils;

public class ReferenceEqualityComparer : EqualityComparer<object>
{
    public override bool Equals(object x, object y)
    {
        return x == y;
    }

    public override int GetHashCode(object obj)
    {
        if (obj == null) return 0;

        return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
    }
}
