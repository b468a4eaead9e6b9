/*
 * Builds random display names from three fixed word lists: an adjective, then a noun and a place
 * word joined without a space, as in "SCARY CATLAND". Each list is indexed with
 * UnityEngine.Random.Range using its length as the exclusive bound, so every word is equally
 * likely. 28 × 26 × 4 gives 2912 possible combinations.
 */
using System;
using UnityEngine;

namespace ylands
{
    public class YlandNameGenerator : MonoBehaviour
    {

        /// <summary>
        /// 28 adjectives; each is used first and followed by a space.
        /// </summary>
        private static string[] FirstPart = new string[]
        {
            "VULGAR",
            "DRAMATIC",
            "FAKE",
            "SCARY",
            "EERIE",
            "MAJESTIC",
            "TERRIFYING",
            "INVISIBLE",
            "SPOTLESS",
            "SNOBBISH",
            "MAGICAL",
            "PARALLEL",
            "HILARIOUS",
            "DISTURBING",
            "DREAMY",
            "PERFECT",
            "SOPHISTICATED",
            "BIZARRE",
            "DYSFUNCTIONAL",
            "HOSPITABLE",
            "SPECTACULAR",
            "SHADY",
            "MYSTERIOUS",
            "DEMOCRATIC",
            "TOTALITARIAN",
            "FUNNY",
            "GLOOMY",
            "STINKY"
        };

        /// <summary>
        /// Appended directly after the noun, with no separator.
        /// </summary>
        private static string[] ThirdPart = new string[]
        {
            "WORLD",
            "LAND",
            "ZONE",
            "REALM"
        };

        /// <summary>
        /// 26 nouns; picks run first, second, third even though this list is declared last.
        /// </summary>
        private static string[] SecondPart = new string[]
        {
            "DWARF",
            "BANDIT",
            "SPIDER",
            "SNAIL",
            "CAT",
            "DOG",
            "SHEEP",
            "CAKE",
            "BABY",
            "FRUIT",
            "POTATO",
            "BAZINGA",
            "GHOST",
            "GODFATHER",
            "GROG",
            "MONKEY",
            "WOMBAT",
            "DEMON",
            "PLATYPUS",
            "PENSIONER",
            "FAIRY",
            "LAWYER",
            "ACTOR",
            "TEENAGER",
            "DRAGON",
            "LAMP"
        };

        public static string GetRandomName()
        {
            // Random is fully qualified because both System and UnityEngine declare a Random type,
            // so the bare name would be ambiguous here.
            var first = FirstPart[UnityEngine.Random.Range(0, FirstPart.Length)];
            var second = SecondPart[UnityEngine.Random.Range(0, SecondPart.Length)];
            var third = ThirdPart[UnityEngine.Random.Range(0, ThirdPart.Length)];
			
            // Example: picks 3, 4 and 1 give "SCARY CATLAND".
            return first + " " + second + third;
        }
    }
}
