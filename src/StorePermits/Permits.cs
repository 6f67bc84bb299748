/*
 * Result codes for store checks on buying and upgrading items, spells and units. Each enum starts
 * with Allow, so its default value is Allow, and ends with Error.
 */
namespace StorePermits
{
	public sealed class Permits
	{
		public enum ItemBuy { Allow, NotEnoughResource, ReachedLimit, Error }
		public enum ItemUpgrade { Allow, NotEnoughResource, ReachedMaxLevel, NeedToUpgradeCastle, Error }
		public enum SpellBuy { Allow, NoMageHouse, NotEnoughResource, MageIsBusy, Error }
		public enum SpellUpgrade { Allow, NoMageHouse, NotEnoughResource, WrongMageHousesLevel, MageIsBusy, ReachedMaxLevel, Error }
		public enum UnitHire { Allow, WrongBarrackLevel, WrongForgeLevel, NotEnoughResource, NotEnoughFreeSpace, Error }
		public enum UnitUpgrade { Allow, NotEnoughResource1, WrongBarracksLevel, WrongBlacksmithLevel, ReachedMaxLevel, Error }
	}
}
