//this is auto-generated file don't modify it!
using VirtualWorld;
using FengShenServer;
namespace BattleProtocolServer
{
    /// <summary>
    /// Pairs a hero with its army on the wire; the hero always precedes the army.
    /// </summary>
    public struct TeamInfo
    {
    		public HeroInfo Hero;	
		public ArmyInfo Army;	


        static public void Write(InStream ins, TeamInfo v)
        {
            //Hero HeroInfo
            HeroInfo.Write(ins, v.Hero);

            //Army ArmyInfo
            ArmyInfo.Write(ins, v.Army);

        }

        /// <summary>
        /// Reads in the same order Write writes, Hero then Army; swapping either side would misread
        /// every later field in the stream.
        /// </summary>
        static public void Read(OutStream os, out TeamInfo v)
            {
            v = new TeamInfo();

            {
                HeroInfo hero;
                HeroInfo.Read(os, out hero);
                v.Hero = hero;
            }


            {
                ArmyInfo army;
                ArmyInfo.Read(os, out army);
                v.Army = army;
            }

        }
    }
}
