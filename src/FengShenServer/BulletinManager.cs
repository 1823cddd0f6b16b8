/*
 * Keeps bulletins in memory in a process-wide singleton, keyed by BulletinID. They are loaded from
 * a DataTable by Init or added at runtime through the AddBulletin overloads.
 * BulletinTimerAddAndDone sends a bulletin to a chat channel while the bulletin is inside its time
 * window, reschedules itself through SortedParamTimer when SendInterval is positive, and drops the
 * bulletin once its end time has passed. SendLoginBulletin sends one player every active bulletin
 * that has no repeat interval. A fixed sentinel date, built with Convert.ToDateTime, means "no
 * limit" for both the start time and the end time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using ServerUtility;
using GmProtocolServer;
using ChatProtocolClient.ChatRequest;
using FengShenProtocolServer.ChatCallback;

namespace FengShenServer
{
    public class BulletinManager
    {
        /// <summary>
        /// The instance is created by the static field initializer before first use, so Instance
        /// never returns null.
        /// </summary>
        private static BulletinManager _instance = new BulletinManager();

        /// <summary>
        /// Keys are int BulletinIDs and values are BulletinInfo objects; duplicate keys are refused
        /// by AddBulletin(BulletinInfo).
        /// </summary>
        private Hashtable _bulletinList = new Hashtable();

        public static BulletinManager Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// 初始化公告。
        /// </summary>
        /// <param name="dt">公告表</param>
        public bool Init(DataTable dt)
        {
			// A null table logs an error and returns false. A table with zero rows returns true
			// and loads nothing.
			if(dt != null)
			{
     			for(int i=0; i<dt.Rows.Count; i++)
     			{
     			     BulletinInfo info = new BulletinInfo();
     			     info.BulletinID = HTBaseFunc.NullToInt(dt.Rows[i]["BulletinID"]);
     			     info.IssueTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["IssueTime"]);
     			     info.IssueGm = HTBaseFunc.NullToStr(dt.Rows[i]["IssueGm"]);
     			     info.Context = HTBaseFunc.NullToStr(dt.Rows[i]["Context"]);
     			     info.StartTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["StartTime"]);
     			     info.EndTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["EndTime"]);
     			     info.SendInterval = HTBaseFunc.NullToInt(dt.Rows[i]["SendInterval"]);
     			     
     			     // A duplicate ID stops the load at once. Rows added before it stay in the
     			     // table, and their timers have already started.
     			     if(AddBulletin(info) == false)
     			     {
     			         SvLogger.Error("BulletinManager Init Fail : Info define error, BulletinID = {0}.", info.BulletinID);
     			         return false;
     			     }
     			     
     			     // Runs the timer handler right away with zero arguments: it sends the
     			     // bulletin now if it is active, schedules the next send if it repeats, and
     			     // removes it if it has already expired.
     			     BulletinTimerAddAndDone(0, 0, 0, info);
     			}	     			     
     			return true;    
			}
			else
			{
                SvLogger.Error("BulletinManager Init Fail : Cannot init with empty datatable.");
				return false;
			}
        }
        
        /// <summary>
        /// 新增公告。
        /// </summary>
        /// <param name="context">公告内容</param>
        /// <param name="issueGm">发布GM</param>
        /// <param name="sendInterval">发布间隔</param>
        public BulletinInfo AddBulletin(String context, String issueGm, int sendInterval)
        {
            // Passes the sentinel as the end time, so the bulletin never expires. The chain then
            // also sets the sentinel start time.
            return AddBulletin(context, issueGm, Convert.ToDateTime("1900-01-01"), sendInterval);
        }

        /// <summary>
        /// 新增公告。
        /// </summary>
        /// <param name="context">公告内容</param>
        /// <param name="issueGm">发布GM</param>
        public BulletinInfo AddBulletin(String context, String issueGm)
        {
            // Goes through the three-argument overload, which adds a SendInterval of 0, so the
            // bulletin is never repeated.
            return AddBulletin(context, issueGm, Convert.ToDateTime("1900-01-01"));
        }

        /// <summary>
        /// 新增公告。
        /// </summary>
        /// <param name="context">公告内容</param>
        /// <param name="issueGm">发布GM</param>
        /// <param name="endTime">结束时间</param>
        public BulletinInfo AddBulletin(String context, String issueGm, DateTime endTime)
        {
            return AddBulletin(context, issueGm, endTime, 0);
        }

        /// <summary>
        /// 新增公告。
        /// </summary>
        /// <param name="context">公告内容</param>
        /// <param name="issueGm">发布GM</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="sendInterval">发布间隔</param>
        public BulletinInfo AddBulletin(String context, String issueGm, DateTime endTime, int sendInterval)
        {
            // A sentinel start time always satisfies StartTime <= now, so the bulletin is active
            // immediately.
            return AddBulletin(context, issueGm, Convert.ToDateTime("1900-01-01"), endTime, sendInterval);
        }

        /// <summary>
        /// 新增公告。
        /// </summary>
        /// <param name="context">公告内容</param>
        /// <param name="issueGm">发布GM</param>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="sendInterval">发布间隔</param>
        public BulletinInfo AddBulletin(String context, String issueGm, DateTime startTime, DateTime endTime, int sendInterval)
        {
            BulletinInfo info = new BulletinInfo();

            info.Context = context;
            info.IssueTime = FengShenNetwork.Instance.GetTime(0);
            info.IssueGm = issueGm;
            info.StartTime = startTime;
            info.EndTime = endTime;
            info.SendInterval = sendInterval;
            // The ID is the hash of the GM name plus the issue time to the millisecond. For
            // example, GM "admin" gives "admin_" followed by 17 digits. Two adds by the same GM in
            // the same millisecond produce the same ID, and the second add returns null.
            info.BulletinID = (info.IssueGm + "_" + info.IssueTime.ToString("yyyyMMddHHmmssfff")).GetHashCode();

            // These overloads only store the bulletin and never start its timer. The caller must
            // call BulletinTimerAddAndDone for it to be broadcast.
            if(AddBulletin(info) == true)
                return info;
            else
                return null;
        }

        /// <summary>
        /// 新增公告。
        /// </summary>
        /// <param name="bulletin">公告信息</param>
        public bool AddBulletin(BulletinInfo bulletin)
        {
            if(_bulletinList.Contains(bulletin.BulletinID) == true)
                return false; 
                
            _bulletinList.Add(bulletin.BulletinID, bulletin);
            return true;
        }

        /// <summary>
        /// 移除公告。
        /// </summary>
        public void RemoveBulletin(int bulletinID)
        {
            // Removing an ID that is not present does nothing.
            _bulletinList.Remove(bulletinID);    
        }

        /// <summary>
        /// 获取公告。
        /// </summary>
        public BulletinInfo GetBulletin(int bulletinID)
        {
            return _bulletinList[bulletinID] as BulletinInfo;
        }

        /// <summary>
        /// 获取公告列表。
        /// </summary>
        public Hashtable GetBulletinList()
        {
            // Returns the live table rather than a copy, so changes made by callers change the
            // manager's state.
            return _bulletinList;
        }
        
        /// <summary>
        /// 获取登录时的公告列表。
        /// </summary>
        private ArrayList GetLoginSendBulletinList()
        {
            DateTime nowTime = FengShenNetwork.Instance.GetTime(0);
            ArrayList bulletinList = new ArrayList();
            
            //逐公告检查是否要在Login时发送
            foreach (BulletinInfo bulletin in _bulletinList.Values)
            {
                // Selects bulletins that have started, that have not reached their end time or
                // have a sentinel end, and that do not repeat. Repeating bulletins reach players
                // only through the timer.
                if (bulletin.StartTime <= nowTime && (bulletin.EndTime > nowTime || bulletin.EndTime <= Convert.ToDateTime("1900-01-01")) && bulletin.SendInterval <= 0)
                    bulletinList.Add(bulletin);
            }
            
            return bulletinList;
        }

        //公告计时器
        public void BulletinTimerAddAndDone(int times, long elapsed, long TimerID, object param)
        {
            // param is the BulletinInfo that was given when the timer was added, or passed
            // directly from Init.
            BulletinInfo info = (BulletinInfo)param;
            //如果存在公告信息
            if(info != null)               
            {
                DateTime nowTime = FengShenNetwork.Instance.GetTime(0);
                //符合发送时间
                if (info.StartTime <= nowTime
                    && (info.EndTime <= Convert.ToDateTime("1900-01-01") || info.EndTime >= nowTime))
                {
                    short cs = FengShenNetwork.Instance.GetChatServerSessionID();
                    // A negative session ID means there is no chat server session. The send is
                    // skipped, but rescheduling and removal below still run.
                    if (cs >= 0)
                    {
                        // The channel name comes from string config key "1", and -1 marks a system
                        // sender. The message is the bulletin text prefixed with the literal "1".
                        FengShenNetwork.Instance.SvSendMsg(cs, SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "1" + info.Context));
                    }
                }
                
                //当有循环时，加入新的发送时间
                if (info.SendInterval > 0)
                {
                    // The next send is measured from now, not from the previous scheduled time.
                    // For example, an interval of 300 gives now plus 5 minutes.
                    DateTime nextSendTime = nowTime.AddSeconds(info.SendInterval);
                    // A repeat is scheduled only if the bulletin has no end or the next send still
                    // falls on or before the end. Otherwise SendTimerID is set to -1, meaning no
                    // timer is pending.
                    if (info.EndTime <= Convert.ToDateTime("1900-01-01") 
                        || info.EndTime >= nextSendTime)
                        info.SendTimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(BulletinTimerAddAndDone), nextSendTime, info);
                    else
                        info.SendTimerID = -1;
                }

                //如果过结束时间，移除公告
                if (info.EndTime > Convert.ToDateTime("1900-01-01") && info.EndTime <= nowTime)
                    RemoveBulletin(info.BulletinID);
             }
           }

        /// <summary>
        /// 发送登录公告。
        /// </summary>
        public void SendLoginBulletin(PlayerInfo player)
        {         
            // A null player or a negative session ID sends nothing.
            if(player != null && player.SessionID >= 0)
            {
                PtStringList contextList = new PtStringList();
                ArrayList bulletinList = GetLoginSendBulletinList();
                //将其中的内容打出
                if (bulletinList != null && bulletinList.Count > 0)
                {
                    foreach (BulletinInfo info in bulletinList)
                    {
                        contextList.Add(info.Context);
                    }      
                }

                // Nothing is sent when no bulletin qualifies, so the player never receives an
                // empty list.
                if (contextList.Count > 0)
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID, SendCallback.OnSendBulletin(contextList));
           }
        }
   }
}
