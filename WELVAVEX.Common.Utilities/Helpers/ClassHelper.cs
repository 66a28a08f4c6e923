using System;

namespace WELVAVEX.Common.Utilities.Helpers
{
    public static class ClassHelper
    {
        /// <summary>
        /// Combines the hash codes of the values. Strings hash ignoring case, so that items whose
        /// Equals compares strings ignoring case get equal hash codes; null counts as 0.
        /// </summary>
        public static int QuickHashCode(params object[] values)
        {
            unchecked
            {
                int hash = 17;
                foreach (object value in values)
                {
                    int valueHash = 0;
                    if (value is string text)
                    {
                        valueHash = StringComparer.InvariantCultureIgnoreCase.GetHashCode(text);
                    }
                    else if (value != null)
                    {
                        valueHash = value.GetHashCode();
                    }
                    hash = (hash * 31) + valueHash;
                }
                return hash;
            }
        }
    }
}
