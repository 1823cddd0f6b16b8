/*
 * A random effect triggers when a roll falls within a percentage probability. The constructor
 * reads that probability from the first RandomEffectAttribute on the runtime type and stores it in
 * the inherited Parameter. A type with no such attribute throws. Each read of CanTaken draws a
 * fresh number from one shared Random, and both Taken overloads return that result.
 */
using System;

namespace FengShenServer.Game
{
    [RandomEffect(0)]
    public class RandomEffect : ParameterEffect
    {
        /// <summary>
        /// Evaluates to 100 / 100 = 1, so rolls run from 1 to 100.
        /// </summary>
        public const int RandomMinBase = RandomMaxBase / 100;
        public const int RandomMaxBase = 100;//随机概率满值

        private static Random rnd;
        public static Random Rnd
        {
            get
            {
                if (rnd == null)
                {
                    lock (typeof(RandomEffect))
                    {
                        if (rnd == null)
                        {
                            rnd = new Random();
                        }
                    }
                }
                return RandomEffect.rnd;
            }
        }

        public RandomEffect()
        {
            Type thisType = this.GetType();
            // Uses the runtime type, so a subclass's own attribute sets its probability.
            object[] os = thisType.GetCustomAttributes(typeof(RandomEffectAttribute), true);
            if (os != null && os.Length > 0)
            {
                this.Probability = (os[0] as RandomEffectAttribute).Probability;
            }
            else
            {
                throw new InvalidOperationException();
            }
        }


        /// <summary>
        /// 概率
        /// </summary>
        public int Probability
        {
            get
            {
                return Parameter;
            }
            set
            {
                Parameter = value;
            }
        }

        /// <summary>
        /// 随机事件被触发的几率
        /// </summary>
        public virtual bool CanTaken
        {
            get
            {
                // Next(1, 101) yields 1 to 100 inclusive. A Probability of 30 succeeds on rolls 1
                // to 30, about 30% of the time. Zero never succeeds, and 100 or more always does.
                return Rnd.Next(RandomMinBase, RandomMaxBase+1) <= Probability;
            }
        }

        public override bool Taken(Fighter f)
        {
            return CanTaken;
        }
        public override bool Taken()
        {
            return CanTaken;
        }
    }
}
