/*
 * Keeps the PVP tower ranking of generals in memory and answers ranking, opponent, fight-record
 * and protocol-conversion queries from it. A linked list ordered by credit, highest first, is
 * indexed by general name. Per-owner and per-show-name ArrayLists hold the same node objects, so
 * replacing a node's Value shows through every index. Init loads the entries, the Add methods
 * insert or replace them, and ReflashGeneral and ReflashGeneralBounsOrder move a node after a
 * value changes, wrapping moves near the head in ClearBUF then ReaccountBUF. Entry, skill and
 * effect changes queue database items whose callbacks only log.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using ServerUtility;
using FengShenServer;

namespace FengShenServer.InfoDefine
{
    /// <summary>
    /// Singleton whose tables are all instance fields of the one object that Instance returns, so
    /// every query and update in the class works on those shared tables.
    /// </summary>
    internal class FengShenTowerManager
    {
        /// <summary>
        /// Returns the single object built by the static initializer of _instance; no shown code
        /// assigns _instance again, so it is never null or replaced.
        /// </summary>
        public static FengShenTowerManager Instance
        {
            get
            {
                return _instance;
            }
        }
        /// <summary>
        /// Loads the credit ranking from a table with columns credit, name, fighttimes, SkillList,
        /// wintimes, HoldEffectID and HoldEffectEndTime. Nothing is sorted here: SortGeneralModify
        /// gives each kept row the rank of its position, so the row order of dt decides
        /// CreditOrder. Rows whose general GeneralManager does not know are skipped, and their
        /// pvpgeneralinfo rows are deleted. The method appends to the manager's lists and indexes,
        /// so it expects them to be empty.
        /// </summary>
        public void Init(DataTable dt)
        {
            ArrayList generalList = new ArrayList();
            ArrayList removeGeneralList = new ArrayList();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GeneralInTowerInfo generalInTower = new GeneralInTowerInfo();

                // Parse failures are not caught. A non-numeric or empty credit, fighttimes,
                // wintimes or HoldEffectID throws FormatException out of Init before any manager
                // table is touched or any delete is queued, because both of those happen after the
                // loop.
                generalInTower.Credit = Int64.Parse(dt.Rows[i]["credit"].ToString());
                generalInTower.GeneralName = dt.Rows[i]["name"].ToString();
                // Credit and name are read before this lookup because the name is needed for it
                // and for the deletion list; a missing general skips every other column of its
                // row.
                GeneralInfo generalInfo = GeneralManager.Instance.GetGeneral(generalInTower.GeneralName);
                if (generalInfo == null)
                {
                    removeGeneralList.Add(generalInTower.GeneralName);
                    continue;
                }
                generalInTower.FightTimes = Int32.Parse(dt.Rows[i]["fighttimes"].ToString());
                string skillList = dt.Rows[i]["SkillList"].ToString();
                generalInTower.ShowName = generalInfo.ShowName;
                generalInTower.SkillList = new ArrayList();
                // Pieces are requested from DepartStr by increasing index, with ';' as the
                // separator argument, until it returns an empty string, and each piece is parsed
                // with Int32.Parse. skillStr starts as the whole column, so an empty column never
                // enters the loop and leaves SkillList empty with SkillNum 0.
                int skillIndex = 0;
                string skillStr = skillList;
                while (skillStr != "")
                {
                    skillStr = HTBaseFunc.DepartStr(skillList, ";", skillIndex);
                    if (skillStr != "")
                    {
                        generalInTower.SkillList.Add(Int32.Parse(skillStr));
                    }

                    skillIndex++;
                }
                generalInTower.SkillNum = generalInTower.SkillList.Count;
                generalInTower.WinTimes = Int32.Parse(dt.Rows[i]["wintimes"].ToString());
                // A transformed general (TransformWorkTimes above zero) is ranked by its current
                // level plus LevelBeforeTransformWork. Level 20 with 80 before transforming is
                // stored as 100, while an untransformed general keeps Level as it is.
                generalInTower.IsTrancesWork = generalInfo.TransformWorkTimes > 0 ? true : false;
                generalInTower.Level = generalInfo.Level;
                if (generalInTower.IsTrancesWork)
                    generalInTower.Level += generalInfo.LevelBeforeTransformWork;
                generalInTower.EffectID = Int32.Parse(dt.Rows[i]["HoldEffectID"].ToString());
                // The end time goes through Convert.ToDateTime on the column's string form, so the
                // text must parse under the current culture; AddGeneralPVPEffect, GetPVPEffectRate
                // and ConvertGeneral compare it with DateTime.Now.
                generalInTower.EffectEndTime = Convert.ToDateTime(dt.Rows[i]["HoldEffectEndTime"].ToString());
                generalInTower.UserID = generalInfo.UserID;
                generalList.Add(generalInTower);
            }

            // Deletes are queued only after every row has been read. Each single quote in a name
            // is doubled for the SQL string literal, and no finish callback or parameter is given,
            // so the outcome of a delete is not reported back here.
            for (int i = 0; i < removeGeneralList.Count; i++)
            {
                string sql = string.Format("delete from pvpgeneralinfo where name='{0}'", removeGeneralList[i].ToString().Replace("'", "''"));
                DbAccessPool.MainDbAccess.Push(new DbAccessItem(sql, null, null, false));
            }
            // Kept entries enter the ranking in the order they were read, and emperor PvPRanking
            // is then set from that order through ReaccountBUF.
            SortGeneralModify(generalList);
        }

        /// <summary>
        /// Adds the PVP rows of a merged server to an already loaded ranking. Only rows whose name
        /// is a key of generalnamechgs are used; other rows are skipped and not deleted. Each kept
        /// entry is appended to the list, or replaces the existing entry of that name, and is then
        /// moved up to its credit position.
        /// </summary>
        public void InitPVPGeneralInfoForMergeServer(DataTable dt, EmperorInfo emperor, Dictionary<string, string> generalnamechgs)
        {
            ArrayList generalList = new ArrayList();
            ArrayList removeGeneralList = new ArrayList();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                PVPGeneralInfo pvpGeneral = new PVPGeneralInfo();
                pvpGeneral.InTowerInfo = new GeneralInTowerInfo();   
            
                pvpGeneral.InTowerInfo.Credit = Int64.Parse(dt.Rows[i]["credit"].ToString());
                pvpGeneral.InTowerInfo.GeneralName = dt.Rows[i]["name"].ToString();
                // The rename happens before the GeneralManager lookup, so both the lookup and any
                // delete statement queued below use the mapped name, not the name stored in the
                // row.
                if (generalnamechgs.ContainsKey(pvpGeneral.InTowerInfo.GeneralName))
                    pvpGeneral.InTowerInfo.GeneralName = generalnamechgs[pvpGeneral.InTowerInfo.GeneralName];
                else
                    continue;
                pvpGeneral.BaseInfo = GeneralManager.Instance.GetGeneral(pvpGeneral.InTowerInfo.GeneralName);
                if (pvpGeneral.BaseInfo == null)
                {
                    removeGeneralList.Add(pvpGeneral.InTowerInfo.GeneralName);
                    continue;
                }
                pvpGeneral.InTowerInfo.FightTimes = Int32.Parse(dt.Rows[i]["fighttimes"].ToString());
                string skillList = dt.Rows[i]["SkillList"].ToString();
                pvpGeneral.InTowerInfo.ShowName = pvpGeneral.BaseInfo.ShowName;
                pvpGeneral.InTowerInfo.SkillList = new ArrayList();
                int skillIndex = 0;
                string skillStr = skillList;
                while (skillStr != "")
                {
                    skillStr = HTBaseFunc.DepartStr(skillList, ";", skillIndex);
                    if (skillStr != "")
                    {
                        pvpGeneral.InTowerInfo.SkillList.Add(Int32.Parse(skillStr));
                    }

                    skillIndex++;
                }
                pvpGeneral.InTowerInfo.SkillNum = pvpGeneral.InTowerInfo.SkillList.Count;
                pvpGeneral.InTowerInfo.WinTimes = Int32.Parse(dt.Rows[i]["wintimes"].ToString());
                pvpGeneral.InTowerInfo.IsTrancesWork = pvpGeneral.BaseInfo.TransformWorkTimes > 0 ? true : false;
                pvpGeneral.InTowerInfo.Level = pvpGeneral.BaseInfo.Level;
                if (pvpGeneral.InTowerInfo.IsTrancesWork)
                    pvpGeneral.InTowerInfo.Level += pvpGeneral.BaseInfo.LevelBeforeTransformWork;
                pvpGeneral.InTowerInfo.EffectID = Int32.Parse(dt.Rows[i]["HoldEffectID"].ToString());
                pvpGeneral.InTowerInfo.EffectEndTime = Convert.ToDateTime(dt.Rows[i]["HoldEffectEndTime"].ToString());
                pvpGeneral.InTowerInfo.UserID = pvpGeneral.BaseInfo.UserID;
                generalList.Add(pvpGeneral.InTowerInfo);
                // MergerServerAddPVPGeneral places a new name at the tail with CreditOrder equal
                // to the list count, and the upward reflash then walks it toward the head by
                // credit. Example: credits 500, 300 and 100, plus a new entry of 400 appended as
                // rank 4. The walk passes 100 and 300, raising their ranks to 4 and 3, stops at
                // 500, and inserts the entry after it as rank 2.
                Instance.MergerServerAddPVPGeneral(pvpGeneral);
                ReflashGeneralBounsOrder(pvpGeneral.InTowerInfo.GeneralName, true);
            }

            // Same deletion as in Init, applied to mapped names that GeneralManager does not know.
            for (int i = 0; i < removeGeneralList.Count; i++)
            {
                string sql = string.Format("delete from pvpgeneralinfo where name='{0}'", removeGeneralList[i].ToString().Replace("'", "''"));
                DbAccessPool.MainDbAccess.Push(new DbAccessItem(sql, null, null, false));
            }
        }

        /// <summary>
        /// Sorts the given entries by credit, highest first, then appends them to the credit list
        /// in that order with CreditOrder 1, 2, 3 and so on. Pass i swaps slot i with any later
        /// entry of greater credit, so the slot ends with the largest remaining credit. For
        /// example, [100, 300, 200] becomes [300, 100, 200] on pass 0 and [300, 200, 100] on pass
        /// 1. Equal credits are never swapped with each other directly.
        /// </summary>
        private void SortGeneral(ArrayList p_GeneralList)
        {
            GeneralInTowerInfo generalNode = null;
            for (int i = 0; i < p_GeneralList.Count; i++)
            {
                int j = i + 1;
                for (; j < p_GeneralList.Count; j++)
                {
                    if (((GeneralInTowerInfo)p_GeneralList[i]).Credit < ((GeneralInTowerInfo)p_GeneralList[j]).Credit)
                    {
                        generalNode = (GeneralInTowerInfo)p_GeneralList[j];
                        p_GeneralList[j] = p_GeneralList[i];
                        p_GeneralList[i] = generalNode;
                    }
                }
                generalNode = (GeneralInTowerInfo)p_GeneralList[i];
                generalNode.CreditOrder = i + 1;
                // Only the first node of a duplicate name goes into the name index. A later
                // duplicate stays in the list and in the owner and show-name lists, but it cannot
                // be reached by name.
                _generalBounsList.AddLast(generalNode);
                LinkedListNode<GeneralInTowerInfo> node = _generalBounsList.Last;
                if (!_generalBounsDic.ContainsKey(generalNode.GeneralName))
                    _generalBounsDic.Add(generalNode.GeneralName, node);
            }
            // This pass walks the whole credit list, not only the new entries. The owner and
            // show-name indexes come out right only when the list and both indexes were empty
            // before the call; otherwise older nodes are added to them a second time.
            for (LinkedListNode<GeneralInTowerInfo> node = _generalBounsList.First; node != null; node = node.Next)
            {
                ArrayList generalList;
                if (_playerGeneralDic.ContainsKey(node.Value.UserID))
                {
                    generalList = (ArrayList)_playerGeneralDic[node.Value.UserID];
                    generalList.Add(node);
                }
                else
                {
                    generalList = new ArrayList();
                    generalList.Add(node);
                    _playerGeneralDic.Add(node.Value.UserID, generalList);
                }

                if (_generalShowNameDic.ContainsKey(node.Value.ShowName))
                {
                    generalList = (ArrayList)_generalShowNameDic[node.Value.ShowName];
                    generalList.Add(node);
                }
                else
                {
                    generalList = new ArrayList();
                    generalList.Add(node);
                    _generalShowNameDic.Add(node.Value.ShowName, generalList);
                }
            }
            // Emperor PvPRanking is rewritten from the new order once every node is indexed.
            ReaccountBUF();
        }

        /// <summary>
        /// Does the same appending and indexing as SortGeneral without the reordering step: entries
        /// keep the order they arrive in, and each gets its position, counted from 1, as
        /// CreditOrder.
        /// </summary>
        private void SortGeneralModify(ArrayList p_GeneralList)
        {
            GeneralInTowerInfo generalNode = null;
            for(int i = 0; i < p_GeneralList.Count; i++)
            {
                generalNode = (GeneralInTowerInfo)p_GeneralList[i]; 
                generalNode.CreditOrder = i + 1;
                _generalBounsList.AddLast(generalNode);
                LinkedListNode<GeneralInTowerInfo> node = _generalBounsList.Last;
                if (!_generalBounsDic.ContainsKey(generalNode.GeneralName))
                    _generalBounsDic.Add(generalNode.GeneralName, node);
            }

            // As in SortGeneral, the owner and show-name lists are built from the whole credit
            // list, so they need to start empty.
            for (LinkedListNode<GeneralInTowerInfo> node = _generalBounsList.First; node != null; node = node.Next)
            {
                ArrayList generalList;
                if (_playerGeneralDic.ContainsKey(node.Value.UserID))
                {
                    generalList = (ArrayList)_playerGeneralDic[node.Value.UserID];
                    generalList.Add(node);
                }
                else
                {
                    generalList = new ArrayList();
                    generalList.Add(node);
                    _playerGeneralDic.Add(node.Value.UserID, generalList);
                }

                if (_generalShowNameDic.ContainsKey(node.Value.ShowName))
                {
                    generalList = (ArrayList)_generalShowNameDic[node.Value.ShowName];
                    generalList.Add(node);
                }
                else
                {
                    generalList = new ArrayList();
                    generalList.Add(node);
                    _generalShowNameDic.Add(node.Value.ShowName, generalList);
                }
            }
            ReaccountBUF();
        }

        /// <summary>
        /// Sets PvPRanking to 0 for the owners of the first 51 nodes, since the counter runs from 0
        /// to 50 inclusive. The reflash methods call it before moving a node near the head, so an
        /// emperor whose general leaves that range keeps no stale rank. ReaccountBUF then rewrites
        /// the values for the new order. Emperors that EmperorManager does not return are skipped,
        /// but their node still uses up a position.
        /// </summary>
        public void ClearBUF()
       {
            int i = 0;
            for(LinkedListNode<GeneralInTowerInfo> node = _generalBounsList.First; node != null && i <= 50; node = node.Next)
            {
                EmperorInfo emperorInfo = EmperorManager.Instance.GetEmperor(node.Value.UserID);
                if(emperorInfo != null)
                {
                    emperorInfo.PvPRanking = 0;
                }
                i++;
            }
        }
                
        /// <summary>
        /// Writes each node's zero-based position into its owner's PvPRanking for the first 51
        /// nodes. The owner of the top general therefore gets 0, the same value that ClearBUF
        /// writes. An emperor owning several of these generals ends with the position of the
        /// lowest-ranked one, because later writes overwrite earlier ones: owning positions 2 and 9
        /// leaves 9.
        /// </summary>
        public void ReaccountBUF()
        {
            int i = 0;
            for (LinkedListNode<GeneralInTowerInfo> node = _generalBounsList.First; node != null && i <= 50; node = node.Next)
            {
                EmperorInfo emperorInfo = EmperorManager.Instance.GetEmperor(node.Value.UserID);
                if (emperorInfo != null)
                {
                    emperorInfo.PvPRanking = i;
                }
                i++;
            }
        }

        /// <summary>
        /// Broadcasts a rank change only for ranks 1 to 10; any other rank leaves strID at 0 and
        /// nothing is sent. The configured string is formatted with the emperor name as {0}, the
        /// general name as {1} and the rank as {2}. The message goes out only while
        /// GetChatServerSessionID returns a non-negative id.
        /// </summary>
        public void BroadRankChange(string p_EmerorName, string p_GeneralName, int p_Rank)
        {
            string strMsg = null;
            int strID = 0;
            if (p_Rank >= 1 && p_Rank <= 10)
                strID = 4029;

            if (strID != 0)
            {
                strMsg = string.Format(StringConfig.Instance.GetString(strID.ToString()), p_EmerorName, p_GeneralName, p_Rank);
                if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                    FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(),
                        ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + strMsg));
            }
        }

        /// <summary>
        /// Returns new PVPGeneralInfo objects for the opponents of p_name: type 0 picks the cached
        /// level list and any other type the credit list. A name missing from the credit index gets
        /// an empty list, because the Hashtable indexer returns null for unknown keys. The cache is
        /// rebuilt first, but its bool result is ignored. When the rebuild returns false, an older
        /// cached FightObjectInfo for the name is still used.
        /// </summary>
        public ArrayList GetCanFightGeneralList(string p_name, int p_type)
        {
            ArrayList generalList = new ArrayList();
            ArrayList goalGeneralList = new ArrayList();

            LinkedListNode<GeneralInTowerInfo> node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_name];
            if (node == null)
                return goalGeneralList;
            ReflashCanFightGeneralList(p_name, p_type);
            FightObjectInfo info = (FightObjectInfo)_generalFightObjectDic[p_name];
            if(info == null)
                return goalGeneralList;

            // goalGeneralList is the cached ArrayList itself, not a copy, so the removals below
            // also shorten the cache that CheckCanFight reads.
            if(p_type == 0)
                goalGeneralList = info.LevelGeneralNodeList;
            else
                goalGeneralList = info.BounsGeneralNodeList;
            for(int i = 0; i < goalGeneralList.Count; ++i) 
            {
                LinkedListNode<GeneralInTowerInfo> tmpNode = (LinkedListNode<GeneralInTowerInfo>)goalGeneralList[i];
                GeneralInfo general = GeneralManager.Instance.GetGeneral(tmpNode.Value.GeneralName);
                // Unknown or captive generals are removed in place, and i is stepped back so that
                // the element shifted into slot i is not skipped. Entries whose Init fails stay in
                // the cache but are left out of the result.
                if(general == null || general.State == EnumGeneralStatus.Captive)
                {
                    goalGeneralList.RemoveAt(i);
                    --i;
                    continue;
                }

                PVPGeneralInfo pvpGeneral = new PVPGeneralInfo();
                bool bRtn = pvpGeneral.Init(general, p_type);
                if(bRtn)
                    generalList.Add(pvpGeneral);
            }
            return generalList;
        }

        /// <summary>
        /// Removes the first entry named p_otherName from p_name's cached opponent list of the
        /// given type, then stops. After a type 0 rebuild, the level and credit lists are one
        /// ArrayList instance, so removing from either removes from both. Nothing happens when
        /// p_name has no cache entry.
        /// </summary>
        public void RemoveGeneralInCanFightList(string p_name, string p_otherName, int p_type)
        {
            if(!_generalFightObjectDic.ContainsKey(p_name))
                return;
            FightObjectInfo info = (FightObjectInfo)_generalFightObjectDic[p_name];
            ArrayList generalList = new ArrayList();

            if(p_type == 0)
                generalList = info.LevelGeneralNodeList;
            else
                generalList = info.BounsGeneralNodeList;
            for(int i = 0; i < generalList.Count; ++i) 
            {
                LinkedListNode<GeneralInTowerInfo> tmpNode = (LinkedListNode<GeneralInTowerInfo>)generalList[i];
                if(tmpNode.Value.GeneralName == p_otherName)
                {
                    generalList.Remove(tmpNode);
                    return;
                }
            }
        }

        /// <summary>
        /// Rebuilds the cached opponent list of p_name from the entries ranked above it, taken from
        /// the level list for type 0 and the credit list otherwise. It returns false when the name
        /// is not in that index. The walk starts at the node's predecessor, moves toward the head
        /// and keeps up to 50 nodes, nearest first; it stops early when it reaches the head.
        /// </summary>
        public bool ReflashCanFightGeneralList(string p_name, int p_type)
        {
            LinkedListNode<GeneralInTowerInfo> node = null;
            if(p_type == 0)
            {
                if(_generalLevelDic.ContainsKey(p_name))
                    node = (LinkedListNode<GeneralInTowerInfo>)_generalLevelDic[p_name];
                else
                    return false;
            }
            else
            {
                if(_generalBounsDic.ContainsKey(p_name))
                    node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_name];
                else
                    return false;
            }
            int userID = node.Value.UserID;
            ArrayList pvpGeneralList = new ArrayList();
            LinkedListNode<GeneralInTowerInfo> preNode = node.Previous;
            int uniPreNumber = 0;
            for(int i = 0; i < 50; i++)
            {
                if(preNode == null)
                {
                    uniPreNumber = 50 - i;
                    break;
                }
                GeneralInfo general = GeneralManager.Instance.GetGeneral(preNode.Value.GeneralName);
                // Unknown, captive or same-owner generals are skipped by decrementing i, so they
                // use up none of the 50 slots. Example: for a general at position 4 whose
                // positions 2 and 3 belong to its own owner, the list holds only position 1.
                if(general == null || general.State == EnumGeneralStatus.Captive || userID == general.UserID)
                {
                    --i;
                    preNode = preNode.Previous;
                    continue;
                }
                pvpGeneralList.Add(preNode);
                preNode = preNode.Previous;
            }

            // BounsGeneralNodeList is replaced for both types. Type 0 also points
            // LevelGeneralNodeList at the same ArrayList, so the two stay one object until a later
            // type 1 rebuild replaces BounsGeneralNodeList. The matching last-fight time is
            // stamped with DateTime.Now.
            if(_generalFightObjectDic.ContainsKey(p_name))
            {
                FightObjectInfo fightInfo = (FightObjectInfo)_generalFightObjectDic[p_name];
                fightInfo.BounsGeneralNodeList = pvpGeneralList;
                if(p_type == 0)
                {
                    fightInfo.LevelGeneralNodeList = pvpGeneralList;
                    fightInfo.LevelLastFightTime = DateTime.Now;
                }
                else
                {
                    fightInfo.BounsLastFightTime = DateTime.Now;
                }
            }
            else
            {
                // A new FightObjectInfo is created on first use. For type 1, its
                // LevelGeneralNodeList is left as FightObjectInfo initialises it.
                FightObjectInfo fightInfo = new FightObjectInfo();
                fightInfo.BounsGeneralNodeList = pvpGeneralList;
                if(p_type == 0)
                {
                    fightInfo.LevelGeneralNodeList = pvpGeneralList;
                    fightInfo.LevelLastFightTime = DateTime.Now;
                }
                else
                {
                    fightInfo.BounsLastFightTime = DateTime.Now;
                }
                _generalFightObjectDic.Add(p_name, fightInfo);
            }
            return true;
        }

        /// <summary>
        /// Looks the name up in the level index for type 0 and in the credit index otherwise, and
        /// returns null when the name is absent. The returned object is the one the list node
        /// holds, so a caller's changes alter the ranking entry directly without moving the node.
        /// </summary>
        public GeneralInTowerInfo GetTowerGeneralInfo(string p_name, int p_type)
        {
            LinkedListNode<GeneralInTowerInfo> node = null;
            if(p_type == 0)
            {
                if(_generalLevelDic.ContainsKey(p_name))
                    node = (LinkedListNode<GeneralInTowerInfo>)_generalLevelDic[p_name];
                else
                    return null;
            }
            else
            {
                if(_generalBounsDic.ContainsKey(p_name))
                    node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_name];
                else
                    return null;
            }
            return node.Value;
        }

        /// <summary>
        /// Enters a general into the credit ranking with zero credit, fight and win counts and no
        /// skills, then saves that state. If the name is already indexed and its node is found in
        /// the list, only the node's Value is replaced: credit resets to 0 and the rank is kept. A
        /// new name is appended at the tail, with a rank equal to the new list count.
        /// </summary>
        public void AddGeneral(GeneralInfo p_General)
        {
            if (p_General == null)
                return;
            GeneralInTowerInfo generalInTower = new GeneralInTowerInfo();
            generalInTower.Credit = 0;
            generalInTower.FightTimes = 0;
            generalInTower.GeneralName = p_General.Name;
            generalInTower.ShowName = p_General.ShowName;
            generalInTower.IsTrancesWork = p_General.TransformWorkTimes > 0 ? true : false;
            generalInTower.Level = p_General.Level;
            generalInTower.SkillList = null;
            generalInTower.SkillNum = 0;
            generalInTower.UserID = p_General.UserID;
            generalInTower.WinTimes = 0;
            generalInTower.CreditOrder = _generalBounsList.Count + 1;
            LinkedListNode<GeneralInTowerInfo> node, nNode, newNode;
            if (_generalBounsDic.ContainsKey(p_General.Name))
            {
                node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_General.Name];
                // Find walks the list comparing with the default equality of GeneralInTowerInfo,
                // so this step is linear in the list size. When it returns null, the new entry is
                // appended at the tail with the list count as its rank, and the name index is left
                // as it was.
                nNode = _generalBounsList.Find(node.Value);
                if(nNode == null)
                {
                    _generalBounsList.AddLast(generalInTower);
                    generalInTower.CreditOrder = _generalBounsList.Count;
                }
                else
                {
                    generalInTower.CreditOrder = nNode.Value.CreditOrder;
                    // Assigning Value keeps the same LinkedListNode, so the name index, owner
                    // list, show-name list and any cached opponent list holding this node all see
                    // the new entry.
                    nNode.Value = generalInTower;
                }
            }
            else
            {

                _generalBounsList.AddLast(generalInTower);
                generalInTower.CreditOrder = _generalBounsList.Count;
                newNode = _generalBounsList.Last;
                _generalBounsDic.Add(generalInTower.GeneralName, newNode);
            }

            ArrayList generalList;
            // The owner list gets the indexed node only if no node with the same general name is
            // already in it; the scan leaves idx equal to Count when nothing matched. A list for a
            // new owner is stored only when the node lookup succeeded.
            if(_playerGeneralDic.ContainsKey(p_General.UserID))
            {
                generalList = (ArrayList)_playerGeneralDic[p_General.UserID];
                int idx = 0;
                for(; idx < generalList.Count; idx++)
                {
                    node = (LinkedListNode<GeneralInTowerInfo>)generalList[idx];
                    if (node.Value.GeneralName == p_General.Name)
                    {
                        break;
                    }
                }
                if(idx == generalList.Count)
                {
                    node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_General.Name];
                    if (node != null)
                        generalList.Add(node);
                }
            }
            else
            {
                generalList = new ArrayList();
                node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_General.Name];
                if (node != null)
                {
                    generalList.Add(node);
                    _playerGeneralDic.Add(p_General.UserID, generalList);
                }
            }

            // The same check applies to the show-name list, and a list for a new show name is
            // added to the index only when the node lookup succeeded.
            if(_generalShowNameDic.ContainsKey(p_General.ShowName))
            {
                generalList = (ArrayList)_generalShowNameDic[p_General.ShowName];
                int idx = 0;
                for(; idx < generalList.Count; idx++)
                {
                    node = (LinkedListNode<GeneralInTowerInfo>)generalList[idx];
                    if(node.Value.GeneralName == p_General.Name)
                    {
                        break;
                    }
                }
                if(idx == generalList.Count)
                {
                    node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_General.Name];
                    if (node != null)
                        generalList.Add(node);
                }
            }
            else
            {
                generalList = new ArrayList();
                node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_General.Name];
                if(node != null)
                {
                    generalList.Add(node);
                    _generalShowNameDic.Add(p_General.ShowName, generalList);
                }
            }
            // SkillList was set to null above, so skillStr stays empty and the saved row gets an
            // empty skill list.
            string skillStr = "";
            if(generalInTower.SkillList != null && generalInTower.SkillList.Count != 0)
            {
                for(int i = 0; i < generalInTower.SkillList.Count; i++)
                {
                    if(skillStr != "")
                        skillStr += ";";
                    skillStr += generalInTower.SkillList[i].ToString();
                }
            }
            // The save is queued with the entry and the skill string as finish parameters, which
            // OnSavePVPGeneralInfoFinish reads back by position for its error log. The in-memory
            // change above stays in place whether or not the save succeeds.
            DbAccessItem sItem = DbAccessItemGen.Instance.GenSavePVPGeneralInfo(
                generalInTower.GeneralName,
                generalInTower.Credit,
                generalInTower.FightTimes,
                generalInTower.WinTimes,
                skillStr,
                new DbAccessItem.OnFinishAsync(OnSavePVPGeneralInfoFinish),
                new object[2]{generalInTower, skillStr},
                true);
            DbAccessPool.MainDbAccess.Push(sItem);
        }

        /// <summary>
        /// Puts an already filled InTowerInfo into the credit ranking and into the owner and
        /// show-name indexes, the way AddGeneral does, but saves nothing. The general is looked up
        /// by the entry's GeneralName and must exist, because a null lookup throws at the first use
        /// of generalInfo.Name. InitPVPGeneralInfoForMergeServer checks this before it calls.
        /// </summary>
        public void MergerServerAddPVPGeneral(PVPGeneralInfo pvpGeneral)
        {
            if (pvpGeneral == null)
                return;
            GeneralInTowerInfo generalInTower = pvpGeneral.InTowerInfo;

            GeneralInfo generalInfo = GeneralManager.Instance.GetGeneral(generalInTower.GeneralName);
            LinkedListNode<GeneralInTowerInfo> node, nNode, newNode;
            if (_generalBounsDic.ContainsKey(generalInfo.Name))
            {
                node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[generalInfo.Name];
                nNode = _generalBounsList.Find(node.Value);
                if(nNode == null)
                {
                    _generalBounsList.AddLast(generalInTower);
                    generalInTower.CreditOrder = _generalBounsList.Count;
                }
                else
                {
                    generalInTower.CreditOrder = nNode.Value.CreditOrder;
                    nNode.Value = generalInTower;
                }
            }
            else
            {

                _generalBounsList.AddLast(generalInTower);
                generalInTower.CreditOrder = _generalBounsList.Count;
                newNode = _generalBounsList.Last;
                _generalBounsDic.Add(generalInTower.GeneralName, newNode);
            }
            ArrayList generalList;
            // Owner id and show name come from the GeneralManager record rather than from
            // InTowerInfo, so the indexes follow the general's current owner.
            if(_playerGeneralDic.ContainsKey(generalInfo.UserID))
            {
                generalList = (ArrayList)_playerGeneralDic[generalInfo.UserID];
                int idx = 0;
                for(; idx < generalList.Count; idx++)
                {
                    node = (LinkedListNode<GeneralInTowerInfo>)generalList[idx];
                    if (node.Value.GeneralName == generalInfo.Name)
                    {
                        break;
                    }
                }
                if(idx == generalList.Count)
                {
                    node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[generalInfo.Name];
                    if (node != null)
                        generalList.Add(node);
                }
            }
            else
            {
                generalList = new ArrayList();
                node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[generalInfo.Name];
                if (node != null)
                {
                    generalList.Add(node);
                    _playerGeneralDic.Add(generalInfo.UserID, generalList);
                }
            }

            if(_generalShowNameDic.ContainsKey(generalInfo.ShowName))
            {
                generalList = (ArrayList)_generalShowNameDic[generalInfo.ShowName];
                int idx = 0;
                for(; idx < generalList.Count; idx++)
                {
                    node = (LinkedListNode<GeneralInTowerInfo>)generalList[idx];
                    if(node.Value.GeneralName == generalInfo.Name)
                    {
                        break;
                    }
                }
                if(idx == generalList.Count)
                {
                    node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[generalInfo.Name];
                    if (node != null)
                        generalList.Add(node);
                }
            }
            else
            {
                generalList = new ArrayList();
                node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[generalInfo.Name];
                if(node != null)
                {
                    generalList.Add(node);
                    _generalShowNameDic.Add(generalInfo.ShowName, generalList);
                }
            }
        }


        /// <summary>
        /// Does the same insert-or-replace and indexing as MergerServerAddPVPGeneral, then saves
        /// the entry's credit, counts and skills. As there, a general unknown to GeneralManager
        /// throws at the first dictionary check.
        /// </summary>
        public void AddPVPGeneral(PVPGeneralInfo pvpGeneral)
        {
            if (pvpGeneral == null)
                return;
            GeneralInTowerInfo generalInTower = pvpGeneral.InTowerInfo;

            GeneralInfo generalInfo = GeneralManager.Instance.GetGeneral(generalInTower.GeneralName);
            LinkedListNode<GeneralInTowerInfo> node, nNode, newNode;
            if (_generalBounsDic.ContainsKey(generalInfo.Name))
            {
                node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[generalInfo.Name];
                nNode = _generalBounsList.Find(node.Value);
                if(nNode == null)
                {
                    _generalBounsList.AddLast(generalInTower);
                    generalInTower.CreditOrder = _generalBounsList.Count;
                }
                else
                {
                    generalInTower.CreditOrder = nNode.Value.CreditOrder;
                    nNode.Value = generalInTower;
                }
            }
            else
            {

                _generalBounsList.AddLast(generalInTower);
                generalInTower.CreditOrder = _generalBounsList.Count;
                newNode = _generalBounsList.Last;
                _generalBounsDic.Add(generalInTower.GeneralName, newNode);
            }
            ArrayList generalList;
            if(_playerGeneralDic.ContainsKey(generalInfo.UserID))
            {
                generalList = (ArrayList)_playerGeneralDic[generalInfo.UserID];
                int idx = 0;
                for(; idx < generalList.Count; idx++)
                {
                    node = (LinkedListNode<GeneralInTowerInfo>)generalList[idx];
                    if (node.Value.GeneralName == generalInfo.Name)
                    {
                        break;
                    }
                }
                if(idx == generalList.Count)
                {
                    node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[generalInfo.Name];
                    if (node != null)
                        generalList.Add(node);
                }
            }
            else
            {
                generalList = new ArrayList();
                node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[generalInfo.Name];
                if (node != null)
                {
                    generalList.Add(node);
                    _playerGeneralDic.Add(generalInfo.UserID, generalList);
                }
            }

            if(_generalShowNameDic.ContainsKey(generalInfo.ShowName))
            {
                generalList = (ArrayList)_generalShowNameDic[generalInfo.ShowName];
                int idx = 0;
                for(; idx < generalList.Count; idx++)
                {
                    node = (LinkedListNode<GeneralInTowerInfo>)generalList[idx];
                    if(node.Value.GeneralName == generalInfo.Name)
                    {
                        break;
                    }
                }
                if(idx == generalList.Count)
                {
                    node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[generalInfo.Name];
                    if (node != null)
                        generalList.Add(node);
                }
            }
            else
            {
                generalList = new ArrayList();
                node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[generalInfo.Name];
                if(node != null)
                {
                    generalList.Add(node);
                    _generalShowNameDic.Add(generalInfo.ShowName, generalList);
                }
            }

            // Skill ids are joined with ';' in list order, so [12, 40] gives "12;40"; a null or
            // empty list saves an empty string.
            string skillStr = "";
            if(generalInTower.SkillList != null && generalInTower.SkillList.Count != 0)
            {
                for(int i = 0; i < generalInTower.SkillList.Count; i++)
                {
                    if(skillStr != "")
                        skillStr += ";";
                    skillStr += generalInTower.SkillList[i].ToString();
                }
            }
            DbAccessItem sItem = DbAccessItemGen.Instance.GenSavePVPGeneralInfo(
                generalInTower.GeneralName,
                generalInTower.Credit,
                generalInTower.FightTimes,
                generalInTower.WinTimes,
                skillStr,
                new DbAccessItem.OnFinishAsync(OnSavePVPGeneralInfoFinish),
                new object[2] { generalInTower, skillStr },
                true);
            DbAccessPool.MainDbAccess.Push(sItem);
        }

        /// <summary>
        /// Runs when a queued save completes and only logs a failure with the values that were
        /// saved; the in-memory entry is not rolled back. FinishParams must be the two-element
        /// array built by AddGeneral or AddPVPGeneral, with the entry first.
        /// </summary>
        private void OnSavePVPGeneralInfoFinish(DbAccessItem dbAccessItem)
        {
            GeneralInTowerInfo generalInTower = (GeneralInTowerInfo)dbAccessItem.FinishParams[0];
            string skillStr = dbAccessItem.FinishParams[1].ToString();
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SavePVPGeneralInfo Error : GeneralName={0}, Credit={1}, FightTimes={2}, WinTimes={3}, SkillList={4}, Msg={5}.",
                    generalInTower.GeneralName, generalInTower.Credit, generalInTower.FightTimes,
                    generalInTower.WinTimes, skillStr, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// Moves general p_Name from the list of its old show name to the list of its new one, and
        /// leaves the old list in the index even when it becomes empty. The node added is taken
        /// from the credit index. A name absent there is removed from the old list but added to no
        /// list, and no index entry is created for a new show name.
        /// </summary>
        public void ExchangeGeneralShowName(string p_Name, string p_OldShowName, string p_NewShowName)
        {
            ArrayList generalList;
            int idx;
            LinkedListNode<GeneralInTowerInfo> node;
            if(_generalShowNameDic.ContainsKey(p_OldShowName))
            {
                generalList = (ArrayList)_generalShowNameDic[p_OldShowName];
                idx = 0;
                for(; idx < generalList.Count; idx++)
                {
                    node = (LinkedListNode<GeneralInTowerInfo>)generalList[idx];
                    if(node.Value.GeneralName == p_Name)
                    {
                        generalList.RemoveAt(idx);
                        break;
                    }
                }
            }

            if(_generalShowNameDic.ContainsKey(p_NewShowName))
            {
                generalList = (ArrayList)_generalShowNameDic[p_NewShowName];
                idx = 0;
                for(; idx < generalList.Count; idx++)
                {
                    node = (LinkedListNode<GeneralInTowerInfo>)generalList[idx];
                    if(node.Value.GeneralName == p_Name)
                    {
                        break;
                    }
                }
                if(idx == generalList.Count)
                {
                    node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_Name];
                    if (node != null)
                        generalList.Add(node);
                }
            }
            else
            {
                generalList = new ArrayList();
                node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_Name];
                if(node != null)
                {
                    generalList.Add(node);
                    _generalShowNameDic.Add(p_NewShowName, generalList);
                }
            }
        }

        /// <summary>
        /// Removes a general from the credit ranking: its node leaves its show-name list, the
        /// credit list and the name index, and a delete is queued. The delete is queued even when
        /// the name is not indexed, with a null node as its finish parameter. Owner lists, cached
        /// opponent lists and emperor PvPRanking are not touched here.
        /// </summary>
        public void DeleteGeneral(string p_Name)
        {
            LinkedListNode<GeneralInTowerInfo> node = null;
            if(_generalBounsDic.ContainsKey(p_Name))
            {
                node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_Name];
                // Every entry behind the removed one moves up one rank, so deleting rank 3 of 5
                // turns ranks 4 and 5 into 3 and 4.
                LinkedListNode<GeneralInTowerInfo> newNode = node.Next;
                for(; newNode != null; newNode = newNode.Next)
                {
                    newNode.Value.CreditOrder--;
                }
                if(node.Value.ShowName != null && _generalShowNameDic.ContainsKey(node.Value.ShowName))
                {
                    ArrayList generalList = (ArrayList)_generalShowNameDic[node.Value.ShowName];
                    int idx = 0;
                    for(; idx < generalList.Count; idx++)
                    {
                        LinkedListNode<GeneralInTowerInfo> valueNode = (LinkedListNode<GeneralInTowerInfo>)generalList[idx];
                        if(valueNode.Value.GeneralName == p_Name)
                        {
                            generalList.RemoveAt(idx);
                            break;
                        }
                    }
                }
                _generalBounsList.Remove(node);
                _generalBounsDic.Remove(p_Name);
            }
            DbAccessItem sItem = DbAccessItemGen.Instance.GenDeletePVPGeneralInfo(
                p_Name,
                new DbAccessItem.OnFinishAsync(OnSavePVPDeleteGeneralFinish),
                new object[1]{node},
                true);
            DbAccessPool.MainDbAccess.Push(sItem);
        }

        /// <summary>
        /// Logs a failed delete with the removed entry's values and each skill id, reading the
        /// first SkillNum entries of SkillList. Nothing is logged when the name was not indexed,
        /// because the node parameter is then null.
        /// </summary>
        private void OnSavePVPDeleteGeneralFinish(DbAccessItem dbAccessItem)
        {
            LinkedListNode<GeneralInTowerInfo> generalNode = (LinkedListNode<GeneralInTowerInfo>)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode != 0 && generalNode != null)
            {
                GeneralInTowerInfo generalInTower = generalNode.Value;
                SvLogger.Error("SavePVPDeleteGeneral Error : GeneralName={0}, Credit={1}, FightTimes={2}, SkillNum={3}.",
                    generalInTower.GeneralName, generalInTower.Credit, generalInTower.FightTimes,
                    generalInTower.SkillNum);
                for(int i = 0; i < generalInTower.SkillNum; i++)
                {
                    SvLogger.Error("SkillID={0}.", generalInTower.SkillList[i]);
                }
            }
		}

        /// <summary>
        /// Moves a general after its level (type 0) or credit changed, returning false when the
        /// name is not in that index. Moving up, it inserts right after the first entry toward the
        /// head whose value is at least its own, or at the head if there is none. Moving down, it
        /// inserts right before the first entry toward the tail with a smaller value, or at the
        /// tail. Equal values stay ahead of the moved entry either way, and no CreditOrder is
        /// changed.
        /// </summary>
        public bool ReflashGeneral(string p_Name, int p_Type, bool isUp)
        {
            LinkedListNode<GeneralInTowerInfo> node = null;
            LinkedList<GeneralInTowerInfo> levelTable = null;
            if(p_Type == 0)
            {
                if(!_generalLevelDic.ContainsKey(p_Name))
                    return false;
                node = (LinkedListNode<GeneralInTowerInfo>)_generalLevelDic[p_Name];
                levelTable = _generalLevelList;
            }
            else
            {
                if(!_generalBounsDic.ContainsKey(p_Name))
                    return false;
                node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_Name];
                levelTable = _generalBounsList;
            }


            LinkedListNode<GeneralInTowerInfo> newNode = node;
            bool isBoardCast;
            EmperorInfo emperorInfo;
            if(isUp)
            {
                newNode = newNode.Previous;
                for(; newNode != null; newNode = newNode.Previous)
                {
                    if(p_Type == 0 ? newNode.Value.Level >= node.Value.Level : newNode.Value.Credit >= node.Value.Credit)
                    {
                        break;
                    }
                }
                // A broadcast run is chosen when the entry lands at the head or right behind an
                // entry whose stored CreditOrder is below 3. Example: credits 900, 700 and 650 at
                // ranks 1 to 3, and the node at rank 4 now holding 800. The walk passes 650 and
                // 700 and stops at 900, which is rank 1, so the move is wrapped in ClearBUF and
                // ReaccountBUF.
                isBoardCast = false;
                if(newNode == null || newNode.Value.CreditOrder < 3)
                    isBoardCast = true;
                // Nothing moves when the entry already sits right after its target, so a change
                // that keeps the order costs only the walk.
                if(node.Previous != null && newNode != node.Previous)
                {
                    if (isBoardCast)
                        ClearBUF();
                    levelTable.Remove(node);
                    if(newNode == null)
                    {
                        levelTable.AddFirst(node);
                    }
                    else
                    {
                        levelTable.AddAfter(newNode, node);
                    }
                    if (isBoardCast)
                    {
                        ReaccountBUF();
                        // The rank sent is the node's stored CreditOrder, which this method never
                        // updates, and it is sent only when it is 10 or less and the owner is
                        // loaded.
                        emperorInfo = EmperorManager.Instance.GetEmperor(node.Value.UserID);
                        if (emperorInfo != null)
                            if (node.Value.CreditOrder <= 10)
                            {
                                BroadRankChange(emperorInfo.EmperorName, node.Value.ShowName, node.Value.CreditOrder);
                            }
                    }
                }
            }
            else
            {
                newNode = newNode.Next;
                for(; newNode != null; newNode = newNode.Next)
                {
                    if(p_Type == 0 ? newNode.Value.Level < node.Value.Level : newNode.Value.Credit < node.Value.Credit)
                    {
                        break;
                    }
                }
                isBoardCast = false;
                // Moving down, a broadcast run is chosen when the entry ends at the tail or right
                // before an entry whose stored CreditOrder is below 4.
                if (newNode == null || newNode.Value.CreditOrder < 4)
                    isBoardCast = true;
                if(node.Next != null && newNode != node.Next)
                {
                    if (isBoardCast)
                        ClearBUF();
                    levelTable.Remove(node);
                    if(newNode == null)
                    {
                        levelTable.AddLast(node);
                    }
                    else
                    {
                        levelTable.AddBefore(newNode, node);
                    }
                    if (isBoardCast)
                    {
                        ReaccountBUF();
                        emperorInfo = EmperorManager.Instance.GetEmperor(node.Value.UserID);
                        if (emperorInfo != null)
                            if (node.Value.CreditOrder <= 10)
                            {
                                BroadRankChange(emperorInfo.EmperorName, node.Value.ShowName, node.Value.CreditOrder);
                            }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Appends a record of a fight the general started under the owner's id and the general's
        /// name, creating the inner Hashtable and list on first use. It returns false when p_UserID
        /// is not the owner recorded in the credit ranking. The name must be in the credit index:
        /// for an unknown name the indexer returns null, and reading node.Value throws
        /// NullReferenceException.
        /// </summary>
        public bool AddHadFightInfo(int p_UserID, string p_GeneralName, PVPFightInfo p_FightInfo)
        {
            LinkedListNode<GeneralInTowerInfo> node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_GeneralName];
            if(node.Value.UserID != p_UserID)
                return false;

            Hashtable hashTable;
            ArrayList fightList;
            if(_playerHadFightName.ContainsKey(p_UserID))
            {
                hashTable = (Hashtable)_playerHadFightName[p_UserID];
                if(hashTable.ContainsKey(p_GeneralName))
                {
                    fightList = (ArrayList)hashTable[p_GeneralName];
                    fightList.Add(p_FightInfo);
                }
                else
                {
                    fightList = new ArrayList();
                    fightList.Add(p_FightInfo);
                    hashTable.Add(p_GeneralName, fightList);
                }
            }
            else
            {
                fightList = new ArrayList();
                fightList.Add(p_FightInfo);
                hashTable = new Hashtable();
                hashTable.Add(p_GeneralName, fightList);
                _playerHadFightName.Add(p_UserID, hashTable);
            }
            return true;
        }

        /// <summary>
        /// Records a fight the hero received. The ownership check uses the credit index.
        /// </summary>
        public bool AddHadBeFightInfo(int p_UserID, string p_GeneralName, PVPFightInfo p_FightInfo)
        {
            LinkedListNode<GeneralInTowerInfo> node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_GeneralName];
            if(node.Value.UserID != p_UserID)
                return false;
            Hashtable hashTable;
            ArrayList fightList;
            // Received-fight records live in _playerHadBeFightName, keyed the same way as attack
            // records, and each list grows until GetGeneralBeFightRecordList prunes entries from
            // before today. As in AddHadFightInfo, an unknown name throws when node.Value is read.
            if(_playerHadBeFightName.ContainsKey(p_UserID))
            {
                hashTable = (Hashtable)_playerHadBeFightName[p_UserID];
                if(hashTable.ContainsKey(p_GeneralName))
                {
                    fightList = (ArrayList)hashTable[p_GeneralName];
                    fightList.Add(p_FightInfo);
                }
                else
                {
                    ArrayList fightInfo = new ArrayList();
                    fightInfo.Add(p_FightInfo);
                    hashTable.Add(p_GeneralName, fightInfo);
                }
            }
            else
            {
                fightList = new ArrayList();
                fightList.Add(p_FightInfo);
                hashTable = new Hashtable();
                hashTable.Add(p_GeneralName, fightList);
                _playerHadBeFightName.Add(p_UserID, hashTable);
            }
            return true;
        }

        /// <summary>
        /// Decides whether p_Attack may fight p_Recovery; when it may, it charges the attacker's
        /// daily fight count and starts both emperors' cooldowns. Return codes: 0 allowed, 1 either
        /// emperor not loaded, 2 daily limit reached or no allowed way to fight that target, 3 a
        /// PVPGeneralInfo failed Init, 4 attacker busy or cooling down, 5 defender busy or cooling
        /// down, 6 no opponent cache. Each cooldown out stays -1 unless its wait is still running.
        /// </summary>
        public int CheckCanFight(GeneralInfo p_Attack, GeneralInfo p_Recovery, bool p_UseMoney, int p_Type,
            out PVPGeneralInfo p_PVPAttack, out PVPGeneralInfo p_PVPRecovery, out int p_SelfCDTime, out int p_OtherCDTime)
        {
            p_SelfCDTime = -1;
            p_OtherCDTime = -1;
            p_PVPAttack = null;
            // Both out objects exist before any check, so callers never receive null outs, even on
            // an early return.
            p_PVPAttack = new PVPGeneralInfo();
            p_PVPRecovery = null;
            p_PVPRecovery = new PVPGeneralInfo();
            int rtn = 0;
            int maxPlayTimes = ConfigInfo.Instance.pvpFightTimes;
            EmperorInfo emperorInfo = EmperorManager.Instance.GetEmperor(p_Attack.UserID);
            if(emperorInfo == null)
            {
                rtn = 1;
                return rtn;
            }
            // 目标暂时离线
            EmperorInfo auxInfo = EmperorManager.Instance.GetEmperor(p_Recovery.UserID);
            if(auxInfo == null)
            {
                rtn = 1;
                return rtn;
            }

            // On the same calendar day the fight count is compared with a fixed 10; on the first
            // check of a new day it is reset to 0 instead.
            if(emperorInfo.PVPLastFightTime.Date == DateTime.Now.Date)
            {
                if(emperorInfo.PVPFightTimes >= 10)
                {
                    rtn = 2;
                    return rtn;
                }
            }
            else
            {
                emperorInfo.PVPFightTimes = 0;
            }

            bool bRtn = p_PVPAttack.Init(p_Attack, p_Type);
            if(!bRtn)
            {
                rtn = 3;
                return rtn;
            }
            bRtn = p_PVPRecovery.Init(p_Recovery, p_Type);
            if(!bRtn)
            {
                rtn = 3;
                return rtn;
            }

            // Each side is busy for two minutes after its PVPStartFightTime. Example: a start at
            // 10:00:00 checked at 10:01:30 leaves 30 seconds, so p_SelfCDTime becomes 30 and 4 is
            // returned. An attacker whose tower state is not FREE also gets 4, with p_SelfCDTime
            // left at -1 once the two minutes are over.
            DateTime endTime = emperorInfo.PVPStartFightTime.AddMinutes(2);
            TimeSpan span = endTime - DateTime.Now;
            if(p_PVPAttack.InTowerInfo.State != PVPGeneralState.FREE || span.TotalSeconds > 0)
            {
                if(span.TotalSeconds > 0)
                    p_SelfCDTime = (int)span.TotalSeconds;
                rtn = 4;
                return rtn;
            }

            endTime = auxInfo.PVPStartFightTime.AddMinutes(2);
            span = endTime - DateTime.Now;
            if(p_PVPRecovery.InTowerInfo.State != PVPGeneralState.FREE || span.TotalSeconds > 0)
            {
                if(span.TotalSeconds > 0)
                    p_OtherCDTime = (int)span.TotalSeconds;
                rtn = 5;
                return rtn;
            }

            // The attacker's opponent cache is built for both types on first use; after that, the
            // existing cache is used as it is.
            if(!_generalFightObjectDic.ContainsKey(p_Attack.Name))
            {
                ReflashCanFightGeneralList(p_Attack.Name, 0);
                ReflashCanFightGeneralList(p_Attack.Name, 1);
            }
            FightObjectInfo info = (FightObjectInfo)_generalFightObjectDic[p_Attack.Name];
            if(info == null)
            {
                rtn = 6;
                return rtn;
            }
            // A free fight needs the defender in the attacker's cached level or credit opponent
            // list, with p_UseMoney false. It adds one to the attacker's fight count, stamps the
            // attacker's last-fight time and starts both cooldowns. With p_UseMoney true, neither
            // loop can return.
            for(int i = 0; i < info.LevelGeneralNodeList.Count; i++) 
            {
                LinkedListNode<GeneralInTowerInfo> node = (LinkedListNode<GeneralInTowerInfo>)info.LevelGeneralNodeList[i];
                if(node.Value.GeneralName == p_Recovery.Name && !p_UseMoney)
                {
                    emperorInfo.PVPFightTimes++;
                    emperorInfo.PVPLastFightTime = DateTime.Now;
                    emperorInfo.PVPStartFightTime = DateTime.Now;
                    auxInfo.PVPStartFightTime = DateTime.Now;
                    return 0;
                }
            }
            for(int i = 0; i < info.BounsGeneralNodeList.Count; i++)
            {
                LinkedListNode<GeneralInTowerInfo> node = (LinkedListNode<GeneralInTowerInfo>)info.BounsGeneralNodeList[i];
                if(node.Value.GeneralName == p_Recovery.Name && !p_UseMoney)
                {
                    emperorInfo.PVPFightTimes++;
                    emperorInfo.PVPLastFightTime = DateTime.Now;
                    emperorInfo.PVPStartFightTime = DateTime.Now;
                    auxInfo.PVPStartFightTime = DateTime.Now;
                    return 0;
                }
            }
            // The paid path needs the attacker's GetHadPoint to reach ConfigInfo.pvpFightTimes and
            // both generals to be in the credit index. It then adds that configured amount to the
            // fight count, so a configured value of 10 or more reaches the daily limit checked
            // above at once. Any other outcome returns 2.
            if(p_UseMoney && PVPManager.Instance.GetHadPoint(p_Attack.UserID) >= maxPlayTimes)
            {
                if(_generalBounsDic.ContainsKey(p_Attack.Name) &&
                    _generalBounsDic.ContainsKey(p_Recovery.Name))
                {
                    emperorInfo.PVPFightTimes += maxPlayTimes;
                    emperorInfo.PVPLastFightTime = DateTime.Now;
                    emperorInfo.PVPStartFightTime = DateTime.Now;
                    auxInfo.PVPStartFightTime = DateTime.Now;
                    return 0;
                }
                rtn = 2;
            }
            else
                rtn = 2;
            return rtn;
        }

        /// <summary>
        /// Returns null when the user has no entry in the owner index, otherwise a possibly empty
        /// list of type 1 PVPGeneralInfo. A general is kept only if it still exists, is not
        /// captive, is still owned by p_UserID according to GeneralManager and initialises. Entries
        /// that fail are skipped but not removed from the index.
        /// </summary>
        public ArrayList GetPlayerGenerals(int p_UserID)
        {
            ArrayList pvpGeneralList = new ArrayList();
            if(_playerGeneralDic.ContainsKey(p_UserID))
            {
                ArrayList generalList = (ArrayList)_playerGeneralDic[p_UserID];
                for(int i = 0; i < generalList.Count; i++)
                {
                    LinkedListNode<GeneralInTowerInfo> node = (LinkedListNode<GeneralInTowerInfo>)generalList[i];
                    PVPGeneralInfo pvpGeneral = new PVPGeneralInfo();

                    GeneralInfo generalInfo = GeneralManager.Instance.GetGeneral(node.Value.GeneralName);
                    if(generalInfo != null && generalInfo.State != EnumGeneralStatus.Captive && generalInfo.UserID == p_UserID)
                    {
                        bool bRtn = pvpGeneral.Init(generalInfo, 1);
                        if(bRtn)
                            pvpGeneralList.Add(pvpGeneral);
                    }
                }
                return pvpGeneralList;
            }
            return null;
        }

        /// <summary>
        /// Gives a type 1 PVPGeneralInfo only for a general that GeneralManager knows and that is
        /// present in the credit index. It returns null otherwise, or when Init fails.
        /// </summary>
        public PVPGeneralInfo GetPVPGeneralInfo(string p_generalName)
        {
            GeneralInfo generalInfo = GeneralManager.Instance.GetGeneral(p_generalName);
            if(generalInfo == null)
                return null;
            else if(_generalBounsDic.ContainsKey(p_generalName))
            {
                PVPGeneralInfo pvpGeneral = new PVPGeneralInfo();
                bool bRtn = pvpGeneral.Init(generalInfo, 1);
                if(bRtn)
                    return pvpGeneral;
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns one page of the level list for type 0 or the credit list otherwise. p_Page
        /// counts from 0, so page 2 with p_Num 10 covers positions 20 to 29, whose returned
        /// InTowerInfo gets CreditOrder 21 to 30. An entry whose PVPGeneralInfo cannot be built is
        /// skipped but still uses up its position, so a page can hold fewer than p_Num items.
        /// </summary>
        public ArrayList GetGeneralOrder(int p_byType, int p_Page, int p_Num, out int p_TotalPage)
        {
            p_TotalPage = 0;
            ArrayList pvpGeneralList = new ArrayList();
            LinkedList<GeneralInTowerInfo> nodeList = null;
            if(p_byType == 0)
                nodeList = _generalLevelList;
            else
                nodeList = _generalBounsList;
            LinkedListNode<GeneralInTowerInfo> node = nodeList.First;
            int itemBegin = p_Page * p_Num;
            int orderIndex = 0;
            for( ; node != null; node = node.Next)
            {
                if(itemBegin <= orderIndex && orderIndex < itemBegin + p_Num)
                {
                    PVPGeneralInfo generalInfo = GetPVPGeneralInfo(node.Value.GeneralName);
                    if(generalInfo != null)
                    {
                        generalInfo.InTowerInfo.CreditOrder = orderIndex + 1;
                        pvpGeneralList.Add(generalInfo);
                    }
                }
                // The walk stops at the first node past the page, so only the nodes before and
                // within the page are visited.
                if(orderIndex >= itemBegin + p_Num)
                {
                    break;
                }
                orderIndex++;
            }
            // p_TotalPage is the ceiling of Count / p_Num: 25 entries at 10 per page give 2, plus
            // 1 for the remainder, making 3. p_Num must be positive, since 0 throws
            // DivideByZeroException here.
            p_TotalPage = nodeList.Count / p_Num;
            if(nodeList.Count % p_Num != 0)
                p_TotalPage += 1;
            return pvpGeneralList;
        }

        /// <summary>
        /// Builds a ranking display entry. When the owning emperor is not loaded, only Brains is
        /// filled. Otherwise the title text is one of three configured strings chosen by
        /// CreditOrder: one for rank 1, one for ranks 2 to 10 and one for ranks 11 to 50. The title
        /// stays empty beyond rank 50.
        /// </summary>
        public PtPVPGeneralOrderInfo ConvertGeneralOrderInfo(PVPGeneralInfo p_GeneralInfo)
        {
            PtPVPGeneralOrderInfo generalOrder = new PtPVPGeneralOrderInfo();
            generalOrder.Brains = p_GeneralInfo.BaseInfo.Brains;
            EmperorInfo emperorData = EmperorManager.Instance.GetEmperor(p_GeneralInfo.BaseInfo.UserID);
            if(emperorData != null)
            {
                generalOrder.EmperorName = emperorData.EmperorName;
				generalOrder.FavorName = "";
                if (p_GeneralInfo.InTowerInfo.CreditOrder == 1)
                {
                    generalOrder.FavorName = StringConfig.Instance.GetString("4031");
                }
                if (p_GeneralInfo.InTowerInfo.CreditOrder >= 2 && p_GeneralInfo.InTowerInfo.CreditOrder <= 10)
                {
                    generalOrder.FavorName = StringConfig.Instance.GetString("4032");
                }
                if (p_GeneralInfo.InTowerInfo.CreditOrder >= 11 && p_GeneralInfo.InTowerInfo.CreditOrder <= 50)
                {
                    generalOrder.FavorName = StringConfig.Instance.GetString("4033");
                }
                generalOrder.Force = p_GeneralInfo.BaseInfo.Force;
                generalOrder.GenGu = p_GeneralInfo.BaseInfo.GenGu;
                generalOrder.Interior = p_GeneralInfo.BaseInfo.Interior;
                generalOrder.OrderID = p_GeneralInfo.InTowerInfo.CreditOrder;
                // Credit is a long cast to int, so in the default unchecked context a value above
                // Int32.MaxValue wraps instead of throwing.
                generalOrder.PVPCredit = (int)p_GeneralInfo.InTowerInfo.Credit;
                generalOrder.ShowName = p_GeneralInfo.BaseInfo.ShowName;
            }
            return generalOrder;
        }

        /// <summary>
        /// Converts each element in order; every element must be a PVPGeneralInfo, or the cast
        /// throws.
        /// </summary>
        public PtPVPGeneralOrderList ConvertGeneralOrderList(ArrayList p_PVPGeneralList)
        {
            PtPVPGeneralOrderList generalOrderList = new PtPVPGeneralOrderList();
            for(int i = 0; i < p_PVPGeneralList.Count; i++)
            {
                PtPVPGeneralOrderInfo generalOrderInfo = ConvertGeneralOrderInfo((PVPGeneralInfo)p_PVPGeneralList[i]);
                generalOrderList.Add(generalOrderInfo);
            }
            return generalOrderList;
        }

        /// <summary>
        /// Teaches a sealed book to a ranked general by storing the goods id as a skill id, then
        /// saves the whole list. Returns false when the general is not in the credit index.
        /// maxPVPSkill is fixed at 1, so the first book fills an empty list and each later book
        /// replaces slot 0, because Random.Next(0, 1) can only return 0.
        /// </summary>
        public bool LearnSealedBook(GeneralInfo p_General, PlayerBagGoodsInfo p_GoodsInfo)
        {
            if(_generalBounsDic.ContainsKey(p_General.Name))
            {
                LinkedListNode<GeneralInTowerInfo> node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_General.Name];
                int maxPVPSkill = 0;
                PVPSkillInfo properInfo = PVPProperSkillManager.Instance.GetProperSkill(p_General.ShowName);
                maxPVPSkill = 1;

                if(node.Value.SkillList == null)
                    node.Value.SkillList = new ArrayList();
                if(node.Value.SkillList.Count < maxPVPSkill)
                {
                    node.Value.SkillList.Add(p_GoodsInfo.GoodsID);
                }
                else
                {
                    Random rdm = FengShenNetwork.Instance._rdm;
                    int removeIndex = rdm.Next(0, maxPVPSkill);
                    node.Value.SkillList[removeIndex] = p_GoodsInfo.GoodsID;
                }

                // The full ';'-joined list is written to the row, not just the new id.
                string strSkillList = "";
                for(int i = 0; i < node.Value.SkillList.Count; i++)
                {
                    if(i != 0)
                        strSkillList += ";";
                    strSkillList += node.Value.SkillList[i].ToString();
                }
                DbAccessItem sItem = DbAccessItemGen.Instance.GenUpdatePVPGeneralSkill(
                    p_General.Name, strSkillList,
                    new DbAccessItem.OnFinishAsync(OnUpdatePVPGeneralSkillFinish),
                    new object[2]{p_General.Name, strSkillList},
                    true);
                DbAccessPool.MainDbAccess.Push(sItem);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Logs a failed skill update at debug level with the name and list from FinishParams; the
        /// in-memory list keeps the new skill either way.
        /// </summary>
        private void OnUpdatePVPGeneralSkillFinish(DbAccessItem dbAccessItem)
        {
            string generalName = (string)dbAccessItem.FinishParams[0];
            string skillList = (string)dbAccessItem.FinishParams[1];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Debug("OnUpdatePVPGeneralSkillFinish Error: GeneralName = {0}, SkillList = {1}.",
                    generalName, skillList);
            }
        }

        /// <summary>
        /// Returns type 1 PVPGeneralInfo objects for every ranked general sharing p_ShowName,
        /// skipping generals GeneralManager no longer knows or that fail Init. An unknown show name
        /// gives an empty list, not null.
        /// </summary>
        public ArrayList GetGeneralByShowName(string p_ShowName)
        {
            ArrayList genList = new ArrayList();
            if(_generalShowNameDic.ContainsKey(p_ShowName))
            {
                ArrayList tmpList = (ArrayList)_generalShowNameDic[p_ShowName];
                for(int i = 0; i < tmpList.Count; ++i)
                {
                    LinkedListNode<GeneralInTowerInfo> tmpNode = (LinkedListNode<GeneralInTowerInfo>)tmpList[i];
                    GeneralInfo generalInfo = GeneralManager.Instance.GetGeneral(tmpNode.Value.GeneralName);
                    if(generalInfo == null)
                        continue;
                    PVPGeneralInfo pvpGeneral = new PVPGeneralInfo();
                    bool bRtn = pvpGeneral.Init(generalInfo, 1);
                    if(bRtn)
                        genList.Add(pvpGeneral);
                }
            }

            // 将查询结果按排名升序排列
            PVPGeneralInfo tmpPVPGeneral = null;
            // CreditOrder is read from each returned InTowerInfo as PVPGeneralInfo.Init left it,
            // and equal values are never swapped with each other directly.
            for(int i = 0; i < genList.Count; i++)
            {
                for(int j = i + 1; j < genList.Count; j++)
                {
                    if(((PVPGeneralInfo)genList[i]).InTowerInfo.CreditOrder > ((PVPGeneralInfo)genList[j]).InTowerInfo.CreditOrder)
                    {
                        tmpPVPGeneral = (PVPGeneralInfo)genList[j];
                        genList[j] = genList[i];
                        genList[i] = tmpPVPGeneral;
                    }
                }
            }
            return genList;
        }

        /// <summary>
        /// Finds a fight record by RecordID, searching first the fights the general started and
        /// then the fights it received, and returns the first match or null. Records are looked up
        /// under the general's current owner from GeneralManager, so records stored under an
        /// earlier owner's id are not found.
        /// </summary>
        public PVPFightInfo GetGeneralFightInfo(string p_GeneralName, int p_RecordID)
        {
            GeneralInfo generalInfo = GeneralManager.Instance.GetGeneral(p_GeneralName);
            if(generalInfo == null)
                return null;
            if(_playerHadFightName.ContainsKey(generalInfo.UserID))
            {
                Hashtable hashTable = (Hashtable)_playerHadFightName[generalInfo.UserID];
                if(hashTable.ContainsKey(p_GeneralName))
                {
                    ArrayList fightArray = (ArrayList)hashTable[p_GeneralName];
                    for(int i = 0; i < fightArray.Count; i++)
                    {
                        PVPFightInfo info = (PVPFightInfo)fightArray[i];
                        if(info.RecordID == p_RecordID)
                            return info;
                    }
                }
            }
            if(_playerHadBeFightName.ContainsKey(generalInfo.UserID))
            {
                Hashtable hashTable = (Hashtable)_playerHadBeFightName[generalInfo.UserID];
                if(hashTable.ContainsKey(p_GeneralName))
                {
                    ArrayList fightArray = (ArrayList)hashTable[p_GeneralName];
                    for(int i = 0; i < fightArray.Count; i++)
                    {
                        PVPFightInfo info = (PVPFightInfo)fightArray[i];
                        if(info.RecordID == p_RecordID)
                            return info;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a fight record to its protocol form: the S-prefixed fields fill the attacker side
        /// and the E-prefixed fields fill the defender side. An emperor name is empty when that
        /// emperor is not loaded, and the fight time is formatted with milliseconds.
        /// </summary>
        public PtPVPFightResultInfo ConvertPVPFightResultInfo(PVPFightInfo p_FightInfo)
        {
            PtPVPFightResultInfo resultInfo = new PtPVPFightResultInfo();
            resultInfo.AttackerUserID = p_FightInfo.AttackerUserID;
            resultInfo.AttEmperorCredit = p_FightInfo.SEBounsAdd;
            resultInfo.AttGeneralCredit = p_FightInfo.SGBounsAdd;
            resultInfo.AttGeneralName = p_FightInfo.SName;
            resultInfo.AttGeneralShowName = p_FightInfo.SSName;
            EmperorInfo info = EmperorManager.Instance.GetEmperor(p_FightInfo.SUserID);
            resultInfo.AttEmperorName = (info == null ? "" : info.EmperorName);
            resultInfo.AttIsWinner = p_FightInfo.Result;
            resultInfo.DefEmperorCredit = p_FightInfo.EEBounsAdd;
            resultInfo.DefGeneralCredit = p_FightInfo.EGBounsAdd;
            resultInfo.DefGeneralName = p_FightInfo.EName;
            resultInfo.DefGeneralShowName = p_FightInfo.ESName;
            info = EmperorManager.Instance.GetEmperor(p_FightInfo.EUserID);
            resultInfo.DefEmperorName = (info == null ? "" : info.EmperorName);
            resultInfo.FightProcess = p_FightInfo.FightProcess;
            resultInfo.RecordID = p_FightInfo.RecordID;
            resultInfo.FightTime = p_FightInfo.FightTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            return resultInfo;
        }

        /// <summary>
        /// Moves a general within the level list after its level changed, without touching
        /// CreditOrder or emperor rankings. A transformed general compares as 100 plus its Level,
        /// so transformed Level 5 counts as 105 and ranks above an untransformed 99. Moving up, it
        /// goes right after the first entry with an equal or higher value; moving down, right
        /// before the first entry with an equal or lower value. On a tie it therefore stays behind
        /// when moving up and ends ahead when moving down.
        /// </summary>
        public void ReflashGeneralLevelOrder(string p_GeneralName, bool p_Up)
        {
            if(_generalLevelDic.ContainsKey(p_GeneralName))
            {
                LinkedListNode<GeneralInTowerInfo> node = (LinkedListNode<GeneralInTowerInfo>)_generalLevelDic[p_GeneralName];

                LinkedListNode<GeneralInTowerInfo> newNode = node;
                int valueLevel = node.Value.IsTrancesWork ? 100 + node.Value.Level : node.Value.Level;
                if(p_Up)
                {
                    newNode = node.Previous;
                    for(; newNode != null; newNode = newNode.Previous)
                    {
                        int nodeLevel = newNode.Value.IsTrancesWork ? 100 + newNode.Value.Level : newNode.Value.Level;
                        if(nodeLevel >= valueLevel)
                        {
                            break;
                        }
                    }
                    if(newNode != null && newNode != node.Previous)
                    {
                        _generalLevelList.Remove(node);
                        _generalLevelList.AddAfter(newNode, node);
                    }
                    else if(newNode == null)
                    {
                        _generalLevelList.Remove(node);
                        _generalLevelList.AddFirst(node);
                    }
                }
                else
                {
                    newNode = node.Next;
                    for(; newNode != null; newNode = newNode.Next)
                    {
                        int nodeLevel = newNode.Value.IsTrancesWork ? 100 + newNode.Value.Level : newNode.Value.Level;
                        if(nodeLevel <= valueLevel)
                        {
                            break;
                        }
                    }
                    if(newNode != null && newNode != node.Next)
                    {
                        _generalLevelList.Remove(node);
                        _generalLevelList.AddBefore(newNode, node);
                    }
                    else if(newNode == null)
                    {
                        _generalLevelList.Remove(node);
                        _generalLevelList.AddLast(node);
                    }
                }
            }
        }

        /// <summary>
        /// Moves a general within the credit list after its credit changed and keeps CreditOrder in
        /// step. Moving up, each entry passed gains one rank number and the general takes the rank
        /// just behind its target, or rank 1 at the head. Moving down, each entry passed loses one
        /// and the general takes the rank just ahead of its target, or the list count at the tail.
        /// Nothing changes when the general is already next to its target.
        /// </summary>
        public void ReflashGeneralBounsOrder(string p_GeneralName, bool p_Up)
        {
            if(_generalBounsDic.ContainsKey(p_GeneralName))
            {
                LinkedListNode<GeneralInTowerInfo> node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_GeneralName];
                GeneralInfo generalInfo = GeneralManager.Instance.GetGeneral(p_GeneralName);

                LinkedListNode<GeneralInTowerInfo> newNode = node;
                EmperorInfo emperorInfo = EmperorManager.Instance.GetEmperor(newNode.Value.UserID);
                bool isBoardCast;
                if(p_Up)
                {
                    newNode = node.Previous;
                    for( ; newNode != null; newNode = newNode.Previous)
                    {
                        if(newNode.Value.Credit >= node.Value.Credit)
                        {
                            break;
                        }
                        newNode.Value.CreditOrder++;
                    }
                    isBoardCast = false;
                    // Example: ranks 900 (1), 800 (2) and 600 (3), and the rank 4 general raised
                    // to 850. Ranks 600 and 800 become 4 and 3, the walk stops at 900, and the
                    // general becomes rank 2. PvPRanking is recomputed when the target's rank is
                    // 10 or less, and the rank sent can then be 11, which BroadRankChange ignores.
                    if(newNode != node.Previous && newNode != null) 
                    {
                        if(newNode.Value.CreditOrder <= 10)
                        {
                            isBoardCast = true;
                            ClearBUF();
                        }
                        node.Value.CreditOrder = newNode.Value.CreditOrder + 1;
                        _generalBounsList.Remove(node);
                        _generalBounsList.AddAfter(newNode, node);
                        if (isBoardCast)
                        {
                            ReaccountBUF();
                            if (newNode.Value.CreditOrder <= 10 && emperorInfo != null)
                            {
                                BroadRankChange(emperorInfo.EmperorName, generalInfo.ShowName, node.Value.CreditOrder);
                            }
                        }
                    }
                    else if(newNode == null)
                    {
                        // Reaching the head always clears and recomputes PvPRanking, and sends a
                        // rank 1 broadcast when the owner is loaded.
                        ClearBUF();
                        node.Value.CreditOrder = 1;
                        _generalBounsList.Remove(node);
                        _generalBounsList.AddFirst(node);
                        ReaccountBUF();
                        if (emperorInfo != null)
                            BroadRankChange(emperorInfo.EmperorName, generalInfo.ShowName, node.Value.CreditOrder);
                    }
                }
                else
                {
                    newNode = node.Next;
                    for( ; newNode != null; newNode = newNode.Next)
                    {
                        if(newNode.Value.Credit <= node.Value.Credit)
                        {
                            break;
                        }
                        newNode.Value.CreditOrder--;
                    }
                    isBoardCast = false;
                    if(newNode != node.Next && newNode != null)
                    {                     
                        // Moving down, PvPRanking is recomputed only when the general held a top-3
                        // rank before the move, and no broadcast is sent. Example: 900 (1), 800
                        // (2) and 700 (3), with rank 1 falling to 750. 800 becomes rank 1, the
                        // walk stops at 700 (rank 3), and the general takes rank 2 before it.
                        if(node.Value.CreditOrder < 4)
                        {
                            isBoardCast = true;
                            ClearBUF();
                        }
                        node.Value.CreditOrder = newNode.Value.CreditOrder - 1;
                        _generalBounsList.Remove(node);
                        _generalBounsList.AddBefore(newNode, node);
                        if(isBoardCast)
                            ReaccountBUF();
                    }
                    else if(newNode == null)
                    {
                        if (node.Value.CreditOrder < 4)
                        {
                            isBoardCast = true;
                            ClearBUF();
                        }
                        // The node is still in the list at this point, so Count is the last
                        // position.
                        node.Value.CreditOrder = _generalBounsList.Count;
                        _generalBounsList.Remove(node);
                        _generalBounsList.AddLast(node);
                        if (isBoardCast)
                            ReaccountBUF();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored list of fights the general started, after removing in place every
        /// record dated before today; the backward loop keeps removals from skipping entries. The
        /// list itself is returned, not a copy, so a caller's changes alter the stored records.
        /// Returns null when the general, its owner's entry or its name entry is missing.
        /// </summary>
        public ArrayList GetGeneralFightRecordList(string p_GeneralName)
        {
            GeneralInfo generalInfo = GeneralManager.Instance.GetGeneral(p_GeneralName);
            if(generalInfo == null)
                return null;
            if(_playerHadFightName.ContainsKey(generalInfo.UserID))
            {
                Hashtable hashTable = (Hashtable)_playerHadFightName[generalInfo.UserID];
                if(hashTable.ContainsKey(p_GeneralName))
                {
                    ArrayList fightInfo = (ArrayList)hashTable[p_GeneralName];
                    for(int i = fightInfo.Count - 1; i >= 0; i--)
                    {
                        PVPFightInfo info = (PVPFightInfo)fightInfo[i];
                        if(info.FightTime.Date < DateTime.Now.Date)
                            fightInfo.Remove(info);
                    }
                    return fightInfo;
                }
                else
                {
                    return null;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Same as GetGeneralFightRecordList, applied to the fights the general received.
        /// </summary>
        public ArrayList GetGeneralBeFightRecordList(string p_GeneralName)
        {
            GeneralInfo generalInfo = GeneralManager.Instance.GetGeneral(p_GeneralName);
            if(generalInfo == null)
                return null;
            if(_playerHadBeFightName.ContainsKey(generalInfo.UserID))
            {
                Hashtable hashTable = (Hashtable)_playerHadBeFightName[generalInfo.UserID];
                if(hashTable.ContainsKey(p_GeneralName))
                {
                    ArrayList fightInfo = (ArrayList)hashTable[p_GeneralName];
                    for(int i = fightInfo.Count - 1; i >= 0; i--)
                    {
                        PVPFightInfo info = (PVPFightInfo)fightInfo[i];
                        if(info.FightTime.Date < DateTime.Now.Date)
                            fightInfo.Remove(info);
                    }
                    return fightInfo;
                }
                else
                {
                    return null;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Starts or extends a general's effect and queues the save. Without money, the goods must
        /// exist; they supply the hours and the goods id, and strength is 0. With money, the effect
        /// lasts 24 hours, strength is 50 and the goods id saved is 0. Returns false when the goods
        /// or the general's credit entry is missing.
        /// </summary>
        public bool AddGeneralPVPEffect(string p_Name, int p_GoodsID, bool p_UseMoney)
        {
            int realHours = 0;
            int goodsID = 0;
            int strength = 0;

            if (!p_UseMoney)
            {
                GoodsInfo goods = GoodsManager.Instance.GetGoods(p_GoodsID);
                if (goods == null)
                    return false;
                goodsID = p_GoodsID;
                // Data15 is parsed with Int32.Parse, so a non-numeric value throws
                // FormatException.
                realHours = Int32.Parse(goods.Data15.ToString());
            }
            else
            {
                realHours = 24;
                strength = 50;
            }
            if (_generalBounsDic.ContainsKey(p_Name))
            {
                LinkedListNode<GeneralInTowerInfo> node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_Name];
                // An effect that is still running is extended from its end; otherwise it is
                // counted from now. For example, an effect ending in 5 hours plus 24 hours ends 29
                // hours from now.
                if (node.Value.EffectEndTime > DateTime.Now)
                {
                    node.Value.EffectEndTime = node.Value.EffectEndTime.AddHours(realHours);
                }
                else
                {
                    node.Value.EffectEndTime = DateTime.Now.AddHours(realHours);
                }
                DbAccessItem sItem = DbAccessItemGen.Instance.GenUpdatePVPGeneralEffect(node.Value.UserID,
                    strength, p_Name, goodsID, node.Value.EffectEndTime,
                    new DbAccessItem.OnFinishAsync(OnUpdatePVPGeneralEffectFinish),
                    new object[5] { node.Value.UserID, strength, p_Name, goodsID, node.Value.EffectEndTime }, true);
                DbAccessPool.MainDbAccess.Push(sItem);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs the effect update at debug level on both success and failure. The unboxing casts
        /// need FinishParams to hold an int, an int, a string, an int and a DateTime in that order,
        /// as built in AddGeneralPVPEffect, or they throw InvalidCastException.
        /// </summary>
        private void OnUpdatePVPGeneralEffectFinish(DbAccessItem dbAccessItem)
        {
            int userID = (int)dbAccessItem.FinishParams[0];
            int strength = (int)dbAccessItem.FinishParams[1];
            string generalName = dbAccessItem.FinishParams[2].ToString();
            int effectID = (int)dbAccessItem.FinishParams[3];
            DateTime effectTime = (DateTime)dbAccessItem.FinishParams[4];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Debug("OnUpdatePVPGeneralEffectFinish Fail: UserID={0}, Money={1}, Name={2}, EffectID={3}, Time={4}.", 
                    userID, strength, generalName, effectID, effectTime);
            }
            else
            {
                SvLogger.Debug("OnUpdatePVPGeneralEffectFinish Done: UserID={0}, Money={1}, Name={2}, EffectID={3}, Time={4}.", 
                    userID, strength, generalName, effectID, effectTime);
            }
        }

        /// <summary>
        /// Returns 10 while the general's effect end time lies in the future, and 0 after it or for
        /// a general not in the credit index.
        /// </summary>
        public int GetPVPEffectRate(string p_Name)
        {
            if (_generalBounsDic.ContainsKey(p_Name))
            {
                LinkedListNode<GeneralInTowerInfo> node = (LinkedListNode<GeneralInTowerInfo>)_generalBounsDic[p_Name];
                if (node.Value.EffectEndTime > DateTime.Now)
                    return 10;
            }
            return 0;
        }

        /// <summary>
        /// Builds the full protocol view of a player's own general from its base record and tower
        /// entry. Equipment combines base items with EquipPos below 10 and the general's PVP
        /// equipment. The sealed book list holds the first tower skill id, or -1 when there is
        /// none, followed by the proper skill id when one is configured, so it has one or two
        /// items. EffectLeaveTimes is the whole seconds left on the effect, or 0 once it has
        /// expired.
        /// </summary>
        public PtPVPGeneralInfo ConvertGeneral(PVPGeneralInfo p_GeneralInTower)
        {
            PtPVPGeneralInfo protoGeneral = new PtPVPGeneralInfo();
            protoGeneral.Name = p_GeneralInTower.BaseInfo.Name;
            protoGeneral.ShowName = p_GeneralInTower.BaseInfo.ShowName;
            protoGeneral.GeneralType = (byte)p_GeneralInTower.BaseInfo.GeneralType;
            protoGeneral.ProfessionType = (byte)p_GeneralInTower.BaseInfo.ProfessionType;
            protoGeneral.Gender = (byte)p_GeneralInTower.BaseInfo.Gender;
            protoGeneral.Icon = p_GeneralInTower.BaseInfo.Icon;
            protoGeneral.Level = p_GeneralInTower.BaseInfo.Level;
            protoGeneral.GenGu = p_GeneralInTower.BaseInfo.GenGu;
            protoGeneral.Strength = p_GeneralInTower.BaseInfo.Strength;
            protoGeneral.Energy = p_GeneralInTower.BaseInfo.Energy;
            protoGeneral.Att = p_GeneralInTower.BaseInfo.Att;
            protoGeneral.MagicAtt = p_GeneralInTower.BaseInfo.MagicAtt;
            protoGeneral.Def = p_GeneralInTower.BaseInfo.Def;
            protoGeneral.MagicDef = p_GeneralInTower.BaseInfo.MagicDef;
            protoGeneral.Interior = p_GeneralInTower.BaseInfo.Interior;
            protoGeneral.Force = p_GeneralInTower.BaseInfo.Force;
            protoGeneral.Brains = p_GeneralInTower.BaseInfo.Brains;
            protoGeneral.TransformWorkTimes = p_GeneralInTower.BaseInfo.TransformWorkTimes;
            protoGeneral.FavorName = p_GeneralInTower.BaseInfo.FavorName;
            protoGeneral.PVPCredit = (int)p_GeneralInTower.InTowerInfo.Credit;
            protoGeneral.PVPFightTimes = p_GeneralInTower.InTowerInfo.FightTimes;
            protoGeneral.PVPWinTimes = p_GeneralInTower.InTowerInfo.WinTimes;
            protoGeneral.PVPCreditOrder = p_GeneralInTower.InTowerInfo.CreditOrder;
            
            protoGeneral.EquipList = new PtGeneralEquipList();
            if(p_GeneralInTower.BaseInfo.EquipList != null)
            {
                foreach(GeneralEquipInfo generalEquip in p_GeneralInTower.BaseInfo.EquipList.Values)
                {
                    if(generalEquip.EquipPos < 10)
                        protoGeneral.EquipList.Add(FengShenNetwork.Instance.ConvertGeneralEquipInfo(generalEquip));
                }
            }
            ArrayList pvpEquipList = PVPEquipManager.Instance.GetPVPGeneralEquipList(p_GeneralInTower.BaseInfo.Name);
            if(pvpEquipList != null)
            {
                for(int i = 0; i < pvpEquipList.Count; i++)
                {
                    PVPGeneralEquipInfo generalEquip = (PVPGeneralEquipInfo)pvpEquipList[i];
                    protoGeneral.EquipList.Add(FengShenNetwork.Instance.ConvertGeneralEquipInfo(generalEquip.EquipInfo));
                }
            }

            protoGeneral.SealedBookList = new PtSealedBookList();
            if (p_GeneralInTower.InTowerInfo.SkillList != null && p_GeneralInTower.InTowerInfo.SkillList.Count != 0)
            {
                for(int i = 0; i < 1; i++)
                {
                    int itemID = (int)p_GeneralInTower.InTowerInfo.SkillList[i];
                    protoGeneral.SealedBookList.Add(itemID);
                }
            }
            else
            {
                protoGeneral.SealedBookList.Add(-1);
            }
            PVPSkillInfo properInfo = PVPProperSkillManager.Instance.GetProperSkill(p_GeneralInTower.BaseInfo.ShowName);
            if(properInfo != null)
                protoGeneral.SealedBookList.Add(properInfo.SkillID);

            protoGeneral.EffectLeaveTimes = 0;
            if (p_GeneralInTower.InTowerInfo.EffectEndTime > DateTime.Now)
            {
                TimeSpan span = p_GeneralInTower.InTowerInfo.EffectEndTime - DateTime.Now;
                protoGeneral.EffectLeaveTimes = (int)span.TotalSeconds;
            }
            return protoGeneral;
        }

        /// <summary>
        /// Converts each element in order with ConvertGeneral; every element must be a
        /// PVPGeneralInfo.
        /// </summary>
        public PtPVPSelfGeneralList ConvertGeneralList(ArrayList p_GeneralsInTower)
        {
            PtPVPSelfGeneralList protoGeneralList = new PtPVPSelfGeneralList();
            for(int i = 0; i < p_GeneralsInTower.Count; i++)
            {
                PVPGeneralInfo generalInTower = (PVPGeneralInfo)p_GeneralsInTower[i];
                PtPVPGeneralInfo generalInfo = ConvertGeneral(generalInTower);
                protoGeneralList.Add(generalInfo);
            }
            return protoGeneralList;
        }

        /// <summary>
        /// Builds the view of an opposing general. All fields are set only when the owning emperor
        /// is loaded; otherwise the object is returned with its defaults.
        /// </summary>
        public PtPVPEnemyGeneralInfo ConvertEnamyGeneral(PVPGeneralInfo p_GeneralInTower)
        {
            PtPVPEnemyGeneralInfo enemyGeneral = new PtPVPEnemyGeneralInfo();
            EmperorInfo emperorInfo = EmperorManager.Instance.GetEmperor(p_GeneralInTower.BaseInfo.UserID);
            if (emperorInfo != null)
            {
                enemyGeneral.EmperorName = emperorInfo.EmperorName;
                enemyGeneral.FavorName = p_GeneralInTower.BaseInfo.FavorName;
                enemyGeneral.GeneralType = (byte)p_GeneralInTower.BaseInfo.GeneralType;
                enemyGeneral.GenGu = p_GeneralInTower.BaseInfo.GenGu;
                enemyGeneral.Level = p_GeneralInTower.BaseInfo.Level;
                enemyGeneral.Name = p_GeneralInTower.BaseInfo.Name;
                enemyGeneral.ProfessionType = (byte)p_GeneralInTower.BaseInfo.ProfessionType;
                enemyGeneral.PVPCredit = (int)p_GeneralInTower.InTowerInfo.Credit;
                enemyGeneral.PVPCreditOrder = p_GeneralInTower.InTowerInfo.CreditOrder;
                enemyGeneral.PVPFightTimes = p_GeneralInTower.InTowerInfo.FightTimes;
                enemyGeneral.PVPWinTimes = p_GeneralInTower.InTowerInfo.WinTimes;
                enemyGeneral.ShowName = p_GeneralInTower.BaseInfo.ShowName;
                enemyGeneral.TransformWorkTimes = p_GeneralInTower.BaseInfo.TransformWorkTimes;
                enemyGeneral.UserID = p_GeneralInTower.BaseInfo.UserID;
            }
            return enemyGeneral;
        }
        
        /// <summary>
        /// Converts each element in order with ConvertEnamyGeneral, so entries whose owner is not
        /// loaded come out with default fields.
        /// </summary>
        public PtPVPEnemyGeneralList ConvertEnamyGenerals(ArrayList p_GeneralsInTower)
        {
            PtPVPEnemyGeneralList protoGeneralList = new PtPVPEnemyGeneralList();
            for(int i = 0; i < p_GeneralsInTower.Count; i++)
            {
                PVPGeneralInfo generalInTower = (PVPGeneralInfo)p_GeneralsInTower[i];
                PtPVPEnemyGeneralInfo generalInfo = ConvertEnamyGeneral(generalInTower);
                protoGeneralList.Add(generalInfo);
            }
            return protoGeneralList;
        }

        /// <summary>
        /// Builds the short fight-history records, using the same attacker and defender mapping as
        /// ConvertPVPFightResultInfo but without general names or the fight process.
        /// </summary>
        public PtPVPSimpleFightResultList ConvertSimpleFightResult(ArrayList p_FightInfoList)
        {
            PtPVPSimpleFightResultList simpleResultList = new PtPVPSimpleFightResultList();
            for(int i = 0; i < p_FightInfoList.Count; i++)
            {
                PVPFightInfo fightInfo = (PVPFightInfo)p_FightInfoList[i];
                PtPVPSimpleFightResultInfo resultInfo = new PtPVPSimpleFightResultInfo();
                resultInfo.AttackerUserID = fightInfo.AttackerUserID;
                resultInfo.RecordID = fightInfo.RecordID;
                resultInfo.FightTime = fightInfo.FightTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                resultInfo.DefGeneralShowName = fightInfo.ESName;
                EmperorInfo emperorInfo = EmperorManager.Instance.GetEmperor(fightInfo.EUserID);
                resultInfo.DefEmperorName = (emperorInfo == null ? "" : emperorInfo.EmperorName);
                resultInfo.AttIsWinner = fightInfo.Result;
                resultInfo.AttGeneralShowName = fightInfo.SSName;
                emperorInfo = EmperorManager.Instance.GetEmperor(fightInfo.SUserID);
                resultInfo.AttEmperorName = (emperorInfo == null ? "" : emperorInfo.EmperorName);
                resultInfo.AttEmperorCredit = fightInfo.SEBounsAdd;
                resultInfo.AttGeneralCredit = fightInfo.SGBounsAdd;
                resultInfo.DefEmperorCredit = fightInfo.EEBounsAdd;
                resultInfo.DefGeneralCredit = fightInfo.EGBounsAdd;
                simpleResultList.Add(resultInfo);
            }
            return simpleResultList;
        }

        /// <summary>
        /// Level ranking list, read when a type argument is 0 and reordered by ReflashGeneral and
        /// ReflashGeneralLevelOrder.
        /// </summary>
        private LinkedList<GeneralInTowerInfo> _generalLevelList = new LinkedList<GeneralInTowerInfo>();
        /// <summary>
        /// General name to its node in _generalLevelList; as a Hashtable, it returns null for a
        /// missing name.
        /// </summary>
        private Hashtable _generalLevelDic = new Hashtable();

        /// <summary>
        /// Credit ranking with the highest credit at the head. The add, delete and credit reflash
        /// methods adjust CreditOrder as they change positions, while ReflashGeneral moves nodes
        /// without renumbering.
        /// </summary>
        private LinkedList<GeneralInTowerInfo> _generalBounsList = new LinkedList<GeneralInTowerInfo>();
        /// <summary>
        /// General name to its node in _generalBounsList, the index most methods use to find an
        /// entry and to check ownership.
        /// </summary>
        private Hashtable _generalBounsDic = new Hashtable();

        /// <summary>
        /// User id to a Hashtable that maps each general name to an ArrayList of PVPFightInfo for
        /// fights that general started.
        /// </summary>
        private Hashtable _playerHadFightName = new Hashtable();
        /// <summary>
        /// Same layout as _playerHadFightName, for fights a general received.
        /// </summary>
        private Hashtable _playerHadBeFightName = new Hashtable();
        /// <summary>
        /// User id to an ArrayList of the credit-list nodes for that user's generals.
        /// </summary>
        private Hashtable _playerGeneralDic = new Hashtable();
        /// <summary>
        /// Show name to an ArrayList of credit-list nodes, since several generals can share one
        /// show name.
        /// </summary>
        private Hashtable _generalShowNameDic = new Hashtable();
        /// <summary>
        /// General name to a FightObjectInfo holding the cached opponent node lists built by
        /// ReflashCanFightGeneralList.
        /// </summary>
        private Hashtable _generalFightObjectDic = new Hashtable();
        /// <summary>
        /// Created when the class is initialised and returned by Instance.
        /// </summary>
        private static FengShenTowerManager _instance = new FengShenTowerManager();
    }
}
