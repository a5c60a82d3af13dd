/*
 * Joins any values into one string with a StringBuilder: ("a", 1) gives "a1", and null values add
 * nothing.
 */
using System.Text;

namespace GameExtention
{
    public static class PublicMethod
    {
        public static string StringBuild(params object[] values)
        {
            StringBuilder builder = new StringBuilder();
            foreach (object value in values) { builder.Append(value); }
            return builder.ToString();
        }
    }
}
