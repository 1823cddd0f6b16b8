namespace FengShenServer.Bourse
{
    /// <summary>
    ///记录求购贸易中求购的装备
    /// </summary>
    public class BourseEquip
    {
        /// <summary>
        /// Pairs one buy request's index with its wanted equipment.
        /// </summary>
        public int BourseID;//该条求购贸易的索引
        public PlayerBagEquipInfo equip;//求购的具体装备
    }
}
