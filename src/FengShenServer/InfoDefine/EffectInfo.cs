namespace FengShenServer.InfoDefine
{
    class EffectInfo
    {
        public bool IsPercent = true; // 是否按百分比差值
        /// <summary>
        /// Code for the attribute to adjust: 1 attack, 2 defence, 3 hit, 4 inner, 5 strength, 6
        /// speed, 7 dodge, 8 health.
        /// </summary>
        public int EffectObject = 0; // 调整属性对象, 1攻,2防, 3命,4内,5强,6速,7闪,8血
        public bool FromSelf = true; // 差值来源于自己
        public eEffectType EffectFromObject = eEffectType.ATT; // 差值来源于属性, 攻1防2命3内4强5速6闪
        public int EffectBaseNum = 0; // 差值基数
        public int EffectNum = 0; //  有效影响的差值数量
    }
}
