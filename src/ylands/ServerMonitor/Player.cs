/*
 * Holds a player's name and ID; two players are equal, and hash alike, when their SelrovelID
 * matches, even if their names differ.
 */
using UnityEngine;

namespace ylands.ServerMonitor
{
    public class Player
    {
        public string Name { get; set; }
        public string SelrovelID { get; set; }

        public Player(string name, string biid)
        {
            Name = name;
            SelrovelID = biid;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Player)) return false;

            return ((Player)obj).SelrovelID == SelrovelID;
        }

        public override int GetHashCode()
        {
            return new { SelrovelID }.GetHashCode();
        }
    }
}
