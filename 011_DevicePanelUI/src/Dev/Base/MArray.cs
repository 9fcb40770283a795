/*
 * Compares two arrays element by element. Two nulls are equal, while one null or differing lengths
 * are not. Each pair goes through static object.Equals, so the elements decide equality
 * themselves.
 */
using System;

namespace Dev.Base
{
	/// <summary>
	/// Array manipulation function of an object
	/// </summary>
	public static class MArray
	{
        public static bool Equals<T>(T[] aArrayA, T[] aArrayB)             
        {
            if (aArrayA == null)
                return aArrayB == null;

            if (aArrayB == null)
                return false;

            if (aArrayA.Length != aArrayB.Length)
                return false;

            for ( int nIndex = 0; nIndex < aArrayA.Length; nIndex++ )
                if ( !Equals(aArrayA[nIndex], aArrayB[nIndex]) )
                    return false;

            return true;
        }
	}
}
