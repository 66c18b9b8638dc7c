using System;
using System.Collections.Generic;
using RennoTo.Helpers;

namespace RennoTo
{
    /// <summary>
    /// Two trackers match when their codes match ignoring case and their carrier type is equal; the
    /// name is not compared.
    /// </summary>
    public class FullTrackerCompare : IEqualityComparer<TrackerViewObject>
    {
        #region IEqualityComparer implementation
        public bool Equals(TrackerViewObject x, TrackerViewObject y)
        {
            try
            {
                if (x == null || y == null)
                {
                    return false;
                }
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

            // Hash uses codigo plus Tracker case-sensitively, so two objects Equals calls equal
            // may still hash apart.
            return (obj.codigo + obj.Tracker).GetHashCode();
        }
        #endregion
    }
}
