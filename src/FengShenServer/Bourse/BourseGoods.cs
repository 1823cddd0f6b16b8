/*
 * Pairs a bourse entry ID with the bag goods record it holds.
 */
namespace FengShenServer.Bourse
{
	public class BourseGoods
	{
		public int BourseID;
		public PlayerBagGoodsInfo  goods;
	}
}
