/*
 * Equality comparer for StatusObject events that requires situacao, data, origem and destino all
 * to match exactly. The hash covers only situacao and data, a subset of those fields, so equal
 * events still hash alike.
 */
using System;
using System.Collections.Generic;
using RennoTo.Helpers;

namespace RennoTo
{
    public class StatusCompare : IEqualityComparer<StatusObject>
    {
        
        public bool Equals (StatusObject x, StatusObject y) 
        {
            try
            {
                if (x == null || y == null)
                {
                    return false;
                }
                return (x.situacao == y.situacao && x.data == y.data && x.origem == y.origem && x.destino == y.destino);
            }
            catch (Exception ex)
            {
                HelperClass.Log("StatusCompare: " + ex.Message);
                return false;
            }
        }

        public int GetHashCode(StatusObject obj)
        {
            
            // String concatenation turns a null part into empty text, so null fields do not throw
            // here.
            return (obj.situacao + obj.data).GetHashCode();
        }
    }
}
