//this is auto-generated file don't modify it!
using VirtualWorld;
using FengShenServer;
namespace BattleProtocolServer
{
    /// <summary>
    /// The wire layout is these eight ints in declaration order. Adding or reordering a field
    /// changes the layout for both Write and Read.
    /// </summary>
    public struct CastInfo
    {
    		public int MagicId;	
		public int Target1;	
		public int Target2;	
		public int Effect1;	
		public int Effect2;	
		public int Value1;	
		public int Value2;	
		public int Precedence;	


        static public void Write(InStream ins, CastInfo v)
        {
            //MagicId int
            ins.WriteInt(v.MagicId);	

            //Target1 int
            ins.WriteInt(v.Target1);	

            //Target2 int
            ins.WriteInt(v.Target2);	

            //Effect1 int
            ins.WriteInt(v.Effect1);	

            //Effect2 int
            ins.WriteInt(v.Effect2);	

            //Value1 int
            ins.WriteInt(v.Value1);	

            //Value2 int
            ins.WriteInt(v.Value2);	

            //Precedence int
            ins.WriteInt(v.Precedence);	

        }

        /// <summary>
        /// Reads in exactly the order Write emits. A different count or order shifts every value
        /// that follows into the wrong field.
        /// </summary>
        static public void Read(OutStream os, out CastInfo v)
            {
            v = new CastInfo();
            //MagicId int
            v.MagicId = os.ReadInt();	

            //Target1 int
            v.Target1 = os.ReadInt();	

            //Target2 int
            v.Target2 = os.ReadInt();	

            //Effect1 int
            v.Effect1 = os.ReadInt();	

            //Effect2 int
            v.Effect2 = os.ReadInt();	

            //Value1 int
            v.Value1 = os.ReadInt();	

            //Value2 int
            v.Value2 = os.ReadInt();	

            //Precedence int
            v.Precedence = os.ReadInt();	
        }
    }
}
