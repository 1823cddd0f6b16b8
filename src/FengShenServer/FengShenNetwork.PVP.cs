/*
 * Serves the client's PVP tower requests. Each handler gets the session's player through
 * GetPVPPlayer and runs its checks in order, keeping only the first ErrInfo. It then answers
 * through SvSendMsg with the matching OK or Fail callback, or with nothing when the session has no
 * player. Data comes from the tower, equipment, skill, tactic, shop and goods managers. Purchases
 * and fight resets change memory at once and queue a database item, whose finish callback only
 * logs failures. A fight is registered by OnRequsetFightWith, and OnRequestSetTactic fills each
 * side's slots and fires the fight's timer early once both sides are set.
 */
using System;
using System.Collections;
using ServerUtility;
using FengShenServer.InfoDefine;
using PVPRequestBack = FengShenProtocolServer.PVPRequestBack;

namespace FengShenServer
{
    /// <summary>
    /// The PVP tower requests. A request from a session without a player is not answered; every
    /// other request gets its OK reply, or its Fail reply with the code and message of the check
    /// that refused it. The tower ranking is the credit ranking (type 1); the level ranking (type
    /// 0) holds only the generals the game has put into it.
    /// </summary>
    public partial class FengShenNetwork : FengShenProtocolServer.PVPRequest.IReceiveRequest
    {
        #region PVP error codes
        // Codes of the handlers' own checks in the Fail replies (OnRequsetFightWithFail also carries
        // CheckCanFight's codes 1-6).
        private const int PVPErrNoEmperor = 100;
        /// <summary>
        /// These codes go into the Fail replies as the error code. They start at 100, so none of
        /// them can be mistaken for the codes 1-6 that CheckCanFight returns.
        /// </summary>
        private const int PVPErrNotOwnGeneral = 101;
        private const int PVPErrNotInTower = 102;
        private const int PVPErrBadArgument = 103;
        private const int PVPErrGoodsNotSold = 104;
        private const int PVPErrNotEnoughCredit = 106;
        private const int PVPErrNotEnoughMoney = 107;
        private const int PVPErrNotInBag = 108;
        private const int PVPErrWrongGoods = 109;
        private const int PVPErrUnknownEmperor = 110;
        private const int PVPErrNotOwnCity = 111;
        private const int PVPErrUnknownTactic = 112;
        private const int PVPErrEmptyName = 113;
        private const int PVPErrNoFightUsed = 114;
        private const int PVPErrEquipFull = 115;
        private const int PVPErrSameEquip = 116;
        private const int PVPErrPosTaken = 117;
        private const int PVPErrNotWorn = 118;
        private const int PVPErrOwnGeneral = 119;
        private const int PVPErrFightNotStarted = 120;
        private const int PVPErrUnknownRecord = 121;
        private const int PVPErrUnknownShowName = 122;

        /// <summary>
        /// The money a day's fights cost to reset, and the money of a bought tower effect (the
        /// price FengShenTowerManager.AddGeneralPVPEffect records for a paid effect).
        /// </summary>
        private const int PVPResetFightTimesMoney = 50;
        private const int PVPEffectMoney = 50;
        #endregion

        #region PVP checks
        /// <summary>
        /// The player of the session when he has an emperor; null with err set otherwise (err is
        /// null when there is no player at all, and nothing is answered).
        /// </summary>
        private PlayerInfo GetPVPPlayer(short sessionID, out ErrInfo err)
        {
            // err stays null on the no-player path, so every caller can tell "send nothing"
            // (player and err both null) apart from "send Fail" (err set).
            err = null;
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return null;
            // A player without an emperor gets a Fail reply, because every handler here reads
            // player.Emperor right after this check.
            if (player.Emperor == null)
            {
                err = new ErrInfo(PVPErrNoEmperor, "The player has no emperor.");
                return null;
            }
            return player;
        }

        /// <summary>
        /// One of the player's own generals that is in the tower ranking of p_Type.
        /// </summary>
        private GeneralInfo GetOwnTowerGeneral(PlayerInfo player, string generalName, int p_Type, out ErrInfo err)
        {
            err = null;
            GeneralInfo general = GeneralManager.Instance.GetGeneral(generalName);
            // A captive general is refused even when its UserID matches, and so is a name
            // GeneralManager does not know.
            if (general == null || general.UserID != player.UserID || general.State == EnumGeneralStatus.Captive)
            {
                err = new ErrInfo(PVPErrNotOwnGeneral, "The general is not one of the player's.");
                return null;
            }
            // Ownership is checked before tower membership, so a foreign general that is in the
            // tower is reported as not the player's (101), not as missing from the tower (102).
            if (FengShenTowerManager.Instance.GetTowerGeneralInfo(generalName, p_Type) == null)
            {
                err = new ErrInfo(PVPErrNotInTower, "The general is not in the tower ranking.");
                return null;
            }
            return general;
        }

        /// <summary>
        /// A general the checks found in the tower, as the client sees it.
        /// </summary>
        private PtPVPGeneralInfo ConvertPVPGeneral(string generalName)
        {
            // This is called only after a check has found the general in the tower, so the lookup
            // it converts is expected to succeed.
            return FengShenTowerManager.Instance.ConvertGeneral(FengShenTowerManager.Instance.GetPVPGeneralInfo(generalName));
        }

