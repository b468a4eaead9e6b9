/*
 * An item is trending while the current minor version is at or below its tag; tagging with 5 stops
 * it at minor 6.
 */
namespace ylands
{
  public class Trending
  {
    public static bool IsTrending(int trendingVersion)
    {
      if (GameVersion.CurrentVersionMinor <= trendingVersion)
      {
        return true;
      }

      return false;
    }

    public static int GetNextTrendingVersion()
    {
      return GameVersion.CurrentVersionMinor;
    }
  }
}
