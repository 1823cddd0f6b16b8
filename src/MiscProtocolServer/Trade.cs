/*
 * Carries trade settings and deal item lists on the wire. TradeConfig is fourteen ints written and
 * read in one fixed order: the buy and sell fees, then the low, high and current price for food,
 * wood, stone and metal. DealItems writes its count and then each DealItem, and Read rebuilds the
 * list from that count.
 */
using System;
using VirtualWorld;

namespace MiscProtocolServer
{
  public struct TradeConfig
  {
    /// <summary>
    /// Write and Read must list the fields in the same sequence; swapping two lines silently shifts
    /// every later value, since the ints carry no field tags.
    /// </summary>
    public static void Write(InStream ins, TradeConfig v)
    {
      ins.WriteInt(v.BuyFee);
      ins.WriteInt(v.SellFee);
      ins.WriteInt(v.FoodPriceLow);
      ins.WriteInt(v.FoodPriceHigh);
      ins.WriteInt(v.FoodPrice);
      ins.WriteInt(v.WoodPriceLow);
      ins.WriteInt(v.WoodPriceHigh);
      ins.WriteInt(v.WoodPrice);
      ins.WriteInt(v.StonePriceLow);
      ins.WriteInt(v.StonePriceHigh);
      ins.WriteInt(v.StonePrice);
      ins.WriteInt(v.MetalPriceLow);
      ins.WriteInt(v.MetalPriceHigh);
      ins.WriteInt(v.MetalPrice);
    }

    public static void Read(OutStream os, out TradeConfig v)
    {
      v = new TradeConfig();
      v.BuyFee = os.ReadInt();
      v.SellFee = os.ReadInt();
      v.FoodPriceLow = os.ReadInt();
      v.FoodPriceHigh = os.ReadInt();
      v.FoodPrice = os.ReadInt();
      v.WoodPriceLow = os.ReadInt();
      v.WoodPriceHigh = os.ReadInt();
      v.WoodPrice = os.ReadInt();
      v.StonePriceLow = os.ReadInt();
      v.StonePriceHigh = os.ReadInt();
      v.StonePrice = os.ReadInt();
      v.MetalPriceLow = os.ReadInt();
      v.MetalPriceHigh = os.ReadInt();
      v.MetalPrice = os.ReadInt();
    }

    public int BuyFee;
    public int SellFee;
    public int FoodPriceLow;
    public int FoodPriceHigh;
    public int FoodPrice;
    public int WoodPriceLow;
    public int WoodPriceHigh;
    public int WoodPrice;
    public int StonePriceLow;
    public int StonePriceHigh;
    public int StonePrice;
    public int MetalPriceLow;
    public int MetalPriceHigh;
    public int MetalPrice;
  }

  public class DealItems : System.Collections.ArrayList
  {
    public static new void Write(InStream ins, DealItems v)
    {
      // v must be non-null, and every element must be a DealItem for the cast in the loop.
      ins.WriteInt(System.Convert.ToInt32(v.Count));
      foreach (DealItem iter in v)
      {
        DealItem.Write(ins, iter);
      }
    }

    public static new void Read(OutStream os, out DealItems v)
    {
      v = new DealItems();
      for (int iter = os.ReadInt(), i = 0; i < iter; ++i)
      {
        DealItem tmp;
        DealItem.Read(os, out tmp);
        v.Add(tmp);
      }
    }
  }

}
