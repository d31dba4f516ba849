using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal class NaturalStringComparer : IComparer<string>
{
    public NaturalStringComparer()
    {
    }

    public int Compare(string x, string y)
    {
        // A null string, or one with nothing left after removing spaces, compares equal to
        // anything. Spaces are otherwise ignored, so "a 1" equals "a1".
        if (x == null || y == null)
        {
            return 0;
        }

        // Remove any spaces
        x = x.Replace(" ", string.Empty);

        if (x.Length == 0)
        {
            return 0;
        }

        // Remove any spaces
        y = y.Replace(" ", string.Empty);

        if (y.Length == 0)
        {
            return 0;
        }

        int i = 0;
        int j = 0;

        // Step through the strings checking.
        while (i < x.Length)
        {
            if (j >= y.Length)
            {
                // y shorter than x?
                return 1;
            }

            // Is x[i] a digit
            if (char.IsDigit(x[i]))
            {
                // yes, so if y[j] is not it is natural smaller.
                if (!char.IsDigit(y[j]))
                {
                    // A digit sorts before any non-digit at the same position, so "a1" precedes
                    // "ab".
                    return -1;
                }

                // x[i] and y[j] are both digits.
                // Read in the entire number
                var xSB = new StringBuilder();

                // Whole digit runs compare by value: "file9" sorts before "file10", and "007" ties
                // "7", so scanning continues.
                while ((i < x.Length) && (char.IsDigit(x[i])))
                {
                    xSB.Append(x[i++]);
                }

                var ySB = new StringBuilder();

                while ((j < y.Length) && (char.IsDigit(y[j])))
                {
                    ySB.Append(y[j++]);
                }

                // Convert them to numbers and compare.
                long xl = 0;
                long yl = 0;

                // Convert to number whilst taking care of large numbers
                try
                {
                    xl = Convert.ToInt64(xSB.ToString());
                }
                catch (OverflowException)
                {
                    // A run too long for a long becomes long.MaxValue, so two such runs compare
                    // equal whatever their digits.
                    xl = long.MaxValue;
                }

                try
                {
                    yl = Convert.ToInt64(ySB.ToString());
                }
                catch (OverflowException)
                {
                    yl = long.MaxValue;
                }

                if (xl < yl)
                {
                    return -1;
                }

                if (xl > yl)
                {
                    return 1;
                }
            }
            else
            {
                // x[i] is not a digit. If y is so, its smaller.
                if (char.IsDigit(y[j]))
                {
                    return 1;
                }

                // they are both characters..
                int comp = string.Compare(x[i].ToString(), y[j].ToString(), StringComparison.InvariantCultureIgnoreCase);

                // Non-digits compare one at a time, ignoring case, under the invariant culture.
                if (comp > 0)
                {
                    return 1;
                }

                if (comp < 0)
                {
                    return -1;
                }

                ++i;
                ++j;
            }
        }

        if (j < y.Length)
        {
            // y longer than x?
            return -1;
        }

        return 0;
    }
}
