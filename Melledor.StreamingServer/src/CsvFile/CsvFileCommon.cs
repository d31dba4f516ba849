using System;

namespace CsvFile
{
    /// <summary>
    /// Represents an abstract CSV file
    /// </summary>
    abstract public class CsvFileCommon
    {
        //
        // Members to modify SpecialChars
        //
        private const int DelimiterIndex = 0;
        /// <summary>
        /// Both indexes point into SpecialChars, so setting Delimiter or Quote replaces that slot
        /// and changes what IndexOfAny searches for; keep them in step with the initializer order.
        /// </summary>
        private const int QuoteIndex = 1;

        //
        // Delimiter used in file - usually comma (,)
        //
        public char Delimiter
        {
            get { return this.SpecialChars[DelimiterIndex]; }
            set { this.SpecialChars[DelimiterIndex] = value; }
        }

        //
        // Quote character - usually double-quote (")
        //
        public char Quote
        {
            get { return this.SpecialChars[QuoteIndex]; }
            set { this.SpecialChars[QuoteIndex] = value; }
        }

        //
        // Array of special chars - used for fast lookup in IndexOfAny
        //
        protected char[] SpecialChars = { ',', '"', '\r', '\n' };
    }
}