        /// <summary>
        /// The emperor's tower generals, best ranked first.
        /// </summary>
        private ArrayList GetRankedPlayerGenerals(EmperorInfo emperor)
        {
            // A null list from the manager becomes an empty list, so callers can convert the
            // result without a null check.
            ArrayList generals = FengShenTowerManager.Instance.GetPlayerGenerals(emperor.UserID);
            if (generals == null)
                return new ArrayList();
            // The list from GetPlayerGenerals is sorted in place by ascending CreditOrder.
            // ArrayList.Sort takes the IComparer that Comparer<object>.Create builds from the
            // delegate.
            generals.Sort(System.Collections.Generic.Comparer<object>.Create(delegate(object a, object b)
            {
                return ((PVPGeneralInfo)a).InTowerInfo.CreditOrder.CompareTo(((PVPGeneralInfo)b).InTowerInfo.CreditOrder);
            }));
            return generals;
        }

        /// <summary>
        /// Cuts one page out of a full result list and converts it. pageNum must be more than 0,
        /// which the only caller checks before calling.
        /// </summary>
        private static PtPVPGeneralOrderList ConvertPVPOrderPage(ArrayList generals, int page, int pageNum, out int totalPage)
        {
            // This is a ceiling division done in long, so Count + pageNum - 1 cannot overflow int.
            // With 23 generals and 10 per page: (23 + 9) / 10 = 3 pages.
            totalPage = (int)(((long)generals.Count + pageNum - 1) / pageNum);
            // The product is taken in long so that a large page times a large pageNum cannot wrap
            // around to a negative or small start.
            long start = (long)page * pageNum;
            // With 23 generals and 10 per page, page 2 starts at 20 and takes Min(10, 3) = 3
            // items. Page 3 starts at 30, which is at or past the end, so it takes 0 items.
            int count = start < generals.Count ? Math.Min(pageNum, generals.Count - (int)start) : 0;
            // An empty page (count 0) converts an empty list rather than calling GetRange, so a
            // page past the end still gets an OK reply with totalPage set.
            return FengShenTowerManager.Instance.ConvertGeneralOrderList(count > 0 ? generals.GetRange((int)start, count) : new ArrayList());
        }
        #endregion

