using System;

namespace Melledor.Common
{
    internal static class ExceptionHelper
    {
        /// <summary>
        /// The exception's type, message and stack trace, with those of its inner exceptions.
        /// </summary>
        public static string GetString(Exception e)
        {
            return e == null ? string.Empty : e.ToString();
        }
    }
}
