/*
 * Holds the player data gathered from one response: profile, revenge list, placed objects, army
 * items, hiring processes, highest object id, actual unit levels and the free-mana flag.
 * Everything is set once in the constructor except AvailableOffers, which stays null until
 * assigned.
 */
using Billing;

namespace Data
{
    public class PlayerResponseData : IResponseData
    {
        /// <summary>
        /// A public field, unlike the other members, which are read-only properties.
        /// </summary>
        public UnitsActualLevelsData unitsActualLevels;

        public PlayerResponseData(
            ProfileData profile, 
            RevengeList revengeList,
            ObjectData[] objects, 
            ArmyItemData[] armyItems, 
            HiringQueueProcessData[] hiringProcesses,
            int maxOid,
            UnitsActualLevelsData unitsActualLevels,
            bool canSendFreeMana
        )
        {
            this.profile = profile;
            RevengeList = revengeList;
            this.objects = objects;
            this.armyItems = armyItems;
            hirings = hiringProcesses;
            this.maxOid = maxOid;
            this.unitsActualLevels = unitsActualLevels;
            this.canSendFreeMana = canSendFreeMana;
        }

        public ProfileData profile { get; private set; }

        public RevengeList RevengeList { get; private set; }

        public ObjectData[] objects { get; private set; }

        public ArmyItemData[] armyItems { get; private set; }

        public HiringQueueProcessData[] hirings { get; private set; }

        /// <summary>
        /// Passed in as maxOid from the caller; this class does not compute it.
        /// </summary>
        public int maxOid { get; private set; }

        public bool canSendFreeMana { get; private set; }
        
        /// <summary>
        /// The constructor does not set this; it has a public setter and is null until assigned.
        /// </summary>
        public AvailableOffer[] AvailableOffers { get; set; }
    }
}
