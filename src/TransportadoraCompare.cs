/*
 * Equality comparer for SearchReply that requires Id, Nome, Cookie and Enabled all to match. The
 * hash uses only Id, which is consistent with Equals.
 */
using System;
using System.Collections.Generic;
using RennoTo.Helpers;

namespace RennoTo
{
    public class TransportadoraCompare : IEqualityComparer<SearchReply>
    {

        public bool Equals(SearchReply x, SearchReply y)
        {
            try
            {
                // A null argument throws here, and the catch logs it and returns false, even for
                // two nulls.
                return (x.Id == y.Id && x.Nome == y.Nome && x.Cookie == y.Cookie && x.Enabled == y.Enabled);
            }
            catch (Exception ex)
            {
                HelperClass.Log("TransportadoraCompare: " + ex.Message);
                return false;
            }
        }

        public int GetHashCode(SearchReply obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
