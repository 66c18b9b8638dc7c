// Stands in for Plugin.CurrentActivity. The app imports its namespace but calls none of its
// members, so the namespace holds only its entry class.
namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
    }
}
