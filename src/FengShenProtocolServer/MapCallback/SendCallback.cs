/*
 * Builds outgoing map messages as byte arrays. Each method writes a fixed leading integer of its
 * own, then its arguments in parameter order, and returns the stream's bytes. A receiver must read
 * the fields back in exactly this order.
 */
using System;
using VirtualWorld;
using FengShenServer;

namespace FengShenProtocolServer.MapCallback
{
    public class SendCallback
    {
        //地图数据请求响应
        public static Byte[] OnRequestMapDataDone(Int32 PosX, Int32 PosY, PtMapFieldList FieldList)
        {
            InStream ins = new InStream();
            ins.WriteInt(555128212);
            ins.WriteInt(PosX);
            ins.WriteInt(PosY);
            PtMapFieldList.Write(ins, FieldList);

            return ins.GetByteStream();
        }

        //刷新地图 Field
        public static Byte[] OnRefreshMapField(PtMapFieldInfo Field)
        {
            InStream ins = new InStream();
            ins.WriteInt(-214118162);
            PtMapFieldInfo.Write(ins, Field);

            return ins.GetByteStream();
        }

        //刷新城市 Field
        public static Byte[] OnRefreshCityField(Int32 CityID, PtCityFieldInfo Field)
        {
            InStream ins = new InStream();
            // CityID comes before the city record that PtCityFieldInfo.Write lays out.
            ins.WriteInt(-646510888);
            ins.WriteInt(CityID);
            PtCityFieldInfo.Write(ins, Field);

            return ins.GetByteStream();
        }

    }
}
