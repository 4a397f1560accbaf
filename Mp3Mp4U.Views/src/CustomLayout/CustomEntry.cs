/*
 * An Entry with no members of its own; it differs from Entry only in type.
 */
using Xamarin.Forms;

namespace Mp3Mp4U.CustomLayout
{
    public class CustomEntry : Entry
    {
    }
}
