/*
 * Shuffles a list in place using the caller's FastRandom. It makes four passes, and each pass
 * swaps every position with an index that randomIntAbs draws for the list's size.
 */
using System.Collections.Generic;

namespace ylands
{
    public static class ListShuffleExts
    {
        public static void Shuffle<T>(this List<T> list, FastRandom random)
        {
            int shuffleCount = 4;
            for (int iShuffle = 0; iShuffle < shuffleCount; ++iShuffle)
            {
                int listSize = list.Count;
                // An empty list makes no swaps. Swapping only reorders the list, so its count
                // stays the same.
                for (int i = 0; i < listSize; ++i)
                {
                    int index = random.randomIntAbs(listSize);
                    T variable = list[index];
                    list[index] = list[i];
                    list[i] = variable;
                }
            }
        }
    }
}