        /// <summary>
        /// Entering the tower: every recruited general of the player's cities that is not in the
        /// tower yet joins it (saved), then his tower generals are sent.
        /// </summary>
        public void OnRequestSelfGeneralList(short sessionID)
        {
            // No player means no reply; a player without an emperor gets the Fail reply.
            ErrInfo err;
            PlayerInfo player = GetPVPPlayer(sessionID, out err);
            if (player == null)
            {
                if (err != null)
                    SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestSelfGeneralListFail(err.ErrCode, err.ErrMsg));
                return;
            }
            EmperorInfo emperor = player.Emperor;
            // Only the emperor's own cities are walked. A city with a null GeneralList is skipped.
            if (emperor.CityList != null)
            {
                foreach (PlayerCityInfo city in emperor.CityList.Values)
                {
                    if (city.GeneralList == null)
                        continue;
                    foreach (GeneralInfo general in city.GeneralList.Values)
                    {
                        // The general must belong to this emperor and must not be captive. The
                        // check against the credit ranking (type 1) keeps generals already in the
                        // tower from being added a second time.
                        if (general.UserID == emperor.UserID && general.State != EnumGeneralStatus.Captive &&
                            FengShenTowerManager.Instance.GetTowerGeneralInfo(general.Name, 1) == null)
                            FengShenTowerManager.Instance.AddGeneral(general);
                    }
                }
            }
            // The list is read after the additions above, so the reply already includes the
            // generals that just joined.
            ArrayList generals = FengShenTowerManager.Instance.GetPlayerGenerals(emperor.UserID);
            // The reply also carries GetHadPoint for the emperor and his current PVP credit.
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestSelfGeneralListOK(
                FengShenTowerManager.Instance.ConvertGeneralList(generals != null ? generals : new ArrayList()),
                PVPManager.Instance.GetHadPoint(emperor.UserID), emperor.PVPCredit));
        }

        /// <summary>
        /// Sends the generals that the player's tower general can challenge in ranking getType.
        /// </summary>
        public void OnRequestCanChallengeList(string generalName, int getType, short sessionID)
        {
            ErrInfo err;
            PlayerInfo player = GetPVPPlayer(sessionID, out err);
            // Only the err of GetOwnTowerGeneral is used here; the general it returns is dropped.
            if (player != null)
                GetOwnTowerGeneral(player, generalName, getType, out err);
            // Any error is answered before the player null test, so a null player with a null err
            // is the only case that leaves the request unanswered.
            if (err != null)
            {
                SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestCanChallengeListFail(generalName, getType, err.ErrCode, err.ErrMsg));
                return;
            }
            if (player == null)
                return;
            // The enemy list is read straight from the manager's state; this handler does not
            // rebuild it.
            ArrayList enemies = FengShenTowerManager.Instance.GetCanFightGeneralList(generalName, getType);
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestCanChallengeListOK(generalName, getType,
                FengShenTowerManager.Instance.ConvertEnamyGenerals(enemies)));
        }

        /// <summary>
        /// Any tower general may be looked at, not only the player's own, so this handler checks no
        /// ownership.
        /// </summary>
        public void OnRequestChallengeInfo(string generalName, short sessionID)
        {
            ErrInfo err;
            PlayerInfo player = GetPVPPlayer(sessionID, out err);
            PVPGeneralInfo pvpGeneral = null;
            if (player != null)
            {
                // The lookup runs only for a real player, so a session without a player never
                // reaches the tower manager.
                pvpGeneral = FengShenTowerManager.Instance.GetPVPGeneralInfo(generalName);
                if (pvpGeneral == null)
                    err = new ErrInfo(PVPErrNotInTower, "The general is not in the tower ranking.");
            }
            if (err != null)
            {
                SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestChallengeInfoFail(generalName, err.ErrCode, err.ErrMsg));
                return;
            }
            if (player == null)
                return;
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestChallengeInfoOK(generalName,
                FengShenTowerManager.Instance.ConvertGeneral(pvpGeneral)));
        }

        /// <summary>
        /// Sends one page of the credit ranking. The page is 0-based and num is the page size.
        /// </summary>
        public void OnRequestPVPOrder(int page, int num, short sessionID)
        {
            ErrInfo err;
            PlayerInfo player = GetPVPPlayer(sessionID, out err);
            // The arguments are checked only once the player is known, so a request from a session
            // without a player is still dropped silently.
            if (player != null && (page < 0 || num <= 0))
                err = new ErrInfo(PVPErrBadArgument, "The page must be 0 or more and the page size more than 0.");
            if (err != null)
            {
                SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestPVPOrderFail(page, num, err.ErrCode, err.ErrMsg));
                return;
            }
            if (player == null)
                return;
            int totalPage;
            // The ranking type is fixed to 1, the credit ranking. GetGeneralOrder also fills in
            // the total page count for the reply.
            ArrayList generals = FengShenTowerManager.Instance.GetGeneralOrder(1, page, num, out totalPage);
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestPVPOrderOK(page, num, totalPage,
                FengShenTowerManager.Instance.ConvertGeneralOrderList(generals)));
        }

        /// <summary>
        /// Buys num of a tower shop goods with PVP credit into the bag (equipment one piece at a
        /// time, under a new EquipUniqueID); the credit and the bag are saved together.
        /// </summary>
        public void OnRequestPVPBuyGoods(int goodsID, int num, short sessionID)
        {
            ErrInfo err;
            PlayerInfo player = GetPVPPlayer(sessionID, out err);
            // Both lookups use the same goodsID: the shop entry holds the credit price and the
            // goods table holds the class and data fields. Both must exist for the sale to go
            // ahead.
            TowerShopGoodsInfo shopGoods = TowerShopManager.Instance.GetGoods(goodsID);
            GoodsInfo goods = GoodsManager.Instance.GetGoods(goodsID);
            // The checks run in order: the shop sells the goods, the number is valid, then the
            // credit covers the cost. The cost is computed in long, so 30 credit times 5 is 150
            // and a huge num cannot overflow int.
            if (player != null)
            {
                if (shopGoods == null || goods == null)
                    err = new ErrInfo(PVPErrGoodsNotSold, "The tower shop does not sell the goods.");
                else if (num <= 0 || (goods.GoodsClass == EnumGoodsClass.Equip && num != 1))
                    err = new ErrInfo(PVPErrBadArgument, "The number must be more than 0, and 1 for equipment.");
                else if (player.Emperor.PVPCredit < (long)shopGoods.Credit * num)
                    err = new ErrInfo(PVPErrNotEnoughCredit, "Not enough PVP credit.");
            }
            if (err != null)
            {
                SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestPVPBuyGoodsFail(goodsID, num, err.ErrCode, err.ErrMsg));
                return;
            }
            if (player == null)
                return;
            EmperorInfo emperor = player.Emperor;
            // Credit and the shop's Buynum change in memory before the database item is queued, so
            // the queued item already carries the new credit total.
            emperor.PVPCredit -= (long)shopGoods.Credit * num;
            shopGoods.Buynum += num;
            DbAccessItem.OnFinishAsync onFinish = new DbAccessItem.OnFinishAsync(OnPVPBusinessDealFinish);
            int equipUniqueID = 0;
            // Ordinary goods are queued with kind 0 and the full num; every equipment field is
            // passed as 0.
            if (goods.GoodsClass != EnumGoodsClass.Equip)
            {
                // The object array becomes FinishParams for OnPVPBusinessDealFinish: user id,
                // goods id, num.
                DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenPVPBusinessDeal(player.UserID, 0, emperor.PVPCredit,
                    goodsID, num, 0, 0, 0, 0, 0, 0, 0, 0, onFinish, new object[] { player.UserID, goodsID, num }, true));
                PlayerBagGoodsInfo bagGoods = new PlayerBagGoodsInfo();
                bagGoods.GoodsID = goodsID;
                bagGoods.Goods = goods;
                bagGoods.Num = num;
                player.AddBagGoods(bagGoods);
            }
            else
            {
                PlayerBagEquipInfo bagEquip = new PlayerBagEquipInfo();
                bagEquip.GoodsID = goodsID;
                bagEquip.Goods = goods;
                // The id is the string hash of user id, goods id and the current time down to the
                // millisecond.
                bagEquip.EquipUniqueID = (player.UserID.ToString() + "-" + goodsID.ToString() + "-" + GetTime().ToString("yyyyMMddHHmmssfff")).GetHashCode();
                // Putting "0" in front keeps the string passed to StringToInt32 non-empty when
                // Data4 is empty. A new piece starts at full endurance.
                bagEquip.CurrMaxEndure = HTBaseFunc.StringToInt32("0" + goods.Data4);
                bagEquip.Endure = bagEquip.CurrMaxEndure;
                equipUniqueID = bagEquip.EquipUniqueID;
                // Equipment is queued with kind 1 and a count of 1. The new piece's id, forge
                // level, endurance, gems and tie flag are passed along, and its FinishParams hold
                // 1 as the number.
                DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenPVPBusinessDeal(player.UserID, 1, emperor.PVPCredit,
                    goodsID, 1, bagEquip.EquipUniqueID, bagEquip.ForgeLevel, bagEquip.Endure, bagEquip.CurrMaxEndure,
                    bagEquip.HoleGem1, bagEquip.HoleGem2, bagEquip.HoleGem3, bagEquip.isTie ? 1 : 0,
                    onFinish, new object[] { player.UserID, goodsID, 1 }, true));
                player.AddBagEquip(bagEquip);
            }
            // equipUniqueID stays 0 for ordinary goods. For equipment it tells the client the id
            // of the new piece.
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestPVPBuyGoodsOK(goodsID, num, equipUniqueID, emperor.PVPCredit));
        }

        /// <summary>
        /// Runs when the queued purchase item finishes. It only writes an error log when the
        /// database result has a non-zero code.
        /// </summary>
        private void OnPVPBusinessDealFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams are read in the order the handler built them: user id, goods id,
            // number.
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("PVPBusinessDeal Fail : UserID = {0}, GoodsID = {1}, Num = {2}, ErrCode = {3}, ErrMsg = {4}.",
                    dbAccessItem.FinishParams[0], dbAccessItem.FinishParams[1], dbAccessItem.FinishParams[2], dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }

        /// <summary>
        /// The general learns the sealed book BookID (a goods of the bag whose Data15 names a sealed
        /// book skill); the book is used up.
        /// </summary>
        public void OnRequestSealedBookLearn(int BookID, string GeneralName, short sessionID)
        {
            ErrInfo err;
            PlayerInfo player = GetPVPPlayer(sessionID, out err);
            GeneralInfo general = null;
            PlayerBagGoodsInfo book = null;
            if (player != null)
                general = GetOwnTowerGeneral(player, GeneralName, 1, out err);
            // A non-null general means the player exists and GetOwnTowerGeneral passed, so player
            // is non-null inside this block.
            if (general != null)
            {
                // The book is looked up by goods id in the bag, and a stack with Num 0 or less
                // counts as missing.
                book = player.GetBagGoods(BookID);
                if (book == null || book.Num <= 0)
                    err = new ErrInfo(PVPErrNotInBag, "The sealed book is not in the bag.");
                else if (book.Goods == null || book.Goods.Data15 == "" ||
                    PVPSkillManager.Instance.GetSealedBookInfo(HTBaseFunc.StringToInt32(book.Goods.Data15)) == null)
                    err = new ErrInfo(PVPErrWrongGoods, "The goods is not a sealed book.");
                else if (!FengShenTowerManager.Instance.LearnSealedBook(general, book))
                    err = new ErrInfo(PVPErrNotInTower, "The general is not in the tower ranking.");
                else
                    err = player.AsyncConsumeBagGoods(BookID, 1, 0, GeneralName, true);
                // AsyncConsumeBagGoods answers with an ErrInfo whose code 0 means success. That
                // result is cleared to null here so the shared err test below sends OK.
                if (err.ErrCode == 0)
                    err = null;
            }
            if (err != null)
            {
                SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestSealedBookLearnFail(BookID, GeneralName, err.ErrCode, err.ErrMsg));
                return;
            }
            if (player == null)
                return;
            // The learning has already been applied to the tower general, so the converted general
            // in the reply includes the new skill.
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestSealedBookLearnOK(BookID, GeneralName, ConvertPVPGeneral(GeneralName)));
        }

        /// <summary>
        /// Puts a tower equipment of the bag (a goods of part 6 with an equipment skill) on the
        /// general at EquipPos.
        /// </summary>
        public void OnRequestPVPGeneralEquip(string GeneralName, int EquipID, int EquipPos, short sessionID)
        {
            ErrInfo err;
            PlayerInfo player = GetPVPPlayer(sessionID, out err);
            GeneralInfo general = null;
            if (player != null)
                general = GetOwnTowerGeneral(player, GeneralName, 1, out err);
            if (general != null)
            {
                // The bag is searched by EquipID before the position is checked, but the position
                // error is reported first.
                PlayerBagEquipInfo bagEquip = player.GetBagEquip(EquipID);
                // The position is later cast to byte, so only 0 through 255 is accepted here. 256
                // would otherwise wrap to 0.
                if (EquipPos < 0 || EquipPos > byte.MaxValue)
                    err = new ErrInfo(PVPErrBadArgument, "The equipment position is out of range.");
                else if (bagEquip == null)
                    err = new ErrInfo(PVPErrNotInBag, "The equipment is not in the bag.");
                else if (bagEquip.Goods == null || bagEquip.Goods.GoodsClass != EnumGoodsClass.Equip || bagEquip.Goods.Data1 != "6" ||
                    PVPSkillManager.Instance.GetEquipSkillInfo(HTBaseFunc.StringToInt32(bagEquip.Goods.Data15)) == null)
                    err = new ErrInfo(PVPErrWrongGoods, "The equipment is not tower equipment.");
                else
                {
                    // The equipment is put on the general's own city, found through
                    // general.CityID.
                    switch (PVPEquipManager.Instance.AddPVPGeneralEquip(player.Emperor.GetCity(general.CityID), GeneralName, (byte)EquipPos, bagEquip))
                    {
                        // The four listed codes become Fail replies. Any other return value leaves
                        // err null, so the handler answers OK.
                        case 0:
                            err = new ErrInfo(PVPErrEquipFull, "The general wears four pieces already.");
                            break;
                        case -2:
                            err = new ErrInfo(PVPErrSameEquip, "The general wears the same equipment already.");
                            break;
                        case 1:
                            err = new ErrInfo(PVPErrPosTaken, "The position is taken.");
                            break;
                        case -1:
                            err = new ErrInfo(PVPErrNotOwnGeneral, "The general is not one of the player's.");
                            break;
                    }
                }
            }
            if (err != null)
            {
                SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestPVPGeneralEquipFail(GeneralName, EquipID, EquipPos, err.ErrCode, err.ErrMsg));
                return;
            }
            if (player == null)
                return;
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestPVPGeneralEquipOK(GeneralName, EquipID, EquipPos, ConvertPVPGeneral(GeneralName)));
        }

        /// <summary>
        /// Takes the tower equipment EquipID at EquipPos off the general, back into the bag.
        /// </summary>
        public void OnRequestPVPGeneralUnEquip(string GeneralName, int EquipID, int EquipPos, short sessionID)
        {
            ErrInfo err;
            PlayerInfo player = GetPVPPlayer(sessionID, out err);
            GeneralInfo general = null;
            if (player != null)
                general = GetOwnTowerGeneral(player, GeneralName, 1, out err);
            if (general != null)
            {
                // The worn piece must be found by EquipID and sit at the requested EquipPos. The
                // && chain calls RemovePVPGeneralEquip only when both match, and a false return
                // from it also gives error 118.
                PVPGeneralEquipInfo worn = PVPEquipManager.Instance.GetPVPGeneralEquipInfo(GeneralName, EquipID);
                if (worn == null || worn.EquipInfo.EquipPos != EquipPos ||
                    !PVPEquipManager.Instance.RemovePVPGeneralEquip(player.Emperor.GetCity(general.CityID), GeneralName, (byte)EquipPos))
                    err = new ErrInfo(PVPErrNotWorn, "The general does not wear the equipment there.");
            }
            if (err != null)
            {
                SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestPVPGeneralUnEquipFail(GeneralName, EquipID, EquipPos, err.ErrCode, err.ErrMsg));
                return;
            }
            if (player == null)
                return;
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestPVPGeneralUnEquipOK(GeneralName, EquipID, EquipPos, ConvertPVPGeneral(GeneralName)));
        }

        /// <summary>
        /// The PVP player of the session and the emperor of the given name (err: no such player,
        /// an empty name or no emperor of that name).
        /// </summary>
        private EmperorInfo GetPVPNamedEmperor(short sessionID, string EmperorName, out PlayerInfo player, out ErrInfo err)
        {
            player = GetPVPPlayer(sessionID, out err);
            EmperorInfo emperor = null;
            if (player != null)
            {
                // GetEmperor is not called for an empty name. The empty-name error takes
                // precedence over the unknown-emperor error.
                emperor = string.IsNullOrEmpty(EmperorName) ? null : EmperorManager.Instance.GetEmperor(EmperorName);
                if (string.IsNullOrEmpty(EmperorName))
                    err = new ErrInfo(PVPErrEmptyName, "The emperor name is empty.");
                else if (emperor == null)
                    err = new ErrInfo(PVPErrUnknownEmperor, "There is no emperor of that name.");
            }
            return emperor;
        }

        /// <summary>
        /// Sends another player's tower generals, looked up by emperor name, in ascending
        /// CreditOrder.
        /// </summary>
        public void OnRequestPlayerPVPGeneralList(string EmperorName, short sessionID)
        {
            ErrInfo err;
            PlayerInfo player;
            EmperorInfo emperor = GetPVPNamedEmperor(sessionID, EmperorName, out player, out err);
            if (err != null)
            {
                SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestPlayerPVPGeneralListFail(EmperorName, err.ErrCode, err.ErrMsg));
                return;
            }
            if (player == null)
                return;
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestPlayerPVPGeneralListOK(EmperorName,
                FengShenTowerManager.Instance.ConvertGeneralList(GetRankedPlayerGenerals(emperor))));
        }

        /// <summary>
        /// Searches tower generals by shown name and sends one page of the matches with the total
        /// page count.
        /// </summary>
        public void OnRequestPVPGeneralListByShowName(string GeneralShowName, int CurrPage, int PageNum, short sessionID)
        {
            ErrInfo err;
            PlayerInfo player = GetPVPPlayer(sessionID, out err);
            ArrayList generals = null;
            if (player != null)
            {
                if (string.IsNullOrEmpty(GeneralShowName))
                    err = new ErrInfo(PVPErrEmptyName, "The general name is empty.");
                else if (CurrPage < 0 || PageNum <= 0)
                    err = new ErrInfo(PVPErrBadArgument, "The page must be 0 or more and the page size more than 0.");
                else
                {
                    // An empty match list becomes error 122, so ConvertPVPOrderPage only runs when
                    // there is at least one general.
                    generals = FengShenTowerManager.Instance.GetGeneralByShowName(GeneralShowName);
                    if (generals.Count == 0)
                        err = new ErrInfo(PVPErrUnknownShowName, "No tower general has that name.");
                }
            }
            if (err != null)
            {
                SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestPVPGeneralListByShowNameFail(GeneralShowName, CurrPage, PageNum, err.ErrCode, err.ErrMsg));
                return;
            }
            if (player == null)
                return;
            int totalPage;
            // A CurrPage past the last page still gets an OK reply with an empty list and the real
            // totalPage.
            PtPVPGeneralOrderList orderList = ConvertPVPOrderPage(generals, CurrPage, PageNum, out totalPage);
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestPVPGeneralListByShowNameOK(GeneralShowName, CurrPage, PageNum, totalPage, orderList));
        }

        /// <summary>
        /// Gives back the fights used today for money.
        /// </summary>
        public void OnRequestResetFightTimes(short sessionID)
        {
            ErrInfo err;
            PlayerInfo player = GetPVPPlayer(sessionID, out err);
            if (player != null)
            {
                EmperorInfo emperor = player.Emperor;
                // Fights count as used only when the last fight was on today's local date and the
                // count is above 0. A count left over from an earlier day gives error 114.
                if (emperor.PVPLastFightTime.Date != DateTime.Now.Date || emperor.PVPFightTimes <= 0)
                    err = new ErrInfo(PVPErrNoFightUsed, "No fight was used today.");
                else if (player.Money < PVPResetFightTimesMoney)
                    err = new ErrInfo(PVPErrNotEnoughMoney, "Not enough money.");
            }
            if (err != null)
            {
                SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestResetFightTimesFail(err.ErrCode, err.ErrMsg));
                return;
            }
            if (player == null)
                return;
            // Money is taken and the count cleared in memory first; the database item below
            // records the same change.
            player.Money -= PVPResetFightTimesMoney;
            player.Emperor.PVPFightTimes = 0;
            // The amount of money taken travels with the database item. The user id is the only
            // FinishParams entry, which is what OnReflashFightTimeFinish logs.
            DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenReflashFightTime(player.UserID, PVPResetFightTimesMoney,
                new DbAccessItem.OnFinishAsync(OnReflashFightTimeFinish), new object[] { player.UserID }, true));
            // GetHadPoint is read after the count is cleared, so the reply shows the restored
            // value together with the new money.
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestResetFightTimesOK(PVPManager.Instance.GetHadPoint(player.UserID), player.Money));
        }

        /// <summary>
        /// The finish callback of the reset item. It only logs when the database result has a
        /// non-zero code.
        /// </summary>
        private void OnReflashFightTimeFinish(DbAccessItem dbAccessItem)
        {
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("ReflashFightTime Fail : UserID = {0}, ErrCode = {1}, ErrMsg = {2}.",
                    dbAccessItem.FinishParams[0], dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }

        /// <summary>
        /// Challenges EnemyGeneralName with one of the player's generals of CityID. When the checks
        /// pass, both sides are asked for their tactics (BackSetTactic) and the fight runs when
        /// both have set them or the time is up; the result comes as OnRequsetFightWithOK.
        /// </summary>
        public void OnRequsetFightWith(int CityID, string SelfGeneralName, string EnemyGeneralName, bool UseGold, short sessionID)
        {
            // A successful request sends nothing here. Only a Fail reply is sent from this method.
            ErrInfo err;
            PlayerInfo player = GetPVPPlayer(sessionID, out err);
            GeneralInfo self = null;
            GeneralInfo enemy = null;
            // The cooldowns stay -1 in the Fail reply unless CheckCanFight ran and set them.
            int selfCDTime = -1;
            int otherCDTime = -1;
            if (player != null)
            {
                // The city is checked before the general, so an unknown city gives 111 even when
                // the general is also wrong.
                if (player.Emperor.GetCity(CityID) == null)
                    err = new ErrInfo(PVPErrNotOwnCity, "The city is not the player's.");
                else
                {
                    self = GetOwnTowerGeneral(player, SelfGeneralName, 1, out err);
                    if (self != null && self.CityID != CityID)
                        err = new ErrInfo(PVPErrNotOwnGeneral, "The general is not in that city.");
                }
            }
            // The enemy checks run only when the player's own general passed every check, so
            // player is non-null inside this block.
            if (self != null && err == null)
            {
                enemy = GeneralManager.Instance.GetGeneral(EnemyGeneralName);
                if (enemy == null || FengShenTowerManager.Instance.GetTowerGeneralInfo(EnemyGeneralName, 1) == null)
                    err = new ErrInfo(PVPErrNotInTower, "The enemy general is not in the tower ranking.");
                else if (enemy.UserID == player.UserID)
                    err = new ErrInfo(PVPErrOwnGeneral, "The enemy general is one of the player's.");
                else
                {
                    PVPGeneralInfo pvpSelf, pvpEnemy;
                    // CheckCanFight works on the credit ranking (type 1). A non-zero return (1-6)
                    // is sent as the error code itself, with both cooldowns.
                    int rtn = FengShenTowerManager.Instance.CheckCanFight(self, enemy, UseGold, 1, out pvpSelf, out pvpEnemy, out selfCDTime, out otherCDTime);
                    if (rtn != 0)
                        err = new ErrInfo(rtn, "The fight cannot be fought now.");
                    else if (!TacticManager.Instance.AddOneTactic(pvpSelf, pvpEnemy, 1, UseGold))
                        err = new ErrInfo(PVPErrFightNotStarted, "The fight could not be started.");
                }
            }
            // This Fail reply carries the two cooldown times in place of an error message.
            if (err != null)
                SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequsetFightWithFail(CityID, SelfGeneralName, EnemyGeneralName, UseGold, err.ErrCode, selfCDTime, otherCDTime));
        }

        /// <summary>
        /// Sends one fight record of any tower general. There is no ownership check, only a lookup
        /// by general name and record id.
        /// </summary>
        public void OnRequestFightRecord(string GeneralName, int RecordID, short sessionID)
        {
            ErrInfo err;
            PlayerInfo player = GetPVPPlayer(sessionID, out err);
            PVPFightInfo record = null;
            if (player != null)
            {
                // A null record, whether the general or the record id is unknown, gives error 121.
                record = FengShenTowerManager.Instance.GetGeneralFightInfo(GeneralName, RecordID);
                if (record == null)
                    err = new ErrInfo(PVPErrUnknownRecord, "The general has no fight of that record id.");
            }
            if (err != null)
            {
                SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestFightRecordFail(GeneralName, RecordID, err.ErrCode, err.ErrMsg));
                return;
            }
            if (player == null)
                return;
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestFightRecordOK(GeneralName, RecordID,
                FengShenTowerManager.Instance.ConvertPVPFightResultInfo(record)));
        }

        /// <summary>
        /// Rebuilds the challenge list of the player's general in ranking Types and sends the new
        /// list.
        /// </summary>
        public void OnRequestReflashEnemyList(int CityID, string GeneralName, int Types, short sessionID)
        {
            ErrInfo err;
            PlayerInfo player = GetPVPPlayer(sessionID, out err);
            if (player != null)
            {
                if (player.Emperor.GetCity(CityID) == null)
                    err = new ErrInfo(PVPErrNotOwnCity, "The city is not the player's.");
                else
                {
                    // Types is passed to the ownership check as the ranking type, so the general
                    // must be in that ranking.
                    GeneralInfo general = GetOwnTowerGeneral(player, GeneralName, Types, out err);
                    if (general != null && general.CityID != CityID)
                        err = new ErrInfo(PVPErrNotOwnGeneral, "The general is not in that city.");
                    else if (general != null && !FengShenTowerManager.Instance.ReflashCanFightGeneralList(GeneralName, Types))
                        err = new ErrInfo(PVPErrNotInTower, "The general is not in the tower ranking.");
                }
            }
            if (err != null)
            {
                SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestReflashEnemyListFail(CityID, GeneralName, Types, err.ErrCode, err.ErrMsg));
                return;
            }
            if (player == null)
                return;
            // The list is read after ReflashCanFightGeneralList succeeded, so the reply holds the
            // rebuilt enemies.
            ArrayList enemies = FengShenTowerManager.Instance.GetCanFightGeneralList(GeneralName, Types);
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestReflashEnemyListOK(CityID, GeneralName, Types,
                FengShenTowerManager.Instance.ConvertEnamyGenerals(enemies)));
        }

        /// <summary>
        /// Sends the fights the player's tower general started and the fights fought against it.
        /// </summary>
        public void OnRequestHadFightRecordList(string GeneralName, short sessionID)
        {
            ErrInfo err;
            PlayerInfo player = GetPVPPlayer(sessionID, out err);
            if (player != null)
                GetOwnTowerGeneral(player, GeneralName, 1, out err);
            if (err != null)
            {
                SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestHadFightRecordListFail(GeneralName, err.ErrCode, err.ErrMsg));
                return;
            }
            if (player == null)
                return;
            // Either list may come back null and is converted as an empty list, so the reply
            // always has both lists.
            ArrayList fights = FengShenTowerManager.Instance.GetGeneralFightRecordList(GeneralName);
            ArrayList beFights = FengShenTowerManager.Instance.GetGeneralBeFightRecordList(GeneralName);
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestHadFightRecordListOK(GeneralName,
                FengShenTowerManager.Instance.ConvertSimpleFightResult(fights != null ? fights : new ArrayList()),
                FengShenTowerManager.Instance.ConvertSimpleFightResult(beFights != null ? beFights : new ArrayList())));
        }

        /// <summary>
        /// The goods of the tower shop that the goods table knows, with their prices in credit.
        /// </summary>
        public void OnRequestPVPShopGoodsList(short sessionID)
        {
            ErrInfo err;
            PlayerInfo player = GetPVPPlayer(sessionID, out err);
            if (player == null)
            {
                if (err != null)
                    SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestPVPShopGoodsListFail(err.ErrCode, err.ErrMsg));
                return;
            }
            PtPVPGoodsInTowerList goodsList = new PtPVPGoodsInTowerList();
            // Shop entries whose goods id is missing from the goods table are skipped rather than
            // sent without a name.
            foreach (TowerShopGoodsInfo shopGoods in TowerShopManager.Instance.GetGoodsList())
            {
                GoodsInfo goods = GoodsManager.Instance.GetGoods(shopGoods.GoodsID);
                if (goods == null)
                    continue;
                PtPVPGoodsInTower item = new PtPVPGoodsInTower();
                item.GoodsID = shopGoods.GoodsID;
                item.GoodsName = goods.GoodsName;
                item.Price = shopGoods.Credit;
                goodsList.Add(item);
            }
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestPVPShopGoodsListOK(goodsList, player.Emperor.PVPCredit));
        }

        /// <summary>
        /// Buys the tower effect for the general with money: 24 hours more of the PVP effect rate.
        /// </summary>
        public void OnRequestGeneralPVPEffect(string GeneralName, short sessionID)
        {
            ErrInfo err;
            PlayerInfo player = GetPVPPlayer(sessionID, out err);
            // The money check and the effect purchase run only after GetOwnTowerGeneral succeeded.
            // Money is checked before AddGeneralPVPEffect, so no effect is added when the money
            // falls short.
            if (player != null && GetOwnTowerGeneral(player, GeneralName, 1, out err) != null)
            {
                if (player.Money < PVPEffectMoney)
                    err = new ErrInfo(PVPErrNotEnoughMoney, "Not enough money.");
                else if (!FengShenTowerManager.Instance.AddGeneralPVPEffect(GeneralName, 0, true))
                    err = new ErrInfo(PVPErrNotInTower, "The general is not in the tower ranking.");
            }
            if (err != null)
            {
                SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestGeneralPVPEffectFail(GeneralName, err.ErrCode, err.ErrMsg));
                return;
            }
            if (player == null)
                return;
            // Money is taken only after the effect was added.
            player.Money -= PVPEffectMoney;
            // The time left is measured from now to the new EffectEndTime, and the int cast drops
            // the fraction. An end 90 minutes ahead gives 5400 seconds.
            TimeSpan left = FengShenTowerManager.Instance.GetTowerGeneralInfo(GeneralName, 1).EffectEndTime - DateTime.Now;
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestGeneralPVPEffectOK(GeneralName,
                FengShenTowerManager.Instance.GetPVPEffectRate(GeneralName), (int)left.TotalSeconds, player.Money));
        }

        /// <summary>
        /// Like OnRequestPlayerPVPGeneralList, but the same sorted generals are sent as a ranking
        /// list.
        /// </summary>
        public void OnRequestGeneralRankInfoByEmperorName(string EmperorName, short sessionID)
        {
            ErrInfo err;
            PlayerInfo player;
            EmperorInfo emperor = GetPVPNamedEmperor(sessionID, EmperorName, out player, out err);
            if (err != null)
            {
                SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestGeneralRankInfoByEmperorNameFail(EmperorName, err.ErrCode, err.ErrMsg));
                return;
            }
            if (player == null)
                return;
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestGeneralRankInfoByEmperorNameOK(EmperorName,
                FengShenTowerManager.Instance.ConvertGeneralOrderList(GetRankedPlayerGenerals(emperor))));
        }

        /// <summary>
        /// Sets the player's side of the fight TacticID (up to ten goods ids of the general's tower
        /// equipment, -1 for a random one). When both sides are set, the fight's timer is brought
        /// forward so that the fight runs at once.
        /// </summary>
        public void OnRequestSetTactic(int TacticID, string GeneralName, PtTacticList TacticList, short sessionID)
        {
            // The reply's TacticList echoes the request. The stored slots are sized by the
            // tactic's own arrays.
            ErrInfo err;
            PlayerInfo player = GetPVPPlayer(sessionID, out err);
            TacticInfo tactic = null;
            if (player != null)
            {
                // The tactic must name GeneralName as attacker or defender, and the general must
                // belong to the player. These are the only checks made before the slots are
                // written.
                tactic = TacticManager.Instance.GetOneTactic(TacticID);
                GeneralInfo general = GeneralManager.Instance.GetGeneral(GeneralName);
                if (tactic == null || (tactic.AttName != GeneralName && tactic.DefName != GeneralName))
                    err = new ErrInfo(PVPErrUnknownTactic, "The general has no fight of that tactic id.");
                else if (general == null || general.UserID != player.UserID)
                    err = new ErrInfo(PVPErrNotOwnGeneral, "The general is not one of the player's.");
            }
            if (err != null)
            {
                SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestSetTacticFail(TacticID, GeneralName, err.ErrCode, err.ErrMsg));
                return;
            }
            if (player == null)
                return;
            // The general's side is picked by attacker name first; otherwise it is the defender's
            // slots.
            int[] slots = tactic.AttName == GeneralName ? tactic.AttTactic : tactic.DefTactic;
            // Every slot is written. Missing entries become -1 and extra entries are ignored, so 3
            // ids in 10 slots give the 3 ids followed by seven -1.
            for (int i = 0; i < slots.Length; i++)
                slots[i] = i < TacticList.Count ? (int)TacticList[i] : -1;
            // The ready flag is set on the same side whose slots were just filled.
            if (tactic.AttName == GeneralName)
                tactic.AttIsSet = true;
            else
                tactic.DefIsSet = true;
            SvSendMsg(sessionID, PVPRequestBack.SendCallback.OnRequestSetTacticOK(TacticID, GeneralName, TacticList));
            // With both sides ready and a timer still registered (-1 means none), moving the timer
            // to now makes the fight run at once instead of waiting for the time limit.
            if (TacticManager.Instance.IsAllReady(TacticID) && tactic.SetTimerID != -1)
                SortedParamTimer.GetInstance().ProlongTimer(tactic.SetTimerID, DateTime.Now);
        }
    }
}
