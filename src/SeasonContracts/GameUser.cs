/*
 * Models a game account for data-contract exchange: profile fields, a security question, the
 * devices linked to the account and a pending new password. Its identity (ID, name, contact,
 * device) is read from the UserIdentity held by the base record. HasUserInfo decides whether
 * enough credentials are present to identify the user, and ClearUserInfo wipes them so another
 * user can be loaded into the same object. AccreditKey has no DataMember attribute, so
 * data-contract serialization leaves it out.
 */
using System;
using System.Runtime.Serialization;

namespace SeasonContracts
{
    /// <summary>
    /// 游戏用户实体
    /// </summary>
    [DataContract]
    public class GameUser : RecordBase
    {
        /// <summary>
        /// 用户密码
        /// </summary>
        [DataMember]
        public string PassWord { get; set; }
        /// <summary>
        /// 用户角色
        /// </summary>
        [DataMember]
        public string UserRole { get; set; }
        /// <summary>
        /// 用户全名
        /// </summary>
        [DataMember]
        public string FullName { get; set; }
        /// <summary>
        /// 用户昵称
        /// </summary>
        [DataMember]
        public string NickName { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
        [DataMember]
        public string Sex { get; set; }
        /// <summary>
        /// 心声
        /// </summary>
        [DataMember]
        public string Description { get; set; }
        /// <summary>
        /// QQ号码
        /// </summary>
        [DataMember]
        public string QQ { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        [DataMember]
        public string Avatar { get; set; }
        /// <summary>
        /// 用户积分
        /// </summary>
        [DataMember]
        public string Score { get; set; }
        /// <summary>
        /// 声望
        /// </summary>
        [DataMember]
        public string Credit { get; set; }
        /// <summary>
        /// 赠送给玩家的付费产品
        /// </summary>
        [DataMember]
        public string Products { get; set; }
        /// <summary>
        /// 安全问题
        /// </summary>
        [DataMember]
        public string Question { get; set; }
        /// <summary>
        /// 安全问题的答案
        /// </summary>
        [DataMember]
        public string Answer { get; set; }
        /// <summary>
        /// 用户是否被激活
        /// </summary>
        [DataMember]
        public bool IsActive { get; set; }
        /// <summary>
        /// 账户户所拥有的所有游戏设备的Guid，不同游戏设备上的游戏存档，可以汇聚到一个账户上。
        /// </summary> 
        [DataMember]
        public string UserGuids { get; set; }
        /// <summary>
        /// 账户户所拥有的所有游戏设备的ID，格式'Guid:DeviceId;Guid:DeviceId`
        /// </summary>
        [DataMember]
        public string UserDeviceIDs { get; set; }
        /// <summary>
        /// 登陆密钥
        /// </summary>
        public string AccreditKey { get; set; }
        /// <summary>
        /// 修改密码的时候将新密码暂时存储在此数据上面
        /// </summary>
        [DataMember]
        public string PassWordNew { get; set; }
        /// <summary>
        /// 二进制数据
        /// </summary>
        [DataMember]
        public string BinaryData { get; set; }
        /// <summary>
        /// 本次操作，用于日志
        /// </summary>
        [DataMember]
        public string Action { get; set; }

        public override string ToString()
        {
            // Version and Channel are joined with no space between them, so version "1.2" and
            // channel "A" print as "1.2A".
            return this.Action + " " + this.ResultStatus + " " + this.UserIdentity.Product + " " + this.UserIdentity.Platform + " " + this.UserIdentity.Version + this.UserIdentity.Channel + " " + this.UserIdentity.UserID + " " + this.UserIdentity.UserName + " " + this.UserIdentity.DeviceId;
        }
        /// <summary>
        /// 判断是否有用户标记
        /// </summary>
        /// <param name="userIDMayZero"></param>
        /// <returns></returns>
        public bool HasUserInfo(bool userIDMayZero = true)
        {
            // True only when a password is set, UserIdentity exists, and the user can be
            // identified by a nonzero UserID, a user name or a contact; passing false also
            // requires a nonzero UserID. Example: with a password set, UserID 0 and UserName "a",
            // the result is true by default and false with userIDMayZero = false.
            return !String.IsNullOrEmpty(this.PassWord) && this.UserIdentity != null && (this.UserIdentity.UserID != 0 || userIDMayZero) && (this.UserIdentity.UserID != 0 || !String.IsNullOrEmpty(this.UserIdentity.UserName) || !String.IsNullOrEmpty(this.UserIdentity.Contact));
        }
        /// <summary>
        /// 清除用户标记，用于切换用户
        /// </summary>
        public void ClearUserInfo()
        {
            // The chained assignment sets all four fields to empty strings. NickName, FullName,
            // UserGuids and the device fields are left unchanged.
            this.Description = this.QQ = this.PassWord = this.Avatar = "";
            // With the password, UserID, name and contact all cleared, HasUserInfo returns false
            // until new credentials are set.
            this.UserIdentity.UserID = 0;
            this.UserIdentity.UserName = this.UserIdentity.Contact = "";
        }
    }
}
