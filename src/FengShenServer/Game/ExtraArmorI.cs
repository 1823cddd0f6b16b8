namespace FengShenServer.Game
{
    // 五鬼、巨灵、天理煞气；煞气添加减甲50%，但维持1回合，这是统治的战法，
    // 如果添加减甲100%，则会维持2回合，符合统治次级序列4减甲100%，持续2回合
    [EffectClass(EffectClass.Round)]
    [EffectLogic(221)]
    public class ExtraArmorI : ExtraArmor
    {

    }
}
