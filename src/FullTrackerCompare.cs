/*
 * Equality comparer for TrackerViewObject that treats two trackers as the same when codigo matches
 * ignoring case and type is equal. The hash uses the same fields, so it agrees with Equals.
 */
using System;
using System.Collections.Generic;
using RennoTo.Helpers;

namespace RennoTo
{
    public class FullTrackerCompare : IEqualityComparer<TrackerViewObject>
    {
        #region IEqualityComparer implementation
        public bool Equals(TrackerViewObject x, TrackerViewObject y)
        {
            try
            {
                // Any null side is unequal, even two nulls.
                if (x == null || y == null)
                {
                    return false;
                }
                // A null x.codigo throws here; the catch logs it and reports unequal. For example,
                // "ab12" and "AB12" with the same type are equal.
                return (x.codigo.Equals(y.codigo, StringComparison.OrdinalIgnoreCase) && x.type == y.type);
            }
            catch (Exception ex)
            {
                HelperClass.Log("TrackerCompare: " + ex.Message);
                return false;
            }
        }

        public int GetHashCode(TrackerViewObject obj)
        {

            // Hash uses the same fields as Equals, codigo ignoring case and type, so equal objects
            // hash alike.
            return HashCode.Combine(StringComparer.OrdinalIgnoreCase.GetHashCode(obj.codigo ?? ""), obj.type);
        }
        #endregion
    }
}
