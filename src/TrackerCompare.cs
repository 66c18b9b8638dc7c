/*
 * Equality comparer for TrackerViewObject that matches codigo ignoring case and nome exactly. The
 * hash uses only the upper-cased codigo, so trackers that differ only by name share a bucket.
 */
using System;
using System.Collections.Generic;
using RennoTo.Helpers;

namespace RennoTo
{


    public class TrackerCompare : IEqualityComparer<TrackerViewObject>
    {
        
        public bool Equals(TrackerViewObject x, TrackerViewObject y)
        {
            try
            {
                // A null object or null codigo counts as unequal.
                if (x == null || y == null || x.codigo == null || y.codigo == null)
                {
                    return false;
                }
                if (x.codigo.ToUpper() == y.codigo.ToUpper() && x.nome == y.nome)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                HelperClass.Log("TrackerCompare: " + ex.Message);
                return false;
            }
        }

        public int GetHashCode(TrackerViewObject obj)
        {
            // A null object or codigo throws in ToUpper, and the catch maps it to hash 0.
            try { return obj.codigo.ToUpper().GetHashCode(); } catch { return 0; }
        }
    }
}
