/*
 * Orders FacebookBase objects by their SortValue text, placing null entries after non-null ones.
 * Objects of any other type fail the cast.
 */
using System.Collections;

namespace Obvivia.FacebookCommunity
{
    public class FacebookBaseCompare : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x == null)
            {
                if (y == null)
                    return 0;
                else
                    return 1;
            }
            else if (y == null)
                return -1;

            // A culture-sensitive comparison of the two sort strings.
            return string.Compare(((FacebookBase)x).SortValue, ((FacebookBase)y).SortValue);
        }
    }
}
