/*
 * Holds one save slot's credits, ship and play time. SetTime adds gametime milliseconds to three
 * counters, which the title menu divides into hours, minutes and seconds.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

using ArcLancer;
using TEA;

namespace SpaceAdventure
{
    public class SaveFile
    {
        public int gametime;
        public int credits;
        public Ship ship;

        public int hours_played;
        public int minutes_played;
        public int seconds_played;

        public SaveFile()
        {

        }

        /// <summary>
        /// A counter that goes over its limit drops to 0 and loses the remainder.
        /// </summary>
        public void SetTime()
        {
            seconds_played += gametime;
            if (seconds_played > 60000)
            {
                seconds_played = 0;
            }
            minutes_played += gametime;
            if (minutes_played > 3600000)
            {
                minutes_played = 0;
            }
            hours_played += gametime;
        }
    }
}
