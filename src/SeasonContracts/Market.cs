/*
 * Bundles a market status with four lists of lightweight entries for data-contract transfer, and
 * can copy itself. The constructor creates all four lists and stamps CreateTime, so Clone can add
 * straight into the new object's lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace SeasonContracts
{
    /// <summary>
    /// 市场数据，包含扩展、头像和附加内容列表。
    /// </summary>
    [DataContract]
    public class Market : RecordBase
    {
        /// <summary>
        /// 市场状态，Production表示正式版，Testing表示测试版
        /// </summary>
        [DataMember]
        public string MarketStatus; //Production Testing
        /// <summary>
        /// Search has no DataMember attribute, so serialization leaves it out, and Clone does not
        /// copy it.
        /// </summary>
        public string Search;
        [DataMember]
        public List<GameDataExpandLite> ExpandList;
        [DataMember]
        public List<GameDataExtendLite> ExtendList;
        [DataMember]
        public List<AvatarLite> AvatarList;
        [DataMember]
        public List<ExtraLite> ExtraList;

        public Market Clone()
        {
            // The copy gets its own lists, so adding or removing entries on it leaves this
            // object's lists unchanged. Its CreateTime comes from the constructor, not from this
            // object.
            Market m = new Market() { MarketStatus = this.MarketStatus };
            foreach (GameDataExpandLite data in this.ExpandList)
            {
                m.ExpandList.Add(data);
            }
            foreach (GameDataExtendLite data in this.ExtendList)
            {
                m.ExtendList.Add(data);
            }
            foreach (AvatarLite data in this.AvatarList)
            {
                m.AvatarList.Add(data);
            }
            foreach (ExtraLite data in this.ExtraList)
            {
                m.ExtraList.Add(data);
            }
            return m;
        }

        public Market()
        {
            this.ExpandList = new List<GameDataExpandLite>();
            this.ExtendList = new List<GameDataExtendLite>();
            this.AvatarList = new List<AvatarLite>();
            this.ExtraList = new List<ExtraLite>();
            this.CreateTime = DateTime.Now;
        }
    }
}
