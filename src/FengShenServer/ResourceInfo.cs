/*
 * Static description of a resource: its named ID, display name and text, whether it must be
 * produced, and the named IDs of its yield and output bonus. FieldAddTypes stays null until it is
 * assigned.
 */
using System.Collections.Generic;
using System.Collections;

namespace FengShenServer
{
    public class ResourceInfo
    {
        public EnumNamed NamedID = EnumNamed.None;													//资源名称
        public string ResourceName = "";														//资源名称
        public string Describe = "";															//资源描述

        public bool NeedProduce = false;														//是否需要生产
        public EnumNamed YieldNamedID = EnumNamed.None;											//对应的产量编号
        public EnumNamed OutputAddNamedID = EnumNamed.None;										//对应的产出加成编号
        public ArrayList FieldAddTypes = null;													//是否含有地块加成,List<EnumLandType>
    }
}
