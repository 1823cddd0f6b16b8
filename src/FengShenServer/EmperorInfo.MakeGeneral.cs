/*
 * Builds a captive general for a floor: picks one of the floor's fall-table entries at random,
 * generates a general from that entry's named base data, then sets its Gengu and Level from the
 * entry.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;

namespace FengShenServer
{
    public partial class EmperorInfo
    {
        public GeneralInfo MakeGeneralInfo(int floorId,MapPosInfo MapPos)
        {
            GeneralInfo generalinfo = new GeneralInfo();//建立一个武将对象
            BuZhouMountainFallgeneralinfo Baseinfo = new BuZhouMountainFallgeneralinfo();
            Random ra = new Random();
            // The upper bound is exclusive, so index is 0, 1 or 2 and the floor's list needs at
            // least three entries.
            int index = ra.Next(0, 3);//生成一个0到2的随机数
            List<BuZhouMountainFallgeneralinfo> infolist = BuZhouMountainFallgeneralinfoManager.Instance.GetFallGeneralInfo(floorId);//根据相应层数读取落武将表，不用判断返回列表是否为空
            Baseinfo = infolist[index];
            FamousGeneralItemInfo Base = GeneralManager.Instance.GetFamousGeneralItemInfo(Baseinfo.generalName);//根据武将名读出武将基本信息。
            generalinfo = GeneralManager.Instance.GenFamousGeneralInfo(Base);//生成武将
            // Set after generation so the table's values replace whatever GenFamousGeneralInfo
            // produced.
            generalinfo.GenGu = Baseinfo.Gengu;
            generalinfo.Level = Baseinfo.Level;
            generalinfo.State = EnumGeneralStatus.Captive;//武将已被抓
            return generalinfo;
        }

      
    }
}
