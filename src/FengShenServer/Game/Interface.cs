/*
 * Declares generic Action and Func delegate types in this namespace and the contracts for battle
 * stats, effects and fighter events. Func here puts the result type T first, ahead of the
 * parameters, the reverse of System.Func, so Func<bool, T> below takes a T and returns a bool.
 * Code that imports both System and this namespace has to qualify Action and Func.
 */
using System;

namespace FengShenServer.Game
{
    public delegate void Action<P1, P2, P3>(P1 p1, P2 p2, P3 p3);

    public delegate void Action<P1, P2>(P1 p1, P2 p2);

    public delegate void Action<P1>(P1 p1);

    public delegate void Action();

    public delegate void VaryAction(params object[] parameters);

    public delegate T Func<T, P1, P2, P3, P4, P5, P6, P7>(P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7);

    public delegate T Func<T, P1, P2, P3, P4, P5, P6>(P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6);

    public delegate T Func<T, P1, P2, P3, P4, P5>(P1 p1, P2 p2, P3 p3, P4 p4, P5 p5);

    public delegate T Func<T, P1, P2, P3, P4>(P1 p1, P2 p2, P3 p3, P4 p4);

    public delegate T Func<T, P1, P2, P3>(P1 p1, P2 p2, P3 p3);

    public delegate T Func<T, P1, P2>(P1 p1, P2 p2);

    public delegate T Func<T, P1>(P1 p1);

    public delegate T Func<T>();

    public delegate T VaryFunc<T>(params object[] parameters);

    public interface IBattleStatus
    {
        double AttackPower
        {
            get;
            set;
        }

        double Armor
        {
            get;
            set;
        }

        int SpellPower
        {
            get;
            set;
        }

        int Resistance
        {
            get;
            set;
        }
    }

    public interface IEffectLogic
    {
        bool Taken();

        bool Init();

        bool Dispel();
    }

    /// <summary>
    /// CheckAnyEffect and CheckAllEffect take a predicate from T to bool; GetEffects&lt;V&gt;
    /// returns only the type V, which must derive from T.
    /// </summary>
    public interface IEffectOperation<T> where T : EffectLogic
    {
        bool CheckAnyEffect(Func<bool, T> d);

        bool CheckAllEffect(Func<bool, T> d);

        T GetEffect(int effectId);

        T[] GetEffects();

        V[] GetEffects<V>(Type effectType) where V : T;

        void TakeEffect(T effect);

        void ClearAllEffects();
    }

    /// <summary>
    /// Every event method gets only the opponent, so the fighter receiving the event is the
    /// implementing object itself.
    /// </summary>
    public interface IFighterEvent
    {
        void OnNewRound(Fighter opponent);

        void OnForcing(Fighter opponent);

        void OnAttack(Fighter opponent);

        void OnDamage(Fighter opponent);

        void OnDefeat(Fighter opponent);
    }
}
