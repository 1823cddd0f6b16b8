using System.Reflection;

namespace GuildProtocolServer.GuildRequest
{
    /// <summary>
    /// Guild request handlers, wrapped by the BeforeCall and AfterCall hooks below.
    /// </summary>
    public interface IReceiveRequest
    {

        #region IEventListener 成员

        /// <summary>
        /// 在收到请求开始执行之前需要调用
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="method"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        object BeforeCall(short sessionID, MethodInfo method, params object[] arguments);

        /// <summary>
        /// 在收到请求开始执行之后需要调用。
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="state"></param>
        /// <param name="method"></param>
        /// <param name="arguments"></param>
        void AfterCall(short sessionID, object state, MethodInfo method, params object[] arguments);

        #endregion      

        #region 军团神灵相关
        /// <summary>
        /// 向GuildService发送请求
        /// </summary>
        /// <param name="exInfoPackage">包含额外信息的结构体</param>
        /// <param name="sessionID">回话的ID</param>
        void OnExEloHimFriendData(ExInfo exInfoPackage, short sessionID);

        /// <summary>
        /// 查询自己向军团神灵献祭的额外的信息
        /// </summary>
        /// <param name="sessionID">链接的ID</param>
        void OnShowOblationExInfo(short sessionID);

        /// <summary>
        /// 购买军团神骓极品buff的请求
        /// </summary>
        /// <param name="sessionID">回话的ID</param>
        void OnBuyElohimBuffRq(int buffID, short sessionID);
        #endregion


        #region 军团
        /// <summary>
        /// 创建一个军团
        /// </summary>
        /// <param name="Name">军团的名称</param>
        /// <param name="Faction">军团的阵营</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildCreate(string Name, int Faction, string GuilderQQ, short sessionID);

        /// <summary>
        /// 进入军团
        /// </summary>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildEnter(short sessionID);

        /// <summary>
        /// 查看某个军团的详细情况
        /// </summary>
        /// <param name="GuildId">被查看的军团的ID</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildView(int GuildId, short sessionID);

        /// <summary>
        /// 查看外交信息
        /// </summary>
        /// <param name="Type">外交的类型</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildDiplomatismView(GuildDiplomatismType Type, short sessionID);

        /// <summary>
        /// 查看日志
        /// </summary>
        /// <param name="Page">页码</param>
        /// <param name="Size">页容量</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildLogView(int Page, int Size, short sessionID);

        /// <summary>
        /// 查看军团列表
        /// </summary>
        /// <param name="Rank">排序的方式</param>
        /// <param name="Name">模糊查询的字符串</param>
        /// <param name="Page">页码</param>
        /// <param name="Size">页容量</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildListView(int Rank, string Name, int Page, int Size, short sessionID);

        /// <summary>
        /// 查看成员列表
        /// </summary>
        /// <param name="Page">页码</param>
        /// <param name="Size">页容量</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildMemberListView(int Page, int Size, short sessionID);

        /// <summary>
        /// 查看申请列表
        /// </summary>
        /// <param name="Page">页码</param>
        /// <param name="Size">页容量</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildAuditListView(int Page, int Size, short sessionID);

        /// <summary>
        /// 查看邀请列表
        /// </summary>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildInviteListView(short sessionID);

        /// <summary>
        /// 用户查看邀请列表
        /// </summary>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildUserInviteListView(short sessionID);

        /// <summary>
        /// 邀请
        /// </summary>
        /// <param name="User">被邀请的用户的角色名</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildInvite(string User, short sessionID);

        /// <summary>
        /// 接受邀请
        /// </summary>
        /// <param name="Guild">邀请请求的ID</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildInviteAccept(int Guild, short sessionID);

        /// <summary>
        /// 拒绝邀请
        /// </summary>
        /// <param name="Guild">邀请请求的ID</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildInviteReject(int Guild, short sessionID);

        /// <summary>
        /// 申请军团
        /// </summary>
        /// <param name="Guild">被申请的军团的ID</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildApply(int Guild, short sessionID);

        /// <summary>
        /// 接受申请
        /// </summary>
        /// <param name="UserId">被接受的用户的ID</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildAccept(int UserId, short sessionID);

        /// <summary>
        /// 拒绝申请
        /// </summary>
        /// <param name="UserId">被拒绝的用户的ID</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildReject(int UserId, short sessionID);

        /// <summary>
        /// 更改成员军阶
        /// </summary>
        /// <param name="UserId">被更改军阶的用户的ID</param>
        /// <param name="Level">新的军阶</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildChangeLevel(int UserId, GuildLevel Level, short sessionID);

        /// <summary>
        /// 军团长交权
        /// </summary>
        /// <param name="User">被交权的用户的角色名</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildGiveChairman(string User, short sessionID);

        /// <summary>
        ///  副军团长夺权
        /// </summary>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildRevoke(short sessionID);

        /// <summary>
        /// 成员退出
        /// </summary>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildQuit(short sessionID);

        /// <summary>
        /// 军团长免除成员
        /// </summary>
        /// <param name="User">被免除的用户的角色名</param>
        void OnGuildFire(string User, short sessionID);

        /// <summary>
        /// 成员更改军团信息
        /// </summary>
        /// <param name="Name">更改后的军团的名称</param>
        /// <param name="Brief">更改后的军团的介绍</param>
        /// <param name="Bulletin">更改后的军团的公告</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildModifyInfo(string Name, string Brief, string Bulletin, short sessionID);

