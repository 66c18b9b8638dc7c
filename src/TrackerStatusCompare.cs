/*
 * Equality comparer for StatusObject that matches situacao and data ignoring case. Any null object
 * or null field counts as unequal. The hash upper-cases the joined fields, so equal events always
 * hash alike.
 */
using System;
using System.Collections.Generic;
using RennoTo.Helpers;

namespace RennoTo
{
    public class TrackerStatusCompare : IEqualityComparer<StatusObject>
    {
        public bool Equals(StatusObject x, StatusObject y)
        {
            try
            {
                if (x == null || y == null || x.situacao == null || y.situacao == null || x.data == null || y.data == null)
                {
                    return false;
                }
                else if (x.situacao.ToUpper() == y.situacao.ToUpper() && x.data.ToUpper() == y.data.ToUpper())
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                HelperClass.Log("TrackerStatusCompare: " + ex.Message);
                return false;
            }
        }

        public int GetHashCode(StatusObject obj)
        {
            // For example, situacao "Postado" with data "01/02" and "POSTADO" with "01/02" both
            // hash as "POSTADO01/02".
            try { return (obj.situacao + obj.data).ToUpper().GetHashCode(); } catch { return 0; }
        }
    }
}
