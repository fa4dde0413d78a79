/*
 * Rounds to a given number of decimals with halves going away from zero, so 2.5 and -2.5 at zero
 * decimals give 3 and -3.
 */
using System;
namespace SydaRel.API.Tools
{
    public class SydaRelMath
    {
        public static double RoundArithmSym(double val, int decimals)
        {
            double factor = Math.Pow(10, decimals);
            return Math.Sign(val)*Math.Floor((Math.Abs(val)*factor)+0.5)/factor;
        }

        public static decimal RoundArithmSym(decimal val, int decimals)
        {
            decimal factor = (decimal)Math.Pow(10, decimals);
            // Decimal(5,0,0,false,1) is 5 with scale 1, that is 0.5.
            decimal result = Math.Floor((Math.Abs(val)*factor)+new Decimal(5,0,0,false,1))/factor;
            return result * Math.Sign(val);
        }
    }
}