        /// <summary>
        /// 添加外交关系
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Type"></param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildAddRelation(string Name, GuildDiplomatismType Type, short sessionID);

        /// <summary>
        /// 移除外交关系
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Type"></param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildRemoveRelation(string Name, GuildDiplomatismType Type, short sessionID);

        /// <summary>
        /// 查看自己的申请或是邀请
        /// </summary>
        /// <param name="sessionID">回话的ID</param>
        void OnMyAudit(short sessionID);

        /// <summary>
        /// 撤销自己的一个或多个申请或邀请
        /// </summary>
        /// <param name="GuildId">撤销的申请或邀请的军团的ID</param>
        /// <param name="sessionID">回话的ID</param>
        void OnCancelAudit(int GuildId, short sessionID);

        /// <summary>
        /// 查看自己的军团
        /// </summary>
        /// <param name="sessionID">回话的ID</param>
        void OnMyGuild(short sessionID);

        //////战报接口///

        /// <summary>
        /// 获得战报总数量
        /// </summary>
        /// <param name="Page">请求的页码数</param>
        /// <param name="Size">页容量</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGetGuildReport(int Page, int Size, short sessionID);

        /// <summary>
        /// 查看指定战报
        /// </summary>
        /// <param name="Id">查看战报的Id</param>
        /// <param name="sessionID">回话的ID</param>
        void OnViewGuildReport(int Id, short sessionID);

        /// <summary>
        /// 查看军团科技 军团息壤 军团规模
        /// </summary>
        /// <param name="sessionID">回话的ID</param>
        void OnGetGuildExtraInfo(short sessionID);

        /// <summary>
        /// 查看军团HRLOG的接口
        /// </summary>
        /// <param name="Page">页码数</param>
        /// <param name="Size">页容量</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGetGuildHRLog(int Page, int Size, short sessionID);

        /// <summary>
        /// 查看军团每次献祭记录
        /// </summary>
        /// <param name="Page">页码数</param>
        /// <param name="Size">页容量</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGetGuildContributes(int Page, int Size, short sessionID);

        /// <summary>
        /// 查看军团升级需求
        /// </summary>
        /// <param name="sessionID">回话的ID</param>
        void OnGetGuildUp(short sessionID);

        /// <summary>
        /// 提升军团等级
        /// </summary>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildLevelUp(short sessionID);

        /// <summary>
        /// 军团信息（元宝 银两）以及军团成长（每天0点统计军团贡献）
        /// </summary>
        /// <param name="Money">贡献的银两数</param>
        /// <param name="Gold">贡献的元宝数</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildContribute(int Gold, int Money, short sessionID);

        /// <summary>
        /// 提取自己的军团存款
        /// </summary>
        /// <param name="Money">提取的银两数</param>
        /// <param name="Gold">提取的元宝数</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGuildProfit(int Gold, int Money, short sessionID);

        /// <summary>
        /// 查看军团技能
        /// </summary>
        /// <param name="sessionID">回话的ID</param>
        void OnGetGuildSkill(short sessionID);

        /// <summary>
        /// 设置军团技能价格
        /// </summary>
        /// <param name="Id">设置价格的技能ID</param>
        /// <param name="Price">技能价格</param>
        /// <param name="sessionID">回话的ID</param>
        void OnSetGuildSkillPrice(int Id, int Price, short sessionID);

        /// <summary>
        /// 升级军团技能
        /// </summary>
        /// <param name="Id">升级的技能ID</param>
        /// <param name="sessionID">回话的ID</param>
        void OnResearchGuildSkill(int Id, short sessionID);

        /// <summary>
        /// 查看军团收入
        /// </summary>
        /// <param name="Page">页码数</param>
        /// <param name="Size">页容量</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGetGuildIncomeManifest(int Page, int Size, short sessionID);

        /// <summary>
        /// 查看军团支出
        /// </summary>
        /// <param name="Page">页码数</param>
        /// <param name="Size">页容量</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGetGuildPayoutManifest(int Page, int Size, short sessionID);

        /// <summary>
        /// 查看军团贡献排行榜
        /// </summary>
        /// <param name="Page">页码数</param>
        /// <param name="Size">页容量</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGetGuildContributeHistory(int Page, int Size, short sessionID);

        /// <summary>
        /// 查看个人贡献
        /// </summary>
        /// <param name="UserId">查看的成员ID</param>
        /// <param name="Page">页码数</param>
        /// <param name="Size">页容量</param>
        /// <param name="sessionID">回话的ID</param>
        void OnGetGuildMemberContributeHistory(int UserId, int Page, int Size, short sessionID);

        /// <summary>
        /// 元宝制造军团技能
        /// </summary>
        /// <param name="Id">制造的技能ID</param>
        /// <param name="sessionID">回话的ID</param>
        void OnMakeGuildSkill(int Id, short sessionID);

        /// <summary>
        /// 查看成员技能
        /// </summary>
        /// <param name="sessionID">回话的ID</param>
        void OnGetMemberSkill(short sessionID);
        #endregion


        #region 军团神灵
        /// <summary>
        /// 查看军团守护神灵接口
        /// </summary>
        /// <param name="sessionID"></param>
        void OnGetGuilEloHimInfo(short sessionID);

        /// <summary>
        /// 切换军团守护神灵
        /// </summary>
        /// <param name="elohimName"></param>
        /// <param name="sessionID"></param>
        void OnChangeGuildElohimReq(EnumElohim elohimName, short sessionID);
        #endregion

    }
}
